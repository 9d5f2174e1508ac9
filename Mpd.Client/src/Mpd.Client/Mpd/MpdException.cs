/*
 * Exception type for MPD failures: a rejected greeting, an unreadable or lost reply, or an error
 * message reported in the status. It is serializable, with the standard protected serialization
 * constructor.
 */
namespace Mpd
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class MpdException : Exception
    {
        public MpdException()
            : base()
        {

        }

        public MpdException(string message)
            : base(message)
        {

        }

        public MpdException(string message, Exception ex)
            : base(message, ex)
        {

        }

        protected MpdException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
