/*
 * Plays one sound at a time on an FMOD system and reports position, state and the approach of a
 * track's end through events. The constructor picks a driver, sets speaker mode and buffer or
 * format tweaks, initializes FMOD and starts a polling timer. Each timer tick runs UpdateStatus,
 * which reads the current sound under _lockSoundObj and raises events, and then re-arms the timer
 * for one more tick. OpenFile swaps the sound under that same lock. Play, Pause, Seek and Stop act
 * on the sound and then call UpdateStatus with a TimerState to refresh at once and either keep
 * polling or halt it.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;

using FMOD;

namespace MPlayer.Core
{
    using Common;

    public class FmodPlayer : IDisposable
    {
        /// <summary>
        /// Start fires a tick now and then every 50 ms, Next schedules a single tick 50 ms ahead,
        /// Stop disables the timer.
        /// </summary>
        private enum TimerState
        {
            Stop,
            Start,
            Next
        }

        private const int TimerTickInterval = 50;

        /// <summary>
        /// Last polled position in milliseconds, and the last whole second reported through
        /// PositionChanged.
        /// </summary>
        private int _position;
        private int _positionInSeconds;
        private Timer _timer;

        private FMOD.System _system;
        private FmodSound _currentSound;
        private readonly Output _output;
        private int _volume;

        private bool _isDisposed;

        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event EventHandler<ValueEventArgs<int>> PositionChanged;

        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event EventHandler<PlayerStateEventArgs> StateChanged;

        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event EventHandler PlayingEnded;

        public FmodPlayer(int driverId)
        {
            _output = new Output();
            _lockSoundObj = new object();
            FmodHelper.InitSystem(out _system);

            // Only ids above the driver count are clamped here; SelectOutputDevice also maps
            // negative ids to 0.
            int numdrivers = FmodHelper.GetCommand<int>(_system.getNumDrivers);
            if (driverId >= numdrivers)
                driverId = 0;

            // With no drivers, output switches to NOSOUND so the system is initialized without an
            // audio device.
            if (numdrivers == 0)
                Utility.ErrorCheck(_system.setOutput(OUTPUTTYPE.NOSOUND));
            else
            {
                SelectOutputDevice(driverId);

                SPEAKERMODE speakermode = 0;
                CAPS caps = 0;
                int minfreq = 0, maxfreq = 0;

                Utility.ErrorCheck(_system.getDriverCaps(driverId, ref caps, ref minfreq, ref maxfreq, ref speakermode));
                Utility.ErrorCheck(_system.setSpeakerMode(speakermode));

                if ((caps & CAPS.HARDWARE_EMULATED) == CAPS.HARDWARE_EMULATED)
                {
                    Def.Log.Logger.Warning("'Acceleration' slider set to off! This is really bad for latency!");
                    // Emulated hardware gets a larger DSP buffer: 1024 samples in 10 buffers.
                    Utility.ErrorCheck(_system.setDSPBufferSize(1024, 10));
                }

                string name = FmodHelper.GetOutputName(_system, driverId);
                if (name.Equals("SigmaTel", StringComparison.OrdinalIgnoreCase))
                {
                    Utility.ErrorCheck(_system.setSoftwareFormat(48000, SOUND_FORMAT.PCMFLOAT, 0, 0, DSP_RESAMPLER.LINEAR));
                }
            }

            // 32 virtual channels. If the output buffer cannot be created, init is retried once in
            // stereo speaker mode; any other result goes straight to ErrorCheck.
            RESULT result = _system.init(32, INITFLAG.NORMAL, IntPtr.Zero);
            if (result == RESULT.ERR_OUTPUT_CREATEBUFFER)
            {
                Utility.ErrorCheck(_system.setSpeakerMode(SPEAKERMODE.STEREO));
                Utility.ErrorCheck(_system.init(32, INITFLAG.NORMAL, IntPtr.Zero));
            }
            else
            {
                Utility.ErrorCheck(result);
            }

            // The periodic Start schedule lasts only until the first tick, because TimerTick
            // switches it to a one-shot Next; from then on each tick arms the following one only
            // after its own poll.
            _timer = new Timer(TimerTick);
            UpdateTimer(TimerState.Start);
        }

        private void TimerTick(object state)
        {
            UpdateStatus();
            UpdateTimer(TimerState.Next);
        }

        private void UpdateStatus()
        {
            // the timer thread reads the sound that OpenFile disposes and replaces
            lock (_lockSoundObj)
            {
                if (_currentSound != null)
                {
                    // Обновление позиции
                    int positionMs = _currentSound.Position;
                    int lengthMs = _currentSound.Length;

                    if (_position != positionMs)
                    {
                        // At 12,340 ms p is 12; if 11 was the last reported second,
                        // PositionChanged fires with 12.
                        int p = positionMs / 1000;
                        if (p != _positionInSeconds)
                        {
                            _positionInSeconds = p;
                            PositionChanged.Fire(this, new ValueEventArgs<int>(_positionInSeconds));
                        }

                        _position = positionMs;

                        // With a length of 200,000 ms and CrossFade 0 this fires once the position
                        // reaches 199,950 ms; CrossFade 5 moves that to 194,950 ms. It fires again
                        // on each later tick in which the position has moved.
                        if (positionMs + TimerTickInterval + CrossFade*1000 >= lengthMs)
                            PlayingEnded.Fire(this);
                    }

                    // Обновление состояния
                    State = _currentSound.State;
                }
                else
                {
                    // With no sound loaded, the position is reset to 0 once and the state is
                    // reported as Stopped.
                    if (_positionInSeconds != 0)
                    {
                        _positionInSeconds = 0;
                        PositionChanged.Fire(this, new ValueEventArgs<int>(_positionInSeconds));
                    }

                    State = PlayerState.Stopped;
                }
            }
        }

        /// <summary>
        /// Stop halts polling before this refresh; Next and Start re-arm the timer after it.
        /// </summary>
        private void UpdateStatus(TimerState timerState)
        {
            if (timerState == TimerState.Stop)
                UpdateTimer(TimerState.Stop);

            UpdateStatus();

            if (timerState == TimerState.Next)
                UpdateTimer(TimerState.Next);
            else if (timerState == TimerState.Start)
                UpdateTimer(TimerState.Start);
        }

        private PlayerState _state;
        protected PlayerState State
        {
            get { return _state; }
            // StateChanged is raised only when the value actually differs.
            set
            {
                if (_state != value)
                {
                    _state = value;
                    StateChanged.Fire(this, new PlayerStateEventArgs
                    {
                        State = value,
                    });
                }
            }
        }

        /// <summary>
        /// In seconds, as the end check multiplies it by 1000.
        /// </summary>
        protected int CrossFade
        {
            get;
            set;
        }

        /// <summary>
        /// Ids out of range become 0. If FMOD rejects the driver, Output records Id -1 and name
        /// [None], and the error is logged, not rethrown.
        /// </summary>
        public void SelectOutputDevice(int driverId)
        {
            int numdrivers = FmodHelper.GetCommand<int>(_system.getNumDrivers);
            if (driverId < 0 || driverId >= numdrivers)
                driverId = 0;

            try
            {
                Utility.ErrorCheck(_system.setDriver(driverId));

                _output.Id = driverId;
                _output.Name = FmodHelper.GetOutputName(_system, driverId);

                Def.Log.Logger.Debug(string.Format("Output driver: '{0}'.", _output.Name));
            }
            catch (FmodException ex)
            {
                _output.Id = -1;
                _output.Name = "[None]";

                Def.Log.Logger.Error(ex);
            }
        }

        public int Volume
        {
            get
            {
                return _volume;
            }
            // Clamped to 0..100 (150 becomes 100, -5 becomes 0) and applied to the current sound;
            // OpenFile reapplies it to each new sound.
            set
            {
                _volume = value;

                if (_volume < 0)
                    _volume = 0;

                if (_volume > 100)
                    _volume = 100;

                UpdateVolume();
            }
        }

        public Output Output
        {
            get { return _output; }
        }

        public int Position
        {
            get { return _positionInSeconds; }
        }

        void UpdateVolume()
        {
            if (_currentSound != null)
                _currentSound.Volume(_volume);
        }

        private readonly object _lockSoundObj;

        public void OpenFile(string fileName)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            lock (_lockSoundObj)
            {
                if (_currentSound != null)
                {
                    _currentSound.Dispose();
                    _currentSound = null;
                }

                if (fileName.StartsWith("http://") || System.IO.File.Exists(fileName))
                    _currentSound = new FmodSound(fileName, _system);

                UpdateVolume();
            }
        }

        public void Play(string fileName)
        {
            OpenFile(fileName);
            Play();

            UpdateStatus(TimerState.Next);
        }

        public void Seek(int time)
        {
            if (_currentSound != null)
            {
                _currentSound.Seek(time);
                UpdateStatus(TimerState.Next);
            }
        }

        /// <summary>
        /// When the sound is already playing, this resumes it through Pause(false) instead of
        /// restarting it.
        /// </summary>
        public void Play()
        {
            if (_currentSound != null)
            {
                if (!_currentSound.IsPlaying)
                {
                    _currentSound.Play();

                    UpdateStatus(TimerState.Next);
                }
                else
                    Pause(false);
            }
        }

        /// <summary>
        /// Toggles the paused state of the loaded sound.
        /// </summary>
        public void Pause()
        {
            if (_currentSound != null)
                Pause(!_currentSound.IsPaused);
        }

        public void Pause(bool state)
        {
            if (_currentSound != null)
                _currentSound.Pause(state);

            // Pausing stops polling; resuming re-arms the one-shot timer.
            UpdateStatus((state) ? TimerState.Stop : TimerState.Next);
        }

        internal FmodSound CreateSound(string fileName)
        {
            return new FmodSound(fileName, _system);
        }

        public void Stop()
        {
            // A rewind plus pause; the timer ends up stopped, so position events cease until
            // playback resumes.
            Seek(0);
            Pause(true);

            UpdateStatus(TimerState.Stop);
        }

        public float[] GetSpectrum(int numvalues, int channeloffset, DSP_FFT_WINDOW windowtype)
        {
            // Holds numvalues floats for one channel; MusicPlayer asks for channels 0 and 1
            // separately.
            float[] spectrum = new float[numvalues];
            Utility.ErrorCheck(_system.getSpectrum(spectrum, numvalues, channeloffset, windowtype));

            return spectrum;
        }

        private void UpdateTimer(TimerState state)
        {
            if (_timer == null)
                return;

            switch (state)
            {
                case TimerState.Start:
                    _timer.Change(0, TimerTickInterval);
                    break;

                case TimerState.Next:
                    _timer.Change(TimerTickInterval, Timeout.Infinite);
                    break;

                case TimerState.Stop:
                    _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    break;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The timer is only stopped on an explicit Dispose; the sound and the FMOD system are
        /// released on both the Dispose and the finalizer path.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (_isDisposed)
                return;

            if (isDisposing)
            {
                if (_timer != null)
                {
                    UpdateTimer(TimerState.Stop);

                    _timer.Dispose();
                    _timer = null;
                }
            }

            if (_currentSound != null)
            {
                _currentSound.Dispose();
                _currentSound = null;
            }

            if (_system != null)
            {
                FmodHelper.CloseAndRelease(_system);
                _system = null;
            }

            _isDisposed = true;
        }

        /// <summary>
        /// Destructor for finalizer
        /// </summary>
        ~FmodPlayer()
        {
            Dispose(false);
        }

        #endregion
    }
}
