using System;

namespace Structure
{
    [Serializable]
    public class Accessory : BasicObject
    {
    }
}
