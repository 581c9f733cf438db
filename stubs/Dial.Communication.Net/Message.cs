// Stand-in for the design program's IPC (Dial.Communication.Net): a typed message made of keyed
// parts.
using System.Collections.Generic;
using System.Linq;
using Dial.Communication.Net.Interfaces;

namespace Dial.Communication.Net
{
    public class Message
    {
        private readonly List<MessagePart> _parts = new List<MessagePart>();

        public Message(MessageTypes type) => Type = type;

        public MessageTypes Type { get; }

        internal IReadOnlyList<MessagePart> Parts => _parts;

        public void AddPart(string key, string value) => Add(new MessagePart(key, DataType.String, value));

        public void AddPart(string key, int value) => Add(new MessagePart(key, DataType.Integer, value));

        public void AddPart(string key, byte[] value) => Add(new MessagePart(key, DataType.Binary, value));

        public IEnumerable<MessagePart> GetParts(string key) => _parts.Where(p => p.Key == key);

        internal MessagePart Add(MessagePart part)
        {
            _parts.Add(part);
            return part;
        }
    }
}
