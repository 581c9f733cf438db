using System;

namespace Dial.Common
{
    /// <summary>
    /// Event data that carries an optional payload (a file description, an exception, ...) from
    /// the raiser to the handler.
    /// </summary>
    public class OptionalEventArgs : EventArgs
    {
        public OptionalEventArgs(object optional)
        {
            Optional = optional;
        }

        public object Optional { get; }
    }
}
