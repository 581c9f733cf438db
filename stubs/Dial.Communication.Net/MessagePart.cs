// Stand-in for the design program's IPC (Dial.Communication.Net): a keyed value of a message, which
// can hold further parts of its own.
using System.Collections.Generic;
using System.Linq;
using Dial.Communication.Net.Interfaces;

namespace Dial.Communication.Net
{
    public class MessagePart
    {
        private readonly List<MessagePart> _parts = new List<MessagePart>();

        internal MessagePart(string key, DataType dataType, object value)
        {
            Key = key;
            DataType = dataType;
            Value = value;
        }

        public string Key { get; }

        public DataType DataType { get; }

        internal object Value { get; }

        internal IReadOnlyList<MessagePart> Parts => _parts;

        public string String() => (string)Value;

        public bool Boolean() => (bool)Value;

        public IEnumerable<MessagePart> GetParts(string key) => _parts.Where(p => p.Key == key);

        internal MessagePart Add(MessagePart part)
        {
            _parts.Add(part);
            return part;
        }
    }
}
