using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FrontDisplay.Controls;

namespace FrontDisplay.Weather
{
    /// <summary>
    /// The weather page: the current weather and the forecast by day.
    /// </summary>
    public partial class WeatherPage
    {
        /// <summary>
        /// The last weather received; null until the first download arrives.
        /// </summary>
        private WeatherInfo _weather;

        public WeatherPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The weather is kept so that the parameterless overload can redraw it later without
        /// downloading it again.
        /// </summary>
        public void UpdateWeather(WeatherInfo weather)
        {
            _weather = weather;
            UpdateWeather();
        }

        /// <summary>
        /// Shows the weather again, e.g. in the new language.
        /// </summary>
        public void UpdateWeather()
        {
            if (_weather == null) return;

            CurrentImage.Content = _weather.Image;
            CurrentText.Text = string.Format("{0} {1}", _weather.ReadableTemperature, _weather.Current.Text);
            // The forecast columns are rebuilt from scratch on every call, so repeated calls never
            // leave duplicates behind.
            ForecastPanel.Children.Clear();
            // Day names follow the UI culture, so a redraw after a language switch shows them in
            // the new language.
            var format = Thread.CurrentThread.CurrentUICulture.DateTimeFormat;
            foreach (var item in _weather.WeatherItems)
            {
                var day = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
                day.Children.Add(new OutlineTextBlock { Text = item.Date.ToString("ddd d", format), FontSize = 40, HorizontalAlignment = HorizontalAlignment.Center });
                day.Children.Add(new Label { Content = item.Image, HorizontalAlignment = HorizontalAlignment.Center });
                day.Children.Add(new OutlineTextBlock { Text = item.ReadableTemperature, FontSize = 50, HorizontalAlignment = HorizontalAlignment.Center });
                ForecastPanel.Children.Add(day);
            }
            // The theme is applied after the controls are created, so the new text blocks also get
            // the theme colour.
            ThemeManager.UpdateControlForeground(this);
        }

        private void PageMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.NavigateBack(Animation.MoveDown);
        }
    }
}
