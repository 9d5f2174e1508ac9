using System.Configuration;

namespace Def.Log
{
	/// <summary>
	/// Tato třída definuje konfigurační element pro jeden prvek.
	/// </summary>
	public sealed class FileListenerConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Výchozí adresář.
		/// </summary>
		[ConfigurationProperty("Directory", DefaultValue = "Logs")]
		public string Directory
		{
			get
			{
				// Defaults to "Logs". It is also the key in FileListenerElementCollection.
				return (string)this["Directory"];
			}
		}

		/// <summary>
		/// Předpona (Obsluha v případě, ze prefix slovo bude muset změnit název v konfiguračním souboru.)
		/// </summary>
		[ConfigurationProperty("Prefix")]
		public string Prefix
		{
			get
			{
				return (string)this["Prefix"];
			}
		}

		/// <summary>
		/// Pojmenování souboru.
		/// </summary>
		[ConfigurationProperty("FileNaming", DefaultValue = FileLogListener.FileNaming.DateOnly)]
		public FileLogListener.FileNaming FileNaming
		{
			get
			{
				// Defaults to DateOnly when the attribute is omitted.
				return (FileLogListener.FileNaming)this["FileNaming"];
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
	}
}
