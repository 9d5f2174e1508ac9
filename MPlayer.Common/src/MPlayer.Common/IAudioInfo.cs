/*
 * Read-only properties of an audio stream: Bitrate, SampleRate, Bits and Channels.
 */
namespace MPlayer.Common
{
    public interface IAudioInfo
    {
        int Bitrate { get; }
        int SampleRate { get; }
        int Bits { get; }
        int Channels { get; }
    }
}
