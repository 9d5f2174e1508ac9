/*
 * Per-user connection settings built on ApplicationSettingsBase. MpdClient fills them from its
 * constructor arguments or from the configuration section, and Connect then reads the address,
 * port and password from them.
 */
namespace Mpd
{
	using System.Configuration;

	public sealed class Configuration : ApplicationSettingsBase
	{
		[UserScopedSetting]
		[DefaultSettingValue("192.168.1.2")]
		public string IpAddress
		{
			get
			{
				return (string)this["IpAddress"];
			}
			set
			{
				this["IpAddress"] = value;
			}
		}

		[UserScopedSetting]
		[DefaultSettingValue("6600")]
		public int Port
		{
			get
			{
				return (int)this["Port"];
			}
			set
			{
				this["Port"] = value;
			}
		}

		[UserScopedSetting]
		public string Password
		{
			get
			{
				return (string)this["Password"];
			}
			set
			{
				this["Password"] = value;
			}
		}
	}
}
