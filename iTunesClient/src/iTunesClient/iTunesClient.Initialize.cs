using iTunesLib;

namespace iTunesClient
{
    public partial class iTunesClient
    {
        void InitializeITunes()
        {
            // UpdateStatus calls this on every tick while iTunes is not playing. A repeat call
            // must return here rather than create another COM object and subscribe its events a
            // second time.
            if (_iTunes != null)
            {
                return;
            }

            _iTunes = new iTunesAppClass();
            _iTunes.OnPlayerPlayEvent += iTunesOnPlayerPlayEvent;
            _iTunes.OnPlayerStopEvent += iTunesOnPlayerStop;
            _iTunes.OnSoundVolumeChangedEvent += iTunesOnSoundVolumeChanged;

            InitializePlaylist(_iTunes.CurrentPlaylist);
            iTunesOnSoundVolumeChanged(_iTunes.SoundVolume);

            var track = _iTunes.CurrentTrack;
            if (track != null)
            {
                _currentSong = CreateSongFromTrack(track);
                // The song event takes a position one below PlayOrderIndex: index 1 gives 0.
                OnSongChanged(_currentSong, track.PlayOrderIndex - 1);
            }
        }

        void UninitializeITunes()
        {
            if (_iTunes == null)
            {
                return;
            }

            _iTunes.OnPlayerPlayEvent -= iTunesOnPlayerPlayEvent;
            _iTunes.OnPlayerStopEvent -= iTunesOnPlayerStop;
            _iTunes.OnSoundVolumeChangedEvent -= iTunesOnSoundVolumeChanged;
            _iTunes = null;
        }
    }
}
