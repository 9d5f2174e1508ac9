#region Usings

using System;
using System.Configuration;
using System.IO;

#endregion

namespace MPlayer.Core
{
	/// <summary>
	///   Configuration section
	/// </summary>
	public sealed class Configuration : ConfigurationSection
	{
		/// <summary>
		///   Gets the root directory.
		/// </summary>
		/// <value>The root directory.</value>
		[ConfigurationProperty("RootDirectory", IsRequired = true)]
		public string RootDirectory
		{
			get
			{
				// Checked on every read, not at load: a missing directory throws
				// ApplicationException each time the property is read.
				var ret = (string)this["RootDirectory"];
				if (!Directory.Exists(ret))
				{
					throw new ApplicationException(string.Format("Directory '{0}' does not exist.", ret));
				}
				return ret;
			}
		}

		/// <summary>
		///   Gets the database file.
		/// </summary>
		/// <value>The database file.</value>
		[ConfigurationProperty("DatabaseFile", IsRequired = false, DefaultValue = "Music.dat")]
		public string DatabaseFile
		{
			get { return (string)this["DatabaseFile"]; }
		}

		/// <summary>
		///   Gets a value indicating whether [act as MPD].
		/// </summary>
		/// <value><c>true</c> if [act as MPD]; otherwise, <c>false</c>.</value>
		[ConfigurationProperty("ActAsMpd", IsRequired = false, DefaultValue = "false")]
		public bool ActAsMpd
		{
			// The string default is converted by the configuration system to the property's type,
			// so an absent attribute reads as false.
			get { return (bool)this["ActAsMpd"]; }
		}

		/// <summary>
		///   Gets the MPD address.
		/// </summary>
		/// <value>The MPD address.</value>
		[ConfigurationProperty("MpdAddress", IsRequired = false, DefaultValue = "127.0.0.1")]
		public string MpdAddress
		{
			get { return (string)this["MpdAddress"]; }
		}

		/// <summary>
		///   Gets the MPD port.
		/// </summary>
		/// <value>The MPD port.</value>
		[ConfigurationProperty("MpdPort", IsRequired = false, DefaultValue = "6600")]
		public int MpdPort
		{
			// An absent attribute reads as 6600, converted from the string default.
			get { return (int)this["MpdPort"]; }
		}

		/// <summary>
		///   Gets the config.
		/// </summary>
		/// <returns></returns>
		public static Configuration GetConfig()
		{
			// The section name must match the element in the config file; GetSection returns null
			// when it is absent.
			var ret = (Configuration)ConfigurationManager.GetSection("MusicPlayer");
			if (ret == null)
			{
				throw new ApplicationException(string.Format("Config section '{0}' is missed in config file.", "MusicPlayer"));
			}

			return ret;
		}
	}
}
