/*
 * Stores per-user settings through ApplicationSettingsBase, with each property reading and writing
 * its value by name in the settings store. Several setters also push the change into the running
 * application: they toggle the mouse hook, enable or retime the main window's theme timer, refresh
 * theme colors or the background, or switch the localization culture. Getters clamp stored values
 * that are out of range, so callers always see a valid monitor index and an interval of at least
 * one second.
 */
using System;
using System.Configuration;
using System.Windows;

namespace FrontDisplay
{
	public sealed class Configuration : ApplicationSettingsBase
	{
		[UserScopedSetting]
		[DefaultSettingValue("true")]
		public bool CallUpgrade 
		{
			get { return (bool)this["CallUpgrade"]; }
			set { this["CallUpgrade"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("false")]
		public bool IsShowMouseCursor
		{
			get { return (bool)this["IsShowMouseCursor"]; }
			set { this["IsShowMouseCursor"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("false")]
		public bool IsFullScreen
		{
			get { return (bool)this["IsFullScreen"]; }
			set { this["IsFullScreen"] = value; }
		}
		
		[UserScopedSetting]
		[DefaultSettingValue("true")]
		public bool IsTopmost
		{
			get { return (bool)this["IsTopmost"]; }
			set { this["IsTopmost"] = value; }
		}
		
		[UserScopedSetting]
		[DefaultSettingValue("false")]
		public bool InterceptMouse
		{
			get { return (bool)this["InterceptMouse"]; }
			set
			{
				// The hook is set or removed only when the value actually changes, so assigning
				// the same value twice neither installs a second hook nor removes a hook that was
				// never set.
				if ((bool)this["InterceptMouse"] != value)
				{
					if (value)
					{
						FrontDisplay.InterceptMouse.SetMouseHook();
					}
					else
					{
						FrontDisplay.InterceptMouse.RemoveMouseHook();
					}
				}
				this["InterceptMouse"] = value;
			}
		}

		[UserScopedSetting]
		[DefaultSettingValue("false")]
		public bool IsAutoChangeTheme
		{
			get { return (bool)this["IsAutoChangeTheme"]; }
			set
			{
				if ((bool)this["IsAutoChangeTheme"] != value)
				{
					((MainWindow)Application.Current.MainWindow).ChangeThemeTimer.IsEnabled = value;
				}
				this["IsAutoChangeTheme"] = value;
			}
		}
		
		[UserScopedSetting]
		[DefaultSettingValue("300")]
		public int ChangeThemeInterval
		{
			get
			{
				var seconds = (int)this["ChangeThemeInterval"];
				// A stored value of 1 or below reads back as 1 second; for example, a stored -5
				// returns 1.
				return seconds > 1 ? seconds : 1;
			}
			set
			{
				// Values below one second are ignored and leave both the stored setting and the
				// timer interval unchanged.
				if (value < 1) return;
				if ((int)this["ChangeThemeInterval"] != value)
				{
					((MainWindow)Application.Current.MainWindow).ChangeThemeTimer.Interval = TimeSpan.FromSeconds(value);
				}
				this["ChangeThemeInterval"] = value;
			}
		}
		
		[UserScopedSetting]
		[DefaultSettingValue("0")]
		public int DefaultMonitor
		{
			get
			{
				var monitor = (int)this["DefaultMonitor"];
				var count = System.Windows.Forms.SystemInformation.MonitorCount;
				// An index outside the current monitor count falls back to 0; for example, 2 on a
				// system with two monitors (indices 0 and 1) reads as 0.
				if (monitor < count && monitor >= 0)
				{
					return monitor;
				}
				return 0;
			}
			set 
			{ 
				// Compares against the clamped getter, not the raw stored value. With 5 stored on
				// a two-monitor system the getter reads 0, so assigning 0 leaves 5 in the store.
				if (DefaultMonitor != value)
				{
					this["DefaultMonitor"] = value;
				}
			}
		}

		[UserScopedSetting]
		[DefaultSettingValue("Green")]
		public string Theme
		{
			get { return (string)this["Theme"]; }
			set { this["Theme"] = value; ThemeManager.UpdateColors(); }
		}

		[UserScopedSetting]
		[DefaultSettingValue("Gradient")]
		public string Background
		{
			get { return (string)this["Background"]; }
			set { this["Background"] = value; ThemeManager.UpdateBackground(); }
		}

		[UserScopedSetting]
		[DefaultSettingValue("en")]
		public string Language
		{
			get { return (string)this["Language"]; }
			set { this["Language"] = value; Def.Localization.CurrentCulture = new System.Globalization.CultureInfo(value); }
		}

		[UserScopedSetting]
		public HotkeyInfo ChangeThemeHotkey
		{
			get
			{
				// With no stored hotkey, a fresh Win+Shift+K default is returned on each read and
				// is never written back to the store.
				return this["ChangeThemeHotkey"] == null ? 
					new HotkeyInfo { Win = true, Shift = true, Key = System.Windows.Input.Key.K} : 
					(HotkeyInfo)this["ChangeThemeHotkey"];
			}
			set { this["ChangeThemeHotkey"] = value; }
		}

	}
}
