using System.Configuration;

namespace Def.Log
{
	/// <summary>
	/// Tato třída definuje konfigurační element pro jeden prvek.
	/// </summary>
	public sealed class EmailListenerConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Email adresa.
		/// </summary>
		[ConfigurationProperty("To", IsRequired = true)]
		public string To
		{
			get
			{
				// Required. It also identifies the element within EmailListenerElementCollection.
				return (string)this["To"];
			}
		}

		/// <summary>
		/// Email odesilatele (Obsluha v případě, ze from slovo bude muset změnit název v konfiguračním souboru.)
		/// </summary>
		[ConfigurationProperty("From")]
		public string From
		{
			get
			{
				// Optional; no default is declared here.
				return (string)this["From"];
			}
		}

		/// <summary>
		/// Smtp server (Obsluha v případě, ze smtp slovo bude muset změnit název v konfiguračním souboru.)
		/// </summary>
		[ConfigurationProperty("SmtpServer")]
		public string SmtpServer
		{
			get
			{
				return (string)this["SmtpServer"];
			}
		}

		/// <summary>
		/// Předmět emailu.
		/// </summary>
		[ConfigurationProperty("Subject", DefaultValue = "Error")]
		public string Subject
		{
			get
			{
				return (string)this["Subject"];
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
