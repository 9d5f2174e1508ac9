using System;
using System.Runtime.InteropServices;

namespace FrontDisplay.NativeMethods
{
    /// <summary>
    /// Windows functions used by Front Display and its MediaPortal informer.
    /// </summary>
    public static class WinApi
    {
        public const int WM_USER = 0x0400;
        private const int WM_COPYDATA = 0x004A;

        public enum ExitWindows : uint
        {
            Shutdown = 0x01 | 0x08, // EWX_SHUTDOWN | EWX_POWEROFF
            Restart = 0x02          // EWX_REBOOT
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TokenPrivileges
        {
            public int Count;
            public long Luid;
            public int Attributes;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        public static extern int RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, int vk);

        [DllImport("user32.dll")]
        public static extern int UnregisterHotKey(IntPtr hWnd, int id);

        [DllImport("user32.dll")]
        private static extern bool ExitWindowsEx(ExitWindows flags, int reason);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll")]
        private static extern bool OpenProcessToken(IntPtr process, int access, ref IntPtr token);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern bool LookupPrivilegeValue(string host, string name, ref long luid);

        [DllImport("advapi32.dll")]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivileges newState, int length, IntPtr previousState, IntPtr returnLength);

        /// <summary>
        /// Sends a text to another window (WM_COPYDATA, UTF-16 with its terminating zero).
        /// </summary>
        public static void SendTextToWindow(IntPtr hWnd, string text)
        {
            var data = Marshal.StringToHGlobalUni(text);
            try
            {
                var copyData = new COPYDATASTRUCT { dwData = IntPtr.Zero, cbData = (text.Length + 1) * 2, lpData = data };
                SendMessage(hWnd, WM_COPYDATA, IntPtr.Zero, ref copyData);
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }

        /// <summary>
        /// Shuts Windows down or restarts it, with the shutdown privilege taken first.
        /// </summary>
        public static void DoExitWin(ExitWindows flags)
        {
            const int TokenAdjustPrivileges = 0x20, TokenQuery = 0x08, PrivilegeEnabled = 2;
            var token = IntPtr.Zero;
            var privileges = new TokenPrivileges { Count = 1, Attributes = PrivilegeEnabled };
            OpenProcessToken(GetCurrentProcess(), TokenAdjustPrivileges | TokenQuery, ref token);
            LookupPrivilegeValue(null, "SeShutdownPrivilege", ref privileges.Luid);
            AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero);
            ExitWindowsEx(flags, 0);
        }
    }
}
