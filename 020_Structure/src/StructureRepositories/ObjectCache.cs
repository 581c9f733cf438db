/*
 * A bounded key-value store. Every public member locks _sync, so Add, TryGetItem and Clear never
 * act on the dictionary at the same time. Times are ticks of one shared counter, _clock, that Add
 * and successful lookups advance; each Entry keeps when it was added, when it was last used and
 * how often. A new key in a full cache first calls ChooseVictim, which scans the entries and asks
 * IsBetterVictim to compare them under the current strategy.
 */
using System;
using System.Collections.Generic;
using Structure;

namespace StructureRepositories
{
    /// <summary>
    /// Holds up to Limit objects by key. Adding a new key to a full cache first removes one entry,
    /// chosen by CacheStrategy: the oldest added (FIFO), the longest unused (LRU), the least used
    /// (LFU, ties go to the oldest) or any one (Random). A limit of 0 or less keeps nothing.
    /// </summary>
    internal class ObjectCache
    {
        /// <summary>
        /// Times are _clock ticks, not wall-clock times, so they only order events within this
        /// cache.
        /// </summary>
        private sealed class Entry
        {
            public object Value;
            public long Added;
            public long LastUsed;
            public long Uses;
        }

        private readonly Dictionary<object, Entry> _entries = new Dictionary<object, Entry>();
        private readonly Random _random = new Random();
        private readonly object _sync = new object();
        /// <summary>
        /// Incremented before each use, so no two entries ever share a tick and LRU and FIFO always
        /// find one oldest entry.
        /// </summary>
        private long _clock;

        public long Limit { get; set; }

        public DBA.CacheStrategy CacheStrategy { get; set; }

        public int ItemCount
        {
            get { lock (_sync) { return _entries.Count; } }
        }

        /// <summary>
        /// A key already held gets the new value and counts as used.
        /// </summary>
        public void Add(object key, object value)
        {
            lock (_sync)
            {
                long now = ++_clock;
                if (_entries.TryGetValue(key, out Entry entry))
                {
                    entry.Value = value;
                    entry.LastUsed = now;
                    entry.Uses++;
                    return;
                }

                if (Limit <= 0)
                {
                    return;
                }

                // A loop, not a single removal: after Limit drops from 10 to 3 with 10 entries
                // held, the next new key removes 8 entries and is then added, leaving 3.
                while (_entries.Count >= Limit)
                {
                    _entries.Remove(ChooseVictim());
                }

                // A new entry starts with one use, so under LFU a fresh entry is compared on equal
                // terms with an old one used only once.
                _entries.Add(key, new Entry { Value = value, Added = now, LastUsed = now, Uses = 1 });
            }
        }

        public bool TryGetItem(object key, out object value)
        {
            lock (_sync)
            {
                if (_entries.TryGetValue(key, out Entry entry))
                {
                    // A hit counts as a use for both LRU and LFU.
                    entry.LastUsed = ++_clock;
                    entry.Uses++;
                    value = entry.Value;
                    return true;
                }

                value = null;
                return false;
            }
        }

        /// <summary>
        /// Only checks presence; unlike TryGetItem it neither advances the clock nor counts a use.
        /// </summary>
        public bool ContainsKey(object key)
        {
            lock (_sync)
            {
                return _entries.ContainsKey(key);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a key that is not held.
        /// </summary>
        public object GetItem(object key)
        {
            // Goes through TryGetItem, so a successful GetItem counts as a use.
            if (!TryGetItem(key, out object value))
            {
                throw new KeyNotFoundException("The cache holds no item with key " + key + ".");
            }

            return value;
        }

        public void Clear()
        {
            lock (_sync)
            {
                _entries.Clear();
            }
        }

        private object ChooseVictim()
        {
            object victim = null;
            Entry chosen = null;

            if (CacheStrategy == DBA.CacheStrategy.Random)
            {
                // Next returns 0 to Count - 1; Add only evicts while Count >= Limit > 0, so the
                // dictionary is never empty here.
                int index = _random.Next(_entries.Count);
                foreach (object key in _entries.Keys)
                {
                    if (index-- == 0)
                    {
                        return key;
                    }
                }
            }

            // A linear scan over all entries for each eviction.
            foreach (KeyValuePair<object, Entry> pair in _entries)
            {
                if (chosen == null || IsBetterVictim(pair.Value, chosen))
                {
                    victim = pair.Key;
                    chosen = pair.Value;
                }
            }

            return victim;
        }

        private bool IsBetterVictim(Entry candidate, Entry chosen)
        {
            switch (CacheStrategy)
            {
                case DBA.CacheStrategy.LRU:
                    return candidate.LastUsed < chosen.LastUsed;
                case DBA.CacheStrategy.LFU:
                    // Equal use counts fall back to insertion order, so of two entries used 3
                    // times each, the one added first goes.
                    return candidate.Uses < chosen.Uses || (candidate.Uses == chosen.Uses && candidate.Added < chosen.Added);
                default:
                    // FIFO and any other strategy value evict by insertion tick.
                    return candidate.Added < chosen.Added;
            }
        }
    }
}
