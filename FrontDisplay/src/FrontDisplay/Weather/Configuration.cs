/*
 * User-scoped settings for the weather plugin, kept through ApplicationSettingsBase. City and
 * ShowWeatherHotkey return a freshly built default when nothing is stored, without saving it,
 * while IsCelsius defaults to true through its attribute.
 */
using System.Configuration;
using System.Windows.Input;

namespace FrontDisplay.Weather
{
    public sealed class Configuration : ApplicationSettingsBase
    {
        [UserScopedSetting]
        public City City
        {
            get
            {
                if (this["City"] == null)
                {
                    return new City("Saint Petersburg, Russia", "RSXX0091");
                }
                else
                {
                    return (City)this["City"];
                }
            }
            set { this["City"] = value; }
        }

        [UserScopedSetting]
        public HotkeyInfo ShowWeatherHotkey
        {
            get
            {
                if (this["ShowWeatherHotkey"] == null)
                {
                    // The default is Win+Shift+W. A new instance is returned on each read, so
                    // changing it without assigning the property back is not stored.
                    return new HotkeyInfo { Win = true, Shift = true, Key = Key.W };
                }
                else
                {
                    return (HotkeyInfo)this["ShowWeatherHotkey"];
                }
            }
            set { this["ShowWeatherHotkey"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("true")]
        public bool IsCelsius
        {
            get { return (bool)this["IsCelsius"]; }
            set { this["IsCelsius"] = value; }
        }
    }
}
