/*
 * Holds one weather reading and formats it for display.
 */
using System;
using System.Windows.Controls;

namespace FrontDisplay.Weather
{
	public class WeatherItem
	{
		internal WeatherItem()
		{ }

		public bool IsInitialized { get; internal set; }

		public DateTime Date { get; set; }

		public string Text { get; set; }

		public int Temperature { get; set; }

		public string ReadableTemperature
		{
			get 
			{
				// An uninitialized item shows an empty string. Otherwise positive values get a
				// plus sign: 5 gives "+5", 0 gives "0" and -3 gives "-3".
				return IsInitialized ? Temperature > 0 ? "+" + Temperature : Temperature.ToString() : string.Empty;
			}
		}

		public int Code { get; set; }

		public Image Image
		{
			get
			{
				// The icon file name is built from the condition code, so code 32 asks for
				// "32d.png".
				return Utility.LoadImage(Code + "d.png", "Weather", "http://l.yimg.com/a/i/us/nws/weather/gr/", true);
			}
		}
	}
}
