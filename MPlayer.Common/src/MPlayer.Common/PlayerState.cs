/*
 * Playback states reported through IMusicPlayer.State and PlayerStateEventArgs, with Unknown as a
 * fourth value.
 */
namespace MPlayer.Common
{
    public enum PlayerState
    {
        Stopped,
        Playing,
        Paused,
        Unknown
    }
}
