/*
 * An exception type that carries no message or data of its own.
 */
using System;

namespace Structure
{
    public class DatabaseIsClosedExeption : Exception
    {
        public DatabaseIsClosedExeption() { }
    }
}
