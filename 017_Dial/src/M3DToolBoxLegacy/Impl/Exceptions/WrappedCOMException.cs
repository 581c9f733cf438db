/*
 * Exception type the descriptor loaders throw, deriving from COMException so interop callers
 * receive an HRESULT failure. The message and inner-exception constructor is the one used to wrap
 * load errors while keeping the original exception.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System;

namespace M3DToolBoxLegacy.Impl.Exceptions
{
    [Serializable]
    [Obsolete("This class is deprecated; Please remove M3DToolBoxLegacy from your project and use M3DToolBox instead!")]
    public class WrappedCOMException : COMException
    {
        public WrappedCOMException()
        {

        }
        /// <summary>
        /// Needed for the Serializable attribute so the exception can be rebuilt from serialized
        /// data.
        /// </summary>
        protected WrappedCOMException(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }
        public WrappedCOMException(string message) : base(message)
        {

        }
        public WrappedCOMException(string message, Exception inner) : base(message, inner)
        {

        }
        public WrappedCOMException(string message, int errorCode) : base(message, errorCode)
        {

        }
    }
}
