/*
 * Exception type for FMOD failures; the database, player and tag code catch it to log and then
 * drop a file, mark no output device or leave the player unconnected.
 */
using System;
using System.Runtime.Serialization;

namespace MPlayer.Core
{
    [Serializable]
    public class FmodException : Exception
    {
        public FmodException() : base()
        {
        }

        public FmodException(String message) : base(message)
        {
        }

        public FmodException(String message, Exception ex) : base(message, ex)
        {
        }

        protected FmodException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
