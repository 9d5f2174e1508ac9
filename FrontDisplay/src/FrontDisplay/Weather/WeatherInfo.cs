using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using System.Xml;

namespace FrontDisplay.Weather
{
    /// <summary>
    /// The current weather and the forecast, read from the forecast XML of <see cref="City.GetXmlUrl"/>.
    /// </summary>
    public class WeatherInfo
    {
        private const string WeatherNamespace = "http://xml.weather.yahoo.com/ns/rss/1.0";

        private readonly WeatherItem _current = new WeatherItem();
        private readonly List<WeatherItem> _weatherItems = new List<WeatherItem>();

        public WeatherInfo(string xml)
        {
            // No resolver, so no external DTD or entity is fetched while parsing.
            var document = new XmlDocument { XmlResolver = null };
            document.LoadXml(xml);
            var names = new XmlNamespaceManager(document.NameTable);
            // XPath needs the prefix bound to the namespace URI. The prefix must match the one
            // used in the queries.
            names.AddNamespace("yweather", WeatherNamespace);

            // Without a condition element, Current stays uninitialized.
            var condition = document.SelectSingleNode("//yweather:condition", names);
            if (condition != null)
            {
                // The current weather takes its temperature from "temp", forecasts from "high".
                Read(_current, condition, "temp");
            }

            foreach (XmlNode forecast in document.SelectNodes("//yweather:forecast", names))
            {
                var item = new WeatherItem();
                Read(item, forecast, "high");
                _weatherItems.Add(item);
            }
        }

        private static void Read(WeatherItem item, XmlNode node, string temperature)
        {
            DateTime date;
            var text = node.GetAttribute("date", string.Empty);
            // Longer date texts drop their first five characters and keep the next eleven. Text
            // that does not parse leaves Date unset.
            if (DateTime.TryParse(text.Length > 16 ? text.Substring(5, 11) : text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                item.Date = date;
            }
            item.Text = node.GetAttribute("text", string.Empty);
            item.Code = node.GetAttribute("code", 3200);
            item.Temperature = node.GetAttribute(temperature, 0);
            // Marked initialized even when the date could not be parsed.
            item.IsInitialized = true;
        }

        public WeatherItem Current
        {
            get { return _current; }
        }

        public string ReadableTemperature
        {
            get { return _current.ReadableTemperature; }
        }

        public Image Image
        {
            get { return _current.Image; }
        }

        public IList<WeatherItem> WeatherItems
        {
            get { return _weatherItems; }
        }
    }
}
