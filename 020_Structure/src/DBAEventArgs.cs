/*
 * Bundles the codes, message, method name, exception and free-form tag of one event; the setters
 * are internal, so only this assembly fills them.
 */
using System;

namespace Structure
{
    public class DBAEventArgs : EventArgs
    {
        public int MessageCode { get; internal set; }

        public int DetailCode { get; internal set; }

        public string Message { get; internal set; }

        public string MethodeName { get; internal set; }

        public Exception ThrownException { get; internal set; }

        public object Tag { get; internal set; }

    }
}
