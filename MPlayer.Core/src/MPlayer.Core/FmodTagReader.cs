/*
 * Opens files on a silent FMOD system so their tags can be read without playing them. OpenFile
 * disposes any previous sound and creates the new one under a lock that the Sound getter also
 * takes. MusicDatabase opens each file in turn and then reads reader.Sound.SongInfo.
 */
using System;

using FMOD;

namespace MPlayer.Core
{
    public class FmodTagReader : IDisposable
    {
        private readonly FMOD.System _system;
        private FmodSound _currentSound;

        internal FmodSound Sound
        {
            get
            {
                FmodSound result;
                lock (_lockSoundObj)
                {
                    result = _currentSound;
                }
                return result;
            }
        }

        public FmodTagReader()
        {
            _lockSoundObj = new object();

            FmodHelper.InitSystem(out _system);
            // NOSOUND output means no audio device is needed for reading tags.
            Utility.ErrorCheck(_system.setOutput(OUTPUTTYPE.NOSOUND));
            Utility.ErrorCheck(_system.init(32, INITFLAG.NORMAL, IntPtr.Zero));
        }

        private readonly object _lockSoundObj;

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The current sound is disposed before the FMOD system that created it is released; both
        /// happen on the Dispose and the finalizer path.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (_isDisposed)
                return;

            if (_currentSound != null)
            {
                _currentSound.Dispose();
                _currentSound = null;
            }

            FmodHelper.CloseAndRelease(_system);

            _isDisposed = true;
        }

        /// <summary>
        /// Destructor for finalizer
        /// </summary>
        ~FmodTagReader()
        {
            Dispose(false);
        }

        private bool _isDisposed;

        #endregion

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

                // Unlike FmodPlayer.OpenFile, no existence check is made; MusicDatabase removes
                // missing files before it gets here.
                _currentSound = new FmodSound(fileName, _system);
            }
        }
    }
}
