/*
 * Reads the MPD connection settings from the application configuration section named "MpdClient".
 * GetConfig returns that section typed as this class. If the lookup throws, it logs the exception
 * and returns null. MpdClient's parameterless constructor copies these values into the user
 * settings.
 */
namespace Mpd
{
    using System.Configuration;

    using Def.Log;

    public sealed class AppConfiguration : ConfigurationSection
    {
        [ConfigurationProperty("IpAddress", IsRequired = true)]
        public string IpAddress
        {
            get
            {
                return (string)this["IpAddress"];
            }
        }

        /// <summary>
        /// When the attribute is absent, the port falls back to 6600.
        /// </summary>
        [ConfigurationProperty("Port", DefaultValue = "6600")]
        public int Port
        {
            get
            {
                return (int)this["Port"];
            }
        }

        [ConfigurationProperty("Password")]
        public string Password
        {
            get
            {
                return (string)this["Password"];
            }
        }

        public static AppConfiguration GetConfig()
        {
            try
            {
                var config = (AppConfiguration)ConfigurationManager.GetSection("MpdClient");
                return config;
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
            }

            return null;
        }
    }
}
