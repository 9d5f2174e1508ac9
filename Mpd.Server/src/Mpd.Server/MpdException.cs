/*
 * Defines the exception thrown when a client command is rejected, which carries a numeric protocol
 * error code, plus three subclasses for argument-count errors. Each type has the four usual
 * exception constructors and is marked serializable. The subclasses add no state, so they report
 * the same default code unless a thrower changes it.
 */
using System;
using System.Runtime.Serialization;
using MPlayer.Common;

namespace Mpd
{
    [Serializable]
    public class MpdCommandErrorException : Exception
    {
        /// <summary>
        /// Defaults to the MpdAck.ArgList value, the same code the two-argument
        /// MpdServer.SendErrorToClient overload sends, so an instance thrown without setting
        /// ErrorCode reports an argument error.
        /// </summary>
        private int _errorCode = (int)MpdAck.ArgList;
        /// <summary>
        /// Settable so a thrower can pick a different MpdAck code on the instance before throwing
        /// it.
        /// </summary>
        public int ErrorCode { get { return this._errorCode; } set { this._errorCode = value; } }
        public MpdCommandErrorException()
        {
        }

        public MpdCommandErrorException(string message)
            : base(message)
        {
        }

        public MpdCommandErrorException(string message, Exception ex)
            : base(message, ex)
        {
        }

        protected MpdCommandErrorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Inherits ErrorCode unchanged, so it reports the ArgList code unless the thrower sets
    /// another.
    /// </summary>
    [Serializable]
    public class MpdTooFewArgumentsException : MpdCommandErrorException
    {
        public MpdTooFewArgumentsException()
        {
        }

        public MpdTooFewArgumentsException(string message)
            : base(message)
        {
        }

        public MpdTooFewArgumentsException(string message, Exception ex)
            : base(message, ex)
        {
        }

        protected MpdTooFewArgumentsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class MpdTooManyArgumentsException : MpdCommandErrorException
    {
        public MpdTooManyArgumentsException()
        {
        }

        public MpdTooManyArgumentsException(string message)
            : base(message)
        {
        }

        public MpdTooManyArgumentsException(string message, Exception ex)
            : base(message, ex)
        {
        }

        protected MpdTooManyArgumentsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Like the two types above, this only narrows the exception type that callers can catch; the
    /// error code still comes from the base class.
    /// </summary>
    [Serializable]
    public class MpdWrongArgumentsNumberException : MpdCommandErrorException
    {
        public MpdWrongArgumentsNumberException()
        {
        }

        public MpdWrongArgumentsNumberException(string message)
            : base(message)
        {
        }

        public MpdWrongArgumentsNumberException(string message, Exception ex)
            : base(message, ex)
        {
        }

        protected MpdWrongArgumentsNumberException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
