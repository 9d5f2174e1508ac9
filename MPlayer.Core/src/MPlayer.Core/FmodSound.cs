#region Usings

using FMOD;
using System;
using System.Text;
using MPlayer.Common;

#endregion

namespace MPlayer.Core
{
	/// <summary>
	/// Wraps one FMOD stream and at most one channel on it. The sound is owned here and released on
	/// dispose; the system is only borrowed.
	/// </summary>
	public class FmodSound : IDisposable
	{
		#region Private Fields

		private Sound _sound;
		private readonly FMOD.System _system;
		private Song _songInfo;
		private Channel _channel;
		private readonly string _fileName;
		private bool _isDisposed;

		#endregion

		#region Public Data

		/// <summary>
		///   Gets the song info.
		/// </summary>
		/// <value></value>
		public ISong SongInfo
		{
			get
			{
				// Tags are read on first access and cached, so later changes to the stream are not
				// picked up. Length is in ms, so 215000 gives a Time of 3:35.
				if (_songInfo == null)
				{
					var reader = TagReader.Create(_sound);
					_songInfo = new Song
					            	{
					            		Artist = reader.getArtist(),
					            		Title = reader.getTitle(),
					            		Album = reader.getAlbum(),
					            		Track = reader.getTrack(),
					            		Date = reader.getYear(),
					            		Genre = reader.getGenre(),
					            		Comment = reader.getComment(),
					            		FileName = _fileName,
					            		Time = new TimeSpan(Length*TimeSpan.TicksPerMillisecond)
					            	};
				}

				return _songInfo;
			}
		}

		#endregion

		#region Constructors

		internal FmodSound(string fileName, FMOD.System system)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");

			if (system == null)
				throw new ArgumentNullException("system");

			_system = system;

			_fileName = fileName;
			RESULT res;
			if (!fileName.StartsWith("http://"))
			{
				var bytes = Encoding.Unicode.GetBytes(fileName);
				// Convert to the wrong codepage
				fileName = (Encoding.Default.IsSingleByte ? Encoding.Default : Encoding.GetEncoding(28591)).GetString(bytes);
				res = _system.createStream(fileName, MODE._2D | MODE.SOFTWARE | MODE.CREATESTREAM | MODE.UNICODE, ref _sound);
			}
			else
			{
				res = _system.createStream(fileName, MODE._2D | MODE.SOFTWARE | MODE.CREATESTREAM | MODE.UNICODE, ref _sound);
			}

			// A format error gets its own exception that carries the file name. Every other
			// failure goes through ErrorCheck.
			if (res == RESULT.ERR_FORMAT)
			{
				throw new FmodException(string.Format("File: {0}. Error: {1}", _fileName, Error.String(res)));
			}

			Utility.ErrorCheck(res);
		}

		#endregion

		#region IPlayer Members

		/// <summary>
		///   Gets a value indicating whether this instance is playing.
		/// </summary>
		/// <value></value>
		public bool IsPlaying
		{
			get { return _channel != null && FmodHelper.GetCommand<bool>(_channel.isPlaying); }
		}

		/// <summary>
		///   Returns the current state of the player.
		/// </summary>
		public PlayerState State
		{
			get
			{
				if (IsPaused)
				{
					// A channel that is paused at position 0 counts as Stopped, not Paused.
					if (Position == 0)
						return PlayerState.Stopped;
					else
						return PlayerState.Paused;
				}
				else if (IsPlaying)
					return PlayerState.Playing;
				return PlayerState.Stopped;
			}
		}

		/// <summary>
		///   Gets a value indicating whether this instance is paused.
		/// </summary>
		/// <value><c>true</c> if this instance is paused; otherwise, <c>false</c>.</value>
		public bool IsPaused
		{
			get { return _channel != null && FmodHelper.GetCommand<bool>(_channel.getPaused); }
		}

		/// <summary>
		///   Gets the current position in milliseconds.
		/// </summary>
		/// <value></value>
		public int Position
		{
			// With no channel yet, the position is 0 rather than an FMOD call on null.
			get { return _channel != null ? (int)FmodHelper.GetCommand<uint>(GetPosition) : 0; }
		}

		/// <summary>
		///   Gets the song length in milliseconds.
		/// </summary>
		/// <value></value>
		public int Length
		{
			get { return (int)FmodHelper.GetCommand<uint>(GetLength); }
		}

		/// <summary>
		///   Jumps to a specified position.
		/// </summary>
		/// <param name="time">The time (in seconds).</param>
		public void Seek(int time)
		{
			// Seeking before any playback creates the channel first. The time is in seconds and
			// FMOD takes ms, so 90 becomes 90000.
			if (_channel == null)
				Play();
			if (_channel != null)
				_channel.setPosition((uint)(time * 1000), TIMEUNIT.MS);
		}

		/// <summary>
		///   Sets the volume.
		/// </summary>
		/// <param name="value">value (0-100) </param>
		public void Volume(int value)
		{
			if (_channel != null)
			{
				// Values outside 0-100 are ignored silently. Otherwise the value is scaled to
				// FMOD's 0.0-1.0, so 50 gives 0.5.
				if (value < 0 || value > 100)
					return;
				
				_channel.setVolume(value/100f);
			}
		}

		/// <summary>
		///   Plays this instance.
		/// </summary>
		public void Play()
		{
			// Only the first call creates a channel. Later calls do not restart the sound.
			if (_channel == null)
				Utility.ErrorCheck(_system.playSound(CHANNELINDEX.FREE, _sound, false, ref _channel));
		}

		/// <summary>
		///   Pauses the specified state.
		/// </summary>
		/// <param name="state">if set to <c>true</c> then paused.</param>
		public void Pause(bool state)
		{
			if (_channel != null)
			{
				Utility.ErrorCheck(_channel.setPaused(state));
			}
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		///   Dispose this instance's ressources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		///   Dispose the ressources (if <paramref name="isDisposing" /> equals true).
		/// </summary>
		/// <param name="isDisposing">if true ressources are disposed</param>
		private void Dispose(bool isDisposing)
		{
			// Makes disposal idempotent, so Dispose followed by the finalizer releases only once.
			if (_isDisposed)
				return;

			// stop sound from playing (a channel that has played to its end is no longer valid)
			if (_channel != null)
			{
				_channel.stop();
				_channel = null;
			}

			// free ressources (the finalizer may not throw)
			if (_sound != null)
			{
				RESULT result = _sound.release();
				if (isDisposing)
					Utility.ErrorCheck(result);
				_sound = null;
			}

			_isDisposed = true;
		}

		~FmodSound()
		{
			Dispose(false);
		}

		#endregion

		private RESULT GetPosition(ref uint data)
		{
			return _channel.getPosition(ref data, TIMEUNIT.MS);
		}

		private RESULT GetLength(ref uint data)
		{
			return _sound.getLength(ref data, TIMEUNIT.MS);
		}
	}
}
