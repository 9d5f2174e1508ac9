/*
 * Keeps a list of hotkeys built from a HotkeyInfo and an action, and registers or unregisters all
 * of them in list order against one window.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace FrontDisplay
{
    public class HotkeyCollection
    {
        public void Register(Window windowControl)
        {
            foreach (var hotkey in _list)
            {
                // The boolean result is ignored, so a hotkey the system refuses stays unregistered
                // without notice; an empty key throws and stops the loop.
                hotkey.Register(windowControl);
            }
        }

        public void Unregister()
        {
            foreach (var hotkey in _list)
            {
                hotkey.Unregister();
            }
        }

        private readonly List<Hotkey> _list = new List<Hotkey>();

        public void Add(HotkeyInfo hotkeyInfo, Action action)
        {
            _list.Add(new Hotkey(hotkeyInfo){ Action = action });
        }
    }
}
