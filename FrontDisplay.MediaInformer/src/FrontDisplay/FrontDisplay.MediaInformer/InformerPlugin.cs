/*
 * Reports MediaPortal playback status to a separate window titled "Front Display" through Win32
 * messages. Player events send the file name and duration when playback starts, changes, stops or
 * ends. While playing, a timer sends the position and duration once per second. Start must run
 * before any player event, because the stop, end and start handlers use the timer it creates. Stop
 * unhooks the events, disposes the timer and sends a zero position and duration.
 */
using System;
using System.Threading;
using FrontDisplay.NativeMethods;
using MediaPortal.GUI.Library;
using MediaPortal.Player;

namespace FrontDisplay.MediaInformer
{
    public class InformerPlugin : IPlugin, ISetupForm
    {
        /// <summary>
        /// The target window is looked up by this exact title on every send, so nothing is sent
        /// while no window has that title.
        /// </summary>
        private const string FrontDisplayWindowName = "Front Display";

        /// <summary>
        /// Created idle in Start and set to null in Stop; its callback runs on a thread-pool thread
        /// rather than the player's.
        /// </summary>
        private Timer _timer;

        internal void UpdateTime(int position, int duration)
        {
			// A null class name means only the title is matched; if no window is found the update
			// is dropped silently.
			IntPtr hWnd = WinApi.FindWindow(null, FrontDisplayWindowName);
            if (hWnd != IntPtr.Zero)
            {
                // WM_USER carries the position in wParam and the duration in lParam, so a position
                // of 42 and duration of 180 arrive as wParam 42, lParam 180.
                WinApi.SendMessage(hWnd, WinApi.WM_USER, (IntPtr) position, (IntPtr) duration);
            }
        }

        internal void InformFrontView(string fileName, int duration)
        {
			IntPtr hWnd = WinApi.FindWindow(null, FrontDisplayWindowName);
			if (hWnd != IntPtr.Zero)
			{
			    WinApi.SendTextToWindow(hWnd, fileName);
			    // The zero wParam after the text resets the position for the new file; the stop
			    // and end handlers also pass a zero duration.
			    WinApi.SendMessage(hWnd, WinApi.WM_USER, IntPtr.Zero, (IntPtr) duration);
			}
        }

        #region Implementation of IPlugin

        public void Start()
        {
            g_Player.PlayBackStarted += PlayBackStarted;
            g_Player.PlayBackEnded += PlayBackEnded;
            g_Player.PlayBackStopped += PlayBackStopped;
            g_Player.PlayBackChanged += PlayBackChanged;
            // Infinite due time and period keep the timer idle until playback starts.
            _timer = new Timer(TimerTick, null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Stop()
        {
            g_Player.PlayBackStarted -= PlayBackStarted;
            g_Player.PlayBackEnded -= PlayBackEnded;
            g_Player.PlayBackStopped -= PlayBackStopped;
            g_Player.PlayBackChanged -= PlayBackChanged;
            if (_timer != null)
            {
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                _timer.Dispose();
                _timer = null;
            }
            // This final 0,0 update, sent after the events are unhooked, tells the window nothing
            // is playing.
            UpdateTime(0, 0);
        }

        private void TimerTick(object state)
        {
            UpdateTime((int) g_Player.CurrentPosition, (int) g_Player.Duration);
        }

        private void PlayBackChanged(g_Player.MediaType type, int stoptime, string filename)
        {
            InformFrontView(filename);
        }

        private void PlayBackStopped(g_Player.MediaType type, int stoptime, string filename)
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
            InformFrontView(filename, 0);
        }

        private void PlayBackEnded(g_Player.MediaType type, string filename)
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
            InformFrontView(filename, 0);
        }

        private void PlayBackStarted(g_Player.MediaType type, string filename)
        {
            // A due time of 0 fires the first tick at once, then one tick every 1000 ms.
            _timer.Change(0, 1000);
            InformFrontView(filename);
        }

        private void InformFrontView(string fileName)
        {
            // The duration is read from the player at the moment of the event.
            InformFrontView(fileName, (int) g_Player.Duration);
        }

        #endregion

        #region Implementation of ISetupForm

        public string PluginName()
        {
            return "Front Display media informer.";
        }

        public string Description()
        {
            return "Informs Front Display application about playing status.";
        }

        public string Author()
        {
            return "Alex Sample";
        }

        public void ShowPlugin()
        {
        }

        public bool CanEnable()
        {
            return true;
        }

        public int GetWindowId()
        {
            return 0;
        }

        public bool DefaultEnabled()
        {
            return true;
        }

        public bool HasSetup()
        {
            return false;
        }

        public bool GetHome(out string strButtonText, out string strButtonImage, out string strButtonImageFocus, out string strPictureImage)
        {
			// Returning false declines a home-screen entry, but the out parameters still have to
			// be assigned.
			strButtonText = strButtonImage = strButtonImageFocus = strPictureImage = string.Empty;
            return false;
        }
        #endregion
    }
}
