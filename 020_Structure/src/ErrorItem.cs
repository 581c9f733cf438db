/*
 * Pairs an optional exception with an optional user message; the constructor throws
 * ArgumentException when the message is null, empty or whitespace and the exception is null.
 */
using System;

namespace Structure
{
    public class ErrorItem
    {
        public ErrorItem(Exception exception, string message)
        {
            if (string.IsNullOrWhiteSpace(message) && exception == null)
            {
                throw new ArgumentException("At least one argument must be set.");
            }

            this.Exception = exception;
            this.UserMessage = message;
        }

        public Exception Exception { get; private set; }

        public string UserMessage { get; private set; }
    }
}
