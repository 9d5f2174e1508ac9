namespace Mpd
{
    /// <summary>
    /// ACK error codes of the MPD protocol.
    /// </summary>
    public enum MpdAck
    {
        /// <summary>
        /// The number goes into ACK lines as is, so keep the value fixed.
        /// </summary>
        ArgList = 2
    }
}
