using System;

namespace Structure
{
    [Serializable]
    public class Hierarchy : BasicObject
    {
    }
}
