/*
 * Drives the clock display from a half-second timer started in the constructor. Each tick toggles
 * the colon when blinking is on. When the minute changes, the tick rewrites the minute, the hour
 * if it changed and the date if the day changed, then notifies the info page. Start shows the
 * clock in the center of the info page and looks up the weather plugin, so date changes also
 * refresh its date labels.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace FrontDisplay.Clock
{
	public class ClockPlugin : PluginBase
	{
		private readonly DispatcherTimer _timer;
		private bool _isColon;
		private DateTime _currentTime;
		private readonly ClockControl _clockControl;
		private readonly DateControl _dateControl;

		private Weather.WeatherPlugin _weather;

		public ClockPlugin()
		{
			IsBlink = true;
			_clockControl = new ClockControl();
			_dateControl = new DateControl { HorizontalAlignment = HorizontalAlignment.Right };
			UpdateDate();
			_timer = new DispatcherTimer();
			_timer.Tick += delegate { UpdateTime(); };
			_timer.Interval = TimeSpan.FromMilliseconds(500);
			_timer.Start();
		}

		private bool _isBlink;
		public bool IsBlink { get { return _isBlink; } set { _isBlink = value; } }

		private void UpdateTime()
		{
			_isColon = !_isColon;
			if (IsBlink)
			{
				_clockControl.ColonLabel.Visibility = _isColon ? Visibility.Visible : Visibility.Hidden;
			}
			else
			{
				_clockControl.ColonLabel.Visibility = Visibility.Visible;
			}

			// Hour and day are checked only inside a minute change, which is enough because
			// neither can change without the minute changing.
			if (_currentTime.Minute != DateTime.Now.Minute)
			{
				_clockControl.MinuteLabel.Text = DateTime.Now.ToString("mm");
				if (_currentTime.Hour != DateTime.Now.Hour)
				{
					_clockControl.HourLabel.Text = DateTime.Now.ToString("HH");
					if (_currentTime.Day != DateTime.Now.Day)
					{
						UpdateDate();
					}
				}
				_currentTime = DateTime.Now;
				InfoPage.Instance.UpdateTime();
			}
		}

		private void UpdateDate()
		{
			_dateControl.DateLabel.Text = DateTime.Now.Day.ToString();
			// Formats the date as "d MMMM", drops the first two characters, trims and lower-cases
			// the rest, leaving only the month name. "5 March" becomes "march", and "15 March"
			// becomes " March", which is then trimmed to "march".
			_dateControl.MonthLabel.Text = DateTime.Now.ToString("d MMMM", Thread.CurrentThread.CurrentUICulture.DateTimeFormat).Remove(0, 2).Trim().ToLower();
			// _weather stays null until Start runs, so the call made from the constructor skips
			// the weather update.
			if (_weather != null)
				_weather.UpdateDate();
		}

		public override string Title
		{
			get { return Def.Localization.GetString("Global.Clock"); }
		}

		public override void Start()
		{
			InfoPage.Instance.ShowCenterInfo(_clockControl);
			_weather = MainWindow.GetPlugin<Weather.WeatherPlugin>();
		}

		public override void Stop()
		{
		}


		public override Control PageControl
		{
			get { return null; }
		}

		public override UIElement TopControl
		{
			get { return null; }
		}

		public override UIElement BottomControl
		{
			get { return _dateControl; }
		}

		public override UIElement ParametersControl
		{
			get { return null; }
		}
	}
}
