/*
 * Holds the shared state of a music player and turns property writes into requests to a concrete
 * backend. Setters for Volume, Position, Repeat, Random and CrossFade validate or clamp the value,
 * skip it if it equals the cached one, and pass it to an abstract Set method or Seek; they don't
 * update the cache themselves. The cache changes only when the subclass reports back through the
 * protected On... methods, which store the new value and raise the matching event. State differs:
 * its protected setter calls SetState, stores the value and raises StateChanged in one step.
 */
using System;
using System.Collections.Generic;

namespace MPlayer.Common
{
	public abstract class BaseMusicPlayer : IMusicPlayer
	{
		private PlayerState _state = PlayerState.Unknown;
		private int _volume;
		private int _position;
		private bool _repeat;
		private bool _random;
		/// <summary>
		/// -1 means no song position has been reported yet; OnSongChanged sets it.
		/// </summary>
		private int _currentSongPos = -1;
		private int _crossFade;
		/// <summary>
		/// Upper bound for CrossFade; larger values are clamped to it.
		/// </summary>
		private const int MaxCrossFade = 10;
		/// <summary>
		/// Starts as the null song so callers get an object, not null, before the first song
		/// change.
		/// </summary>
		private ISong _currentSong = NullSong.Instance;

		#region IMusicPlayer Members

		public abstract string Name { get; }

		public event EventHandler<ValueEventArgs<int>> VolumeChanged;

		public event EventHandler<TimeChangedEventArgs> TimeChanged;

		public event EventHandler<PlayerStateEventArgs> StateChanged;

		public event EventHandler<ValueEventArgs<bool>> RandomChanged;

		public event EventHandler<ValueEventArgs<bool>> RepeatChanged;

		public event EventHandler<SongEventArgs> SongChanged;

		public event EventHandler<ValueEventArgs<int>> BitrateChanged;

		public event EventHandler<PlayerErrorEventArgs> ErrorRaised;

		public event EventHandler<ValueEventArgs<int>> CrossFadeChanged;

		public abstract void Connect();

		public abstract void Disconnect();

		/// <summary>
		/// Returns null here; subclasses that can produce spectrum data override it.
		/// </summary>
		public virtual SpectrumInfo GetSpectrumInfo(int specLen)
		{
			return null;
		}

		public abstract IPlaylist Playlist { get; }

		public virtual ISong CurrentSong
		{
			get { return _currentSong; }
			protected set
			{
				// A null song is replaced by NullSong.Instance, so readers can use its members
				// without a null check.
				_currentSong = value ?? NullSong.Instance;
			}
		}

		public abstract void Play();

		public abstract void Pause();

		public abstract void Pause(bool state);

		public abstract void Stop();

		public abstract void Next();

		public abstract void Previous();

		/// <summary>
		/// Defaults to the shared empty library for players without one.
		/// </summary>
		public virtual IMusicLibrary Library
		{
			get { return NullMusicLibrary.Instance; }
		}

		public virtual Output CurrentOutput { get;  set; }

		public virtual IEnumerable<Output> Outputs
		{
			// A fresh empty array on every read.
			get { return new Output[] { }; }
		}

		public virtual void SelectOutput(int outputId)
		{
		}

		public abstract void Seek(int time);

		public abstract void Seek(int id, int time);

		public virtual int CurrentSongPos
		{
			get { return _currentSongPos; }
		}

		public virtual int Volume
		{
			get { return _volume; }
			set
			{
				// Values outside 0..100 are silently ignored; SetVolume runs only for a changed,
				// in-range value, e.g. 50 when the cache holds 40. _volume keeps its old value
				// until OnVolumeChanged is called.
				if (value < 0 || value > 100)
					return;
				if (_volume != value)
				{
					SetVolume(value);
				}
			}
		}

		public virtual int Position
		{
			get { return _position; }
			set
			{
				// The upper bound is the current song's length in seconds; with the null song Time
				// is zero, so only 0 passes, and it is then dropped if _position is already 0.
				if (value < 0 || value > CurrentSong.Time.TotalSeconds)
					return;
				if (_position != value)
				{
					Seek(value);
				}
			}
		}

		public virtual bool Repeat
		{
			get { return _repeat; }
			set
			{
				// As with Volume, the cached flag changes only after OnRepeatChanged reports it.
				if (_repeat != value)
				{
					SetRepeat(value);
				}
			}
		}

		public virtual bool Random
		{
			get { return _random; }
			set
			{
				if (_random != value)
				{
					SetRandom(value);
				}
			}
		}

		public virtual PlayerState State
		{
			get { return _state; }
			protected set
			{
				// SetState runs before the cache is updated, so a backend override still sees the
				// old State while it acts.
				if (_state != value)
				{
					SetState(value);
					_state = value;
					OnStateChanged(_state);
				}
			}
		}

		public virtual int CrossFade
		{
			get { return _crossFade; }
			set
			{
				// Clamped rather than rejected: -3 becomes 0 and 15 becomes MaxCrossFade (10);
				// SetCrossFade then runs only if that differs from the cache.
				if (value < 0)
					value = 0;
				if (value > MaxCrossFade)
					value = MaxCrossFade;
				if (_crossFade != value)
				{
					SetCrossFade(value);
				}
			}
		}

		/// <summary>
		/// Backend hooks called by the setters above; the cached value changes only when the
		/// matching On... method is called.
		/// </summary>
		protected abstract void SetVolume(int volume);

		protected abstract void SetRepeat(bool repeat);

		protected abstract void SetRandom(bool random);

		protected abstract void SetState(PlayerState state);

		protected abstract void SetCrossFade(int value);

		#endregion

		#region IDisposable Members

		public abstract void Dispose();

		#endregion

		protected void OnVolumeChanged(int volume)
		{
			_volume = volume;
			VolumeChanged.Fire(this, new ValueEventArgs<int>(volume));
		}

		protected void OnTimeChanged(TimeSpan time)
		{
			// Seconds are truncated: a time of 83.9 s stores 83 in Position.
			_position = (int)time.TotalSeconds;
			TimeChanged.Fire(this, new TimeChangedEventArgs() { Time = time });
		}

		protected void OnStateChanged(PlayerState state)
		{
			_state = state;
			StateChanged.Fire(this, new PlayerStateEventArgs() { State = state });
		}

		protected void OnRandomChanged(bool state)
		{
			_random = state;
			RandomChanged.Fire(this, new ValueEventArgs<bool>(state));
		}

		protected void OnRepeatChanged(bool state)
		{
			_repeat = state;
			RepeatChanged.Fire(this, new ValueEventArgs<bool>(state));
		}

		protected void OnCrossFadeChanged(int value)
		{
			_crossFade = value;
			CrossFadeChanged.Fire(this, new ValueEventArgs<int>(value));
		}

		protected void OnSongChanged(ISong song, int position)
		{
			// Goes through the CurrentSong setter, so a null song is stored as NullSong.Instance
			// while the event still carries the song as passed.
			CurrentSong = song;
			_currentSongPos = position;
			SongChanged.Fire(this, new SongEventArgs() { Song = song, Position = position });
		}

		/// <summary>
		/// Bitrate is not cached; only the event carries it.
		/// </summary>
		protected void OnBitrateChanged(int bitrate)
		{
			BitrateChanged.Fire(this, new ValueEventArgs<int>(bitrate));
		}

		protected void OnErrorRaised(Exception ex)
		{
			ErrorRaised.Fire(this, new PlayerErrorEventArgs() { Error = ex });
		}

		public event EventHandler PlaylistChanged;

		protected void OnPlaylistChanged()
		{
			PlaylistChanged.Fire(this);
		}
	}
}
