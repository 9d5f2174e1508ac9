using System.Configuration;

namespace Def.Log
{
	/// <summary>
	/// Representuje kolekci konfiguračních elementů pro logování do emailu,
	/// které se v aplikačním konfiguračním souboru jeví jako jednotka.
	/// </summary>
	public sealed class EmailListenerElementCollection : ConfigurationElementCollection
	{
		/// <summary>
		/// Když je v konfiguračním souboru prvek EmailListenerConfigurationElement, je při čtení konfigurace volána tato metoda.
		/// </summary>
		protected override ConfigurationElement CreateNewElement()
		{
			// Called once for each email element read from the configuration.
			return new EmailListenerConfigurationElement();
		}

		/// <summary>
		/// Toto je metoda kterou používá .NET Framework k nalezení klíče pro každý instanci v kolekci, která má definován unikátní klíč, pro každý prvek je klíč nalezen při abstrakci.
		/// </summary>
		/// <param name="element">Konfigurační element.</param>
		protected override object GetElementKey(ConfigurationElement element)
		{
			// Elements are told apart only by their To address.
			return ((EmailListenerConfigurationElement)(element)).To;
		}
	}
}
