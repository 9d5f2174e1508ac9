/*
 * User-scoped settings for the music feature, read and written through ApplicationSettingsBase;
 * the defaults are given as strings, which the settings system converts to bool and int.
 */
using System.Configuration;

namespace FrontDisplay.Music
{
    public sealed class Configuration : ApplicationSettingsBase
    {
        [UserScopedSetting]
        [DefaultSettingValue("false")]
        public bool IsAutoShowOnPlaying
        {
            get
            {
                // The indexer key must equal the property name, because ApplicationSettingsBase
                // names each setting after its property; a mismatch fails at run time.
                return (bool)this["IsAutoShowOnPlaying"];
            }
            set
            {
                this["IsAutoShowOnPlaying"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("true")]
        public bool IsCloseOnIdle
        {
            get
            {
                return (bool)this["IsCloseOnIdle"];
            }
            set
            {
                this["IsCloseOnIdle"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("15")]
        public int IdleTimeout
        {
            get
            {
                return (int)this["IdleTimeout"];
            }
            set
            {
                this["IdleTimeout"] = value;
            }
        }
    }
}
