using System.Configuration;

namespace Def.Log
{
	/// <summary>
	/// Representuje kolekci konfiguračních elementů pro logování do souboru,
	/// které se v aplikačním konfiguračním souboru jeví jako jednotka.
	/// </summary>
	public sealed class FileListenerElementCollection : ConfigurationElementCollection
	{
		/// <summary>
		/// Když je v konfiguračním souboru prvek FileListenerConfigurationElement, je při čtení konfigurace volána tato metoda.
		/// </summary>
		protected override ConfigurationElement CreateNewElement()
		{
			// Called once for each file element read from the configuration.
			return new FileListenerConfigurationElement();
		}

		/// <summary>
		/// Toto je metoda kterou používá .NET Framework k nalezení klíče pro každý instanci v kolekci, která má definován unikátní klíč, pro každý prvek je klíč nalezen při abstrakci.
		/// </summary>
		/// <param name="element">Konfigurační element.</param>
		protected override object GetElementKey(ConfigurationElement element)
		{
			// Keyed by Directory. Since it defaults to "Logs", all elements that omit it share the
			// key "Logs".
			return ((FileListenerConfigurationElement)(element)).Directory;
		}
	}
}
