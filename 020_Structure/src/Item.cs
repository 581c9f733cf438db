using System;

namespace Structure
{
    /// <summary>
    /// An entry of a selection list: key, display text and an optional value that goes with it.
    /// </summary>
    [Serializable]
    public class Item
    {
        public Item(int key, string value)
        {
            Key = key;
            Value = value;
        }

        public Item(int key, string value, object tag)
            : this(key, value)
        {
            Tag = tag;
        }

        public int Key { get; set; }

        public string Value { get; set; }

        public object Tag { get; set; }

        public override string ToString()
        {
            return Value;
        }
    }
}
