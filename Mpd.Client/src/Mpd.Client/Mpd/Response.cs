/*
 * Reply markers: "OK" ends a successful reply, and a line starting with "ACK" ends a failed one.
 */
namespace Mpd
{
    internal static class Response
    {
        internal const string Error = "ACK";
        internal const string Ok = "OK";
    }
}
