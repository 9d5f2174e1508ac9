using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml.Serialization;
using FrontDisplay.NativeMethods;
using Keys = System.Windows.Forms.Keys;

namespace FrontDisplay
{
    /// <summary>
    /// A system-wide key combination registered with RegisterHotKey against a WPF window. A press
    /// arrives as WM_HOTKEY through a hook on that window's HwndSource.
    /// </summary>
    public class Hotkey
    {
        ///<summary>
        ///	Occurs when the hotkey has been pressed.
        ///</summary>
        public event HandledEventHandler Pressed;

        ///<summary>
        ///	Maximum ID for a hotkey is 0xBFFF. See:
        ///	http://msdn.microsoft.com/library/default.asp?url=/library/
        ///	en-us/winui/winui/windowsuserinterface/userinput/hotkeys/
        ///	abouthotkeys.asp
        ///</summary>
        private const int MaximumId = 0xBFFF;

        ///<summary>
        ///	Gets next available hotkey identifier.
        ///</summary>
        private static int _currentId;

        ///<summary>
        ///	Represents the virtual code of the hotkey.
        ///</summary>
        private Keys _keyCode;

        ///<summary>
        ///	Specifies if shift should be a modifier for the hotkey.
        ///</summary>
        private bool _shift;

        ///<summary>
        ///	Specifies if control should be a modifier for the hotkey.
        ///</summary>
        private bool _control;

        ///<summary>
        ///	Specifies if alt should be a modifier for the hotkey.
        ///</summary>
        private bool _alt;

        ///<summary>
        ///	Specifies if windows should be a modifier for the hotkey.
        ///</summary>
        private bool _windows;

        ///<summary>
        ///	Identifier to the Windows window.
        ///</summary>
        [XmlIgnore]
        private int _id;

        ///<summary>
        ///	Specifies if the hotkey has been registered.
        ///</summary>
        [XmlIgnore]
        private bool _registered;

        [XmlIgnore]
        private IntPtr _windowHandle;

        /// <summary>
        /// The default hotkey is empty (Keys.None), and registering it throws.
        /// </summary>
        public Hotkey()
          : this(Keys.None, false, false, false, false)
        {
        }

        public Hotkey(HotkeyInfo info)
            : this(info.Key, info.Shift, info.Ctrl, info.Alt, info.Win)
        {
        }

        public Hotkey(HotkeyInfo info, Action action)
            : this(info)
        {
            Action = action;
        }


        /// <summary>
        /// The WPF key is turned into a Win32 virtual key before use.
        /// </summary>
        public Hotkey(Key keyCode, bool shift, bool control, bool alt, bool windows)
            : this((Keys)KeyInterop.VirtualKeyFromKey(keyCode), shift, control, alt, windows)
        {
        }

        /// <summary>
        /// Each property setter calls Reregister, which does nothing here because nothing is
        /// registered yet.
        /// </summary>
        public Hotkey(Keys keyCode, bool shift, bool control, bool alt, bool windows)
        {
            KeyCode = keyCode;
            Shift = shift;
            Control = control;
            Alt = alt;
            Windows = windows;
        }

        ~Hotkey()
        {
            if (Registered)
            {
                // only the native registration: the finalizer thread may neither touch the window nor throw
                WinApi.UnregisterHotKey(_windowHandle, _id);
            }
        }

        #region IHotKeyItem
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // WM_HOTKEY
            if (msg != 0x0312) return IntPtr.Zero;

            // The hook sees every message of the window. Only WM_HOTKEY carrying this instance's
            // id is taken, so several hotkeys can share one window.
            if (_registered && wParam.ToInt32() == _id)
            {
                handled = OnPressed();
            }
            return IntPtr.Zero;
        }


        ///<summary>
        ///	Creates a clone of the current hotkey.
        ///</summary>
        ///<returns>
        ///	A clone of the current hotkey.
        ///</returns>
        ///<remarks>
        ///	The hotkey that is returned is unregistered with no attached event handler.
        ///</remarks>
        public Hotkey Clone()
        {
            // Only the key and modifiers are copied. Action and Pressed handlers are not.
            return new Hotkey(_keyCode, _shift, _control, _alt, _windows);
        }

        ///<summary>
        ///	Registers the hot key with Windows.
        ///</summary>
        public bool Register(Window windowControl)
        {
            // A second call while registered returns false and keeps the existing registration,
            // even for another window.
            if (_registered)
                return false;

            var interopHelper = new WindowInteropHelper(windowControl);

            // validate that the hotkey is not empty.
            if (Empty)
            {
                // empty!
                throw new NotSupportedException("You cannot register an empty hotkey");
            }

            // get an id for the hotkey.
            _id = _currentId;
            // Ids come from one static counter shared by all instances, starting at 0, and are
            // never reused. Every attempt, failed or not, uses one up.
            _currentId++;

            // translate modifier keys into unmanaged version (MOD_ALT, MOD_CONTROL, MOD_SHIFT, MOD_WIN)
            uint modifiers = (uint)((Alt ? 1 : 0) | (Control ? 2 : 0) |
                             (Shift ? 4 : 0) | (Windows ? 8 : 0));

            // register the hotkey.
            try
            {
                // For example, Ctrl+Shift gives modifiers 2 | 4 = 6. A zero return is failure, and
                // 1409 means the combination is already taken. Failures here return false and
                // never throw; only an empty hotkey throws.
                if (WinApi.RegisterHotKey(interopHelper.Handle, _id, modifiers, (int)_keyCode) == 0)
                {
                    // is the error that the hotkey is registered?
                    if (Marshal.GetLastWin32Error() == 1409)
                    {
                        return false;
                    }
                    throw new Win32Exception();
                }
            }
            catch (Win32Exception)
            {
                // Key already registered, or not registered for another reason
                return false;
            }
            catch (NotSupportedException)
            {
                return false;
            }

            // The hook is added only after a successful registration, and Unregister removes it,
            // so each registration has one hook.
            var hwndSource = HwndSource.FromHwnd(interopHelper.Handle);
            if (hwndSource != null) hwndSource.AddHook(WndProc);

            // mark the hotkey as registered.
            _registered = true;
            _windowControl = windowControl;
            // The handle is kept so Unregister and the finalizer can release the id.
            _windowHandle = interopHelper.Handle;
            return true;
        }

        ///<summary>
        ///	Unregisters the hot key with Windows.
        ///</summary>
        public void Unregister()
        {
            // check if we have to do anything at all.
            if (!_registered)
            {
                return;
            }
            // try to unregister the hotkey.
            if (WinApi.UnregisterHotKey(_windowHandle, _id) == 0)
            {
                // If Windows refuses, the hotkey stays marked registered and its hook stays in
                // place.
                throw new Win32Exception();
            }
            // The hook is removed through the window's current handle. If that handle is already
            // gone, the removal is skipped.
            if (_windowControl != null)
            {
                var interopHelper = new WindowInteropHelper(_windowControl);
                if (interopHelper.Handle != IntPtr.Zero)
                {
                    var hwndSource = HwndSource.FromHwnd(interopHelper.Handle);
                    if (hwndSource != null) hwndSource.RemoveHook(WndProc);
                }
            }
            // and now we're not registered anymore.
            _registered = false;
            _windowControl = null;
            _windowHandle = IntPtr.Zero;
        }

        ///<summary>
        ///	Reregisters the hotkey if it is already registered.
        ///</summary>
        ///<remarks>
        ///	This method might throw an exception in case the reregistration fails.
        ///</remarks>
        private void Reregister()
        {
            // if we are already registered, we need to do update the registration
            // by re-registering.
            if (!_registered)
            {
                return;
            }
            // store the control.
            Window window = _windowControl;
            // re-register by unregistering first.
            Unregister();
            // The same window is registered again under a new id. A failed registration returns
            // false unnoticed and leaves Registered false. Unregister can throw here.
            Register(window);
        }
        #endregion

        /// <summary>
        /// Pressed handlers run first. A set Action also runs and makes the press count as handled
        /// whatever they did. The result becomes the WndProc handled flag.
        /// </summary>
        internal bool OnPressed()
        {
            var e = new HandledEventArgs();
            if (Pressed != null)
            {
                Pressed(this, e);
            }
            if (Action != null)
            {
                Action();
                return true;
            }
            return e.Handled;
        }

        public override string ToString()
        {
            if (Empty)
            {
                return "(none)";
            }

            // get the keycode name from the enumeration.
            string keyCodeName = Enum.GetName(typeof(Keys), _keyCode);
            // For example, Ctrl+Shift with D5 gives "Shift+Control+5". Modifiers always come in
            // the order Shift, Control, Alt, Windows.
            if (_keyCode >= Keys.D0 && _keyCode <= Keys.D9)
            {
                // the enumeration has "D0" for 0 and so on. remove the "D".
                keyCodeName = keyCodeName.Substring(1);
            }

            // add the modifier keys.
            string result = string.Empty;
            if (_shift)
            {
                result += "Shift+";
            }
            if (_control)
            {
                result += "Control+";
            }
            if (_alt)
            {
                result += "Alt+";
            }
            if (_windows)
            {
                result += "Windows+";
            }

            // add the main key.
            result += keyCodeName;

            // return the result.
            return result;
        }

        ///<summary>
        ///	Gets a value indicating if the hotkey is empty.
        ///</summary>
        ///<value>
        ///	This property returns true if no key code is set.
        ///</value>
        public bool Empty
        {
            get
            {
                // Only the key code counts, so modifiers alone still leave the hotkey empty.
                return _keyCode == Keys.None;
            }
        }

        ///<summary>
        ///	Gets a value indicating whether the hotkey has been registered with Windows.
        ///</summary>
        public bool Registered
        {
            get
            {
                return _registered;
            }
        }

        ///<summary>
        ///	Gets or sets the key code for a hotkey.
        ///</summary>
        ///<value>
        ///	The key code is a value between 0x00 and 0xFF that represents the
        ///	hotkey. Default value is Keys.None, which indicates that the hotkey
        ///	is empty.
        ///</value>
        public Keys KeyCode
        {
            get
            {
                return _keyCode;
            }
            set
            {
                _keyCode = value;
                Reregister();
            }
        }

        ///<summary>
        ///	Gets or sets if SHIFT modifier is active, meaning that the user
        ///	must hold down the SHIFT key to activate the hotkey.
        ///</summary>
        public bool Shift
        {
            get
            {
                return _shift;
            }
            set
            {
                _shift = value;
                Reregister();
            }
        }

        ///<summary>
        ///	Gets or sets if CONTROL modifier is active, meaning that the user
        ///	must hold down the CONTROL key to activate the hotkey.
        ///</summary>
        public bool Control
        {
            get
            {
                return _control;
            }
            set
            {
                _control = value;
                Reregister();
            }
        }

        ///<summary>
        ///	Gets or sets if ALT modifier is active, meaning that the user
        ///	must hold down the ALT key to activate the hotkey.
        ///</summary>
        public bool Alt
        {
            get
            {
                return _alt;
            }
            set
            {
                _alt = value;
                Reregister();
            }
        }

        ///<summary>
        ///	Gets or sets if "windows" modifier is active, meaning that the user
        ///	must hold down the Windows key to activate the hotkey.
        ///</summary>
        public bool Windows
        {
            get
            {
                return _windows;
            }
            set
            {
                _windows = value;
                Reregister();
            }
        }

        public HotkeyInfo Value
        {
            get
            {
                return new HotkeyInfo { Win = _windows, Ctrl = _control, Alt = _alt, Shift = _shift, Key = KeyInterop.KeyFromVirtualKey((int)_keyCode) };
            }
            set
            {
                // Setting an equal value leaves the registration untouched. Otherwise all five
                // fields change before a single Reregister, instead of one per field through the
                // individual setters.
                if (_windows == value.Win && _control == value.Ctrl &&
                    _alt == value.Alt && _shift == value.Shift && (int)_keyCode == KeyInterop.VirtualKeyFromKey(value.Key))
                {
                    return;
                }
                _windows = value.Win;
                _control = value.Ctrl;
                _alt = value.Alt;
                _shift = value.Shift;
                _keyCode = (Keys)KeyInterop.VirtualKeyFromKey(value.Key);
                Reregister();
            }
        }

        private Action _action;
        [XmlIgnore]
        private Window _windowControl;

        public Action Action
        {
            get { return _action; }
            set { _action = value; }
        }
    }
}
