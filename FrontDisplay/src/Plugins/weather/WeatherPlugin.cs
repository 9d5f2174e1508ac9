/*
 * Shows the current weather in the bottom bar, on a dedicated page and on a menu button. A
 * dispatcher timer fires on half-hour boundaries. Each tick refreshes the date labels, re-aligns
 * the timer and starts an asynchronous download for the configured city and unit; when the
 * download completes, the result is parsed and passed through Utility.InvokedCall to update all
 * three views. Start and Stop pair the timer, a hotkey that opens the page, and the subscriptions
 * to power-mode and culture changes. A resume from sleep, or a saved change of city or unit,
 * triggers an immediate refresh.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Net.Cache;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;

namespace FrontDisplay.Weather
{
	public class WeatherPlugin : PluginBase
	{
		/// <summary>
		/// Refresh period in seconds, which is 30 minutes.
		/// </summary>
		private const int TimerInterval = 1800;

		private readonly WeatherPage _weatherPage;
		private readonly DispatcherTimer _weatherTimer;
		private readonly WeatherControl _weatherControl;
		private readonly Label _menuButton;
		private Hotkey _hotkey;
		private readonly Configuration _config;

		public WeatherPlugin()
		{
			_config = new Configuration();
			_weatherPage = new WeatherPage();

			_weatherControl = new WeatherControl { HorizontalAlignment = HorizontalAlignment.Right };
			_weatherControl.PreviewMouseLeftButtonDown += (d, e) => Navigation.Navigate(_weatherPage, Animation.MoveUp);

			_weatherTimer = new DispatcherTimer();
			_weatherTimer.Tick += WeatherTimerTick;
			_weatherTimer.Interval = NextTimerInterval;

			_menuButton =
				new Label
				{
					FontSize = 200,
					FontFamily = new FontFamily("WebDings"),
					Content = "Ø"
				};
		}

		private static TimeSpan NextTimerInterval
		{
			get
			{
				// Returns the seconds left until the next half-hour mark. At 14:47:10, 47*60+10 =
				// 2830 and 2830 % 1800 = 1030, so 770 seconds remain and the timer fires at
				// 15:00:00. Exactly on a mark, the result is a full 1800.
				return new TimeSpan(0, 0, TimerInterval - ((DateTime.Now.Minute * 60 + DateTime.Now.Second) % TimerInterval));
			}
		}

		public void UpdateDate()
		{
			_weatherControl.DateLabel.Text = DateTime.Now.Day.ToString();
			_weatherControl.MonthLabel.Text = DateTime.Now.ToString("d MMMM", Thread.CurrentThread.CurrentUICulture.DateTimeFormat).Remove(0, 2).Trim().ToLower();
		}

		private void WeatherTimerTick(object sender, EventArgs e)
		{
			UpdateDate();
			// Recomputed on each tick so that later ticks keep landing on half-hour marks.
			_weatherTimer.Interval = NextTimerInterval;
			GetCurrentWeather(p => Utility.InvokedCall(_weatherControl, UpdateWeather, p));
		}

		private void UpdateWeather(WeatherInfo weather)
		{
			_weatherControl.WeatherLabel.Text = weather.ReadableTemperature;
			_weatherControl.WeatherConditionLabel.Content = weather.Image;
			_menuButton.Content = weather.Image;
			_menuButton.RenderTransform = new ScaleTransform(1.5, 1.5);
			_menuButton.Margin = new Thickness(0, 0, 0, 80);
			_weatherPage.UpdateWeather(weather);
		}

		public City CurrentCity
		{
			get { return _config.City; }
		}

		public void GetCurrentWeather(Action<WeatherInfo> callback)
		{
			var webClient = new WebClient();
			webClient.DownloadStringCompleted += DownloadWeatherCompleted;
			webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
			// The callback travels as the user state and is recovered in DownloadWeatherCompleted.
			// The no-cache policy makes every request fetch fresh data instead of a cached
			// response.
			webClient.DownloadStringAsync(CurrentCity.GetXmlUrl(_config.IsCelsius), callback);
		}

		private static void DownloadWeatherCompleted(object sender, DownloadStringCompletedEventArgs e)
		{ 
			// On a download error the failure is only logged: the callback is not invoked, and the
			// views keep their previous values.
			if (e.Error != null)
			{
				Def.Log.Logger.Error(e.Error);
				return;
			}

			// If the user state is not an Action<WeatherInfo>, the result is discarded.
			var callback = e.UserState as Action<WeatherInfo>;
			if (callback == null) 
				return;

			Def.Log.Logger.Info("Weather updated");
			var weather = new WeatherInfo(e.Result);
			callback(weather);
		}

		private void SystemEventsPowerModeChanged(object sender, PowerModeChangedEventArgs e)
		{
			Def.Log.Logger.Info(String.Format("Power mode changed to {0}", e.Mode));
			// Only a resume triggers a refresh, and that refresh also re-aligns the timer to the
			// next half-hour mark.
			if (e.Mode == PowerModes.Resume)
			{
				WeatherTimerTick(sender, EventArgs.Empty);
			}
		}

		public override string Title
		{
			get { return Def.Localization.GetString("Weather.Weather"); }
		}

		public override UIElement MenuButton
		{
			get
			{
				return _menuButton;
			}
		}

		public override void Start()
		{
			_weatherTimer.Start();
			// Fetches immediately instead of waiting up to 30 minutes for the first tick.
			WeatherTimerTick(this, EventArgs.Empty);
			_hotkey = new Hotkey(_config.ShowWeatherHotkey);
			_hotkey.Action = () => Navigation.Navigate(PageControl);
			_hotkey.Register(Application.Current.MainWindow);
			InfoPage.Instance.ShowBottomInfo(BottomControl);
			IsActive = true;
			SystemEvents.PowerModeChanged += SystemEventsPowerModeChanged;
			Def.Localization.CultureChanged += LocalizationCultureChanged;
		}
		
		public override void Stop()
		{
			// Removes the static SystemEvents and localization handlers added in Start, so matched
			// Start and Stop calls do not pile up handlers.
			SystemEvents.PowerModeChanged -= SystemEventsPowerModeChanged;
			Def.Localization.CultureChanged -= LocalizationCultureChanged;
			if (_weatherTimer != null) _weatherTimer.Stop();
			if (_hotkey != null) _hotkey.Unregister();
			IsActive = false;
		}

		private void LocalizationCultureChanged(CultureInfo cultureInfo)
		{
			UpdateDate();
			_weatherPage.UpdateWeather();
		}

		public override Control PageControl
		{
			get { return _weatherPage; }
		}

		public override UIElement TopControl
		{
			get { return null; }
		}

		public override UIElement BottomControl
		{
			get { return _weatherControl; }

		}

		public override UIElement ParametersControl
		{
			get
			{ 
				// Builds a new page on each read, prefilled with the current city and unit.
				var parameterPage = new ParametersPage
				{
					SelectedCity = _config.City
				};
				if (_config.IsCelsius)
				{ 
					parameterPage.CelsiusRadioButton.IsChecked = true; 
				}
				else
				{
					parameterPage.FahrenheitRadioButton.IsChecked = true;
				}
				return parameterPage;
			}
		}

		public override void SaveConfig(UIElement element)
		{
			var parameterPage = element as ParametersPage;
			if (parameterPage == null) return;
			// The old city code and unit are captured first, so the refresh below runs only when
			// one of them has changed.
			var cityCode = _config.City.Code;
			var isCelsius = _config.IsCelsius;
			_config.City = parameterPage.SelectedCity;
			_config.IsCelsius = parameterPage.CelsiusRadioButton.IsChecked.Value;
			// _hotkey is created in Start, so SaveConfig relies on Start having run first.
			_hotkey.Value = _config.ShowWeatherHotkey;
			if (_config.City.Code != cityCode || isCelsius != _config.IsCelsius)
			{
				WeatherTimerTick(this, EventArgs.Empty);
			}
			_config.Save();
		}

		public override ApplicationSettingsBase Config
		{
			get
			{
				return _config;
			}
		}
	}
}
