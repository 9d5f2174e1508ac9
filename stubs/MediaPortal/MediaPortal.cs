// Stand-in for MediaPortal (the host program of the Front Display informer), only what the informer uses:
// the plug-in interfaces IPlugin and ISetupForm, and the player g_Player. Playing a file raises the events
// MediaPortal raises; the position runs on a clock and the duration is the file's real length (TagLibSharp).
using System;
using System.Diagnostics;
using System.Threading;

namespace MediaPortal.GUI.Library
{
    public interface IPlugin
    {
        void Start();
        void Stop();
    }

    public interface ISetupForm
    {
        string PluginName();
        string Description();
        string Author();
        void ShowPlugin();
        bool CanEnable();
        int GetWindowId();
        bool DefaultEnabled();
        bool HasSetup();
        bool GetHome(out string strButtonText, out string strButtonImage, out string strButtonImageFocus, out string strPictureImage);
    }
}

namespace MediaPortal.Player
{
    public static class g_Player
    {
        public enum MediaType
        {
            Video,
            TV,
            Radio,
            Music,
            Recording,
            Unknown
        }

        public delegate void StartedHandler(MediaType type, string filename);

        public delegate void EndedHandler(MediaType type, string filename);

        public delegate void StoppedHandler(MediaType type, int stoptime, string filename);

        public delegate void ChangedHandler(MediaType type, int stoptime, string filename);

        public static event StartedHandler PlayBackStarted;

        public static event EndedHandler PlayBackEnded;

        public static event StoppedHandler PlayBackStopped;

        public static event ChangedHandler PlayBackChanged;

        private static readonly object Lock = new object();
        private static readonly Stopwatch Clock = new Stopwatch();
        private static Timer _end;
        private static string _file;

        /// <summary>Position in the playing file, in seconds.</summary>
        public static double CurrentPosition
        {
            get { lock (Lock) return Math.Min(Clock.Elapsed.TotalSeconds, Duration); }
        }

        /// <summary>Length of the playing file, in seconds (0 when nothing plays).</summary>
        public static double Duration { get; private set; }

        public static bool Playing
        {
            get { return _file != null; }
        }

        /// <summary>
        /// No sound is produced here, whereas MediaPortal's player actually plays the file. This
        /// stub only reads the length with TagLibSharp and runs a clock and an end timer, and every
        /// file is reported as MediaType.Music whatever its kind.
        /// </summary>
        public static bool Play(string strFile)
        {
            double duration;
            try
            {
                using (var file = TagLib.File.Create(strFile))
                {
                    duration = file.Properties.Duration.TotalSeconds;
                }
            }
            catch (Exception)
            {
                return false;
            }

            lock (Lock)
            {
                var changed = _file != null;
                var stoptime = (int)CurrentPosition;
                Halt();
                _file = strFile;
                Duration = duration;
                Clock.Restart();
                _end = new Timer(state => End(strFile), null, (int)(duration * 1000), Timeout.Infinite);
                if (changed && PlayBackChanged != null)
                {
                    PlayBackChanged(MediaType.Music, stoptime, strFile);
                }
            }

            if (PlayBackStarted != null)
            {
                PlayBackStarted(MediaType.Music, strFile);
            }
            return true;
        }

        public static void Stop()
        {
            string file;
            int stoptime;
            lock (Lock)
            {
                file = _file;
                stoptime = (int)CurrentPosition;
                Halt();
            }

            if (file != null && PlayBackStopped != null)
            {
                PlayBackStopped(MediaType.Music, stoptime, file);
            }
        }

        private static void End(string strFile)
        {
            lock (Lock)
            {
                if (_file != strFile)
                {
                    return;
                }
                Halt();
            }

            if (PlayBackEnded != null)
            {
                PlayBackEnded(MediaType.Music, strFile);
            }
        }

        private static void Halt()
        {
            if (_end != null)
            {
                _end.Dispose();
                _end = null;
            }
            _file = null;
            Duration = 0;
            Clock.Reset();
        }
    }
}
