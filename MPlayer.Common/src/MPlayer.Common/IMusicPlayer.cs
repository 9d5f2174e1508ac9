/*
 * The contract a player backend implements: connection lifecycle, playback commands, state
 * properties and change events. BaseMusicPlayerManager subscribes to all ten events, forwards
 * every member, and disposes the player when SetPlayer replaces it.
 */
using System;
using System.Collections.Generic;

namespace MPlayer.Common
{
    public interface IMusicPlayer : IDisposable
    {
        string Name { get; }

        void Connect();

        void Disconnect();

        IMusicLibrary Library { get; }
        
        /// <summary>
        /// Implementations raise these events with themselves as sender; BaseMusicPlayerManager
        /// ignores any event whose sender is not its current player.
        /// </summary>
        event EventHandler<PlayerStateEventArgs> StateChanged;

        event EventHandler<TimeChangedEventArgs> TimeChanged;

        event EventHandler<SongEventArgs> SongChanged;

        event EventHandler<ValueEventArgs<bool>> RepeatChanged;

        event EventHandler<ValueEventArgs<bool>> RandomChanged;

        event EventHandler<ValueEventArgs<int>> VolumeChanged;

        event EventHandler<ValueEventArgs<int>> BitrateChanged;

        event EventHandler<ValueEventArgs<int>> CrossFadeChanged;

        event EventHandler<PlayerErrorEventArgs> ErrorRaised;

        event EventHandler PlaylistChanged;

        PlayerState State { get; }
        
        ISong CurrentSong { get; }

        int CurrentSongPos { get; }

        int Position { get; set; } /* In seconds */

        IPlaylist Playlist { get; }

        bool Repeat { get; set; }

        bool Random { get; set; }

        int CrossFade { get; set; }

        int Volume { get; set; }

        Output CurrentOutput { get; set; }

        IEnumerable<Output> Outputs { get; }

        void Play();

        void Pause();

        void Pause(bool state);

        void Stop();

        void Next();

        void Previous();

        void Seek(int time);

        void Seek(int id, int time);

        SpectrumInfo GetSpectrumInfo(int specLen);

        void SelectOutput(int outputId);
    }
}
