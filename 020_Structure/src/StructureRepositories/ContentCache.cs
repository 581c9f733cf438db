using System;
using System.Collections.Generic;

namespace StructureRepositories
{
    /// <summary>
    /// File contents by checksum, up to Limit bytes in all. Adding content that does not fit
    /// removes the oldest contents first; content larger than Limit is not kept. Serializable, so
    /// DBA can store the whole cache in a file and load it again.
    /// </summary>
    [Serializable]
    internal class ContentCache
    {
        private readonly Dictionary<string, byte[]> _contents = new Dictionary<string, byte[]>();
        private readonly Queue<string> _order = new Queue<string>();

        public long Limit { get; set; }

        public long CurrentSize { get; private set; }

        public bool ContainsKey(string checksum)
        {
            lock (_contents)
            {
                return _contents.ContainsKey(checksum);
            }
        }

        public byte[] GetItem(string checksum)
        {
            lock (_contents)
            {
                return _contents[checksum];
            }
        }

        /// <summary>
        /// A checksum already held keeps its content.
        /// </summary>
        public void Add(string checksum, byte[] content)
        {
            lock (_contents)
            {
                if (_contents.ContainsKey(checksum) || content.LongLength > Limit)
                {
                    return;
                }

                while (CurrentSize + content.LongLength > Limit)
                {
                    string oldest = _order.Dequeue();
                    CurrentSize -= _contents[oldest].LongLength;
                    _contents.Remove(oldest);
                }

                _contents.Add(checksum, content);
                _order.Enqueue(checksum);
                CurrentSize += content.LongLength;
            }
        }

        public void Clear()
        {
            lock (_contents)
            {
                _contents.Clear();
                _order.Clear();
                CurrentSize = 0;
            }
        }
    }
}
