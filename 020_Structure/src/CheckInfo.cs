using System;

namespace Structure
{
    /// <summary>
    /// The outcome of a database check: whether it passed, a message, and what it found (e.g. the
    /// ids of unused rows).
    /// </summary>
    public class CheckInfo
    {
        public bool Result { get; set; }

        public string Message { get; set; }

        public object AdditionalInfo { get; set; }
    }
}
