/*
 * Wraps an ACK error line from the server. The whole line is kept as Message, and any string not
 * starting with "ACK" makes the constructor throw MpdException.
 */
namespace Mpd
{
    using System;

    public class MpdError
    {
        public string Message { get; private set; }

        public MpdError(string errorValue)
        {
            if (errorValue.StartsWith(Response.Error))
            {
                Message = errorValue;
            }
            else
            {
                throw new MpdException("Error in parsing error string");
            }
        }
    }
}
