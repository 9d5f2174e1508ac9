using System.Configuration;

namespace Def.Log
{
	/// <summary>
	/// Representuje konfigurační element pro nastavení logu.
	/// </summary>
	public sealed class Configuration : ConfigurationSection
	{
		/// <summary>
		/// Výchozí adresář pro uložení logů.
		/// </summary>
		[ConfigurationProperty("Directory", DefaultValue = "Logs")]
		public string Directory
		{
			get
			{
				// Same default as FileListenerConfigurationElement.Directory.
				return (string)this["Directory"];
			}
		}

		/// <summary>
		/// Úroveň logování.
		/// </summary>
		[ConfigurationProperty("Level", DefaultValue = LogLevel.Error)]
		public LogLevel Level
		{
			get
			{
				// Defaults to Error, value 0 in LogLevel.
				return (LogLevel)this["Level"];
			}
		}

		/// <summary>
		/// Aby uživatel mohl získat přístup do konfiguračního souboru aplikace, bude nadřazený prvek obsahovat prvky souboru.
		/// </summary>
		[ConfigurationProperty("File")]
		public FileListenerElementCollection File
		{
			get
			{
				// Read from a child element named File; its items are keyed by Directory.
				return (FileListenerElementCollection)this["File"];
			}
		}

		/// <summary>
		/// Aby uživatel mohl získat přístup do konfiguračního souboru aplikace, bude nadřazený prvek obsahovat prvky emailu.
		/// </summary>
		[ConfigurationProperty("Email")]
		public EmailListenerElementCollection Email
		{
			get
			{
				return (EmailListenerElementCollection)this["Email"];
			}
		}
	}
}
