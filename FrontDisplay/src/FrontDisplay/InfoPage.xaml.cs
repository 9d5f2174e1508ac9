using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FrontDisplay;
using FrontDisplay.Controls;

namespace FrontDisplay
{
	public partial class InfoPage : UserControl, IPlugin
	{
		internal InfoPage()
		{
			InitializeComponent();
			_menuButton = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
			_timeText = new OutlineTextBlock { FontSize = 90, HorizontalAlignment = HorizontalAlignment.Center };
			_dateText = new OutlineTextBlock { FontSize = 70, HorizontalAlignment = HorizontalAlignment.Center };
			_menuButton.Children.Add(_timeText);
			_menuButton.Children.Add(_dateText);
			MouseLeftButtonDown += (d, e) => Navigation.Navigate(MenuPage.Instance);
			UpdateTime();
		}

		public void UpdateTime()
		{
			// Formats 24-hour time and a day without a leading zero before a two-digit month, e.g.
			// 14:05 and 7.03. Nothing here refreshes the clock on a schedule: it changes only when
			// the constructor, Start or another caller runs this.
			_timeText.Text = DateTime.Now.ToString("HH:mm");
			_dateText.Text = DateTime.Now.ToString("d.MM");
		}

		public static InfoPage Instance
		{
			get
			{
				return _instance;
			}
		}

		/// <summary>
		/// A null control is ignored, so the previous centre content stays. Unlike the top and
		/// bottom slots, no theme foreground is applied here.
		/// </summary>
		public void ShowCenterInfo(UIElement control)
		{
			if (control != null)
			{
				CenterPanel.Child = control;
			}
		}

		public void ShowTopInfo(UIElement control)
		{
			ShowInfoControl(control, TopPanel);
		}

		public void ShowBottomInfo(UIElement control)
		{
			ShowInfoControl(control, BottomPanel);
		}

		/// <summary>
		/// Controls are never removed. Each one shown stays in the panel and is collapsed when
		/// another is shown. Showing it again just makes it visible, without adding a duplicate.
		/// </summary>
		private static void ShowInfoControl(UIElement control, Panel panel)
		{
			if (control != null)
			{
				ThemeManager.UpdateControlForeground(control);
				foreach (UIElement c in panel.Children)
				{
					c.Visibility = Visibility.Collapsed;
				}

				if (!panel.Children.Contains(control))
				{
					panel.Children.Add(control);
				}
				control.Visibility = Visibility.Visible;
			}
		}

		private Hotkey _hotkey;

		private readonly StackPanel _menuButton;
		private readonly OutlineTextBlock _timeText;
		private readonly OutlineTextBlock _dateText;

		/// <summary>
		/// The constructor is internal, so this field holds the one instance that Instance and
		/// PageControl return.
		/// </summary>
		private static readonly InfoPage _instance = new InfoPage();

		#region IPlugin Members

		public event Action<IPlugin> Activated;

		public event Action<IPlugin> Deactivated;

		public bool IsActive
		{
			get
			{
				// The info page always reports itself active.
				return true;
			}
		}

		public string Title
		{
			get
			{
				return Def.Localization.GetString("Global.Info");
			}
		}

		public UIElement MenuButton
		{
			get
			{
				return _menuButton;
			}
		}

		public void Start()
		{
			_hotkey = new Hotkey(new HotkeyInfo { Win = true, Shift = true, Key = Key.I }, () => Navigation.Navigate(PageControl));
			_hotkey.Register(Application.Current.MainWindow);
			UpdateTime();
		}

		public void Stop()
		{
			// Null when Start has not run.
			if (_hotkey != null) _hotkey.Unregister();
		}

		public void ThemeChanged()
		{}

		public Control PageControl
		{
			get
			{
				return Instance;
			}
		}

		/// <summary>
		/// Null here and in the next three members means this plugin adds no top, bottom or
		/// parameters controls and has no settings.
		/// </summary>
		public UIElement TopControl
		{
			get
			{
				return null;
			}
		}

		public UIElement BottomControl
		{
			get
			{
				return null;
			}
		}

		public UIElement ParametersControl
		{
			get
			{
				return null;
			}
		}

		public ApplicationSettingsBase Config
		{
			get
			{
				return null;
			}
		}

		public void SaveConfig(UIElement element)
		{ }

		#endregion
	}
}
