using System;
using System.Xml;

namespace FrontDisplay.Weather
{
    /// <summary>
    /// A city of the weather service, kept in the user's settings.
    /// </summary>
    [Serializable]
    public class City
    {
        public string Name { get; set; }

        /// <summary>
        /// Location code of the weather service, e.g. RSXX0091.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Needed to read a City back from the saved settings.
        /// </summary>
        public City()
        {
        }

        public City(string name, string code)
        {
            Name = name;
            Code = code;
        }

        /// <summary>
        /// City from a "loc" node of the city search result: &lt;loc id="RSXX0091" type="1"&gt;Saint Petersburg, Russia&lt;/loc&gt;.
        /// </summary>
        public City(XmlNode node) : this(node.InnerText.Trim(), node.GetAttribute("id"))
        {
        }

        /// <summary>
        /// Address of the city's weather forecast (RSS with yweather elements).
        /// </summary>
        public Uri GetXmlUrl(bool isCelsius)
        {
            // The code is escaped for the query string. u selects Celsius (c) or Fahrenheit (f).
            return new Uri(string.Format("http://weather.yahooapis.com/forecastrss?p={0}&u={1}", Uri.EscapeDataString(Code), isCelsius ? "c" : "f"));
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
