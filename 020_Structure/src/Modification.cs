using System;

namespace Structure
{
    [Serializable]
    public class Modification : BasicObject
    {
    }
}
