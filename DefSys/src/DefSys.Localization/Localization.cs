using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Def.Log;

namespace Def
{
	/// <summary>
	/// Representuje třídu pro lokalizaci.
	/// </summary>
	public static class Localization
	{
		// oddělovač
		private const string Separator = ".";

		// uložiště textů
		private static Dictionary<string, string> _localizationStrings;

		// uložiště jazyků
		private static List<CultureInfo> _availableLanguages;

		// aktuální kultura
		private static CultureInfo _currentCulture;

		/// <summary>
		/// Event který notifikuje o změně kultury.
		/// </summary>
		public static event Action<CultureInfo> CultureChanged;

		/// <summary>
		/// Only lists languages. Strings stay empty until CurrentCulture is set, because Init runs
		/// only from the setter. A missing Lang folder leaves AvailableLanguages empty.
		/// </summary>
		static Localization()
		{
			// nastavení aktuální kultury
			_currentCulture = Thread.CurrentThread.CurrentUICulture;
			// inicializace uložiště
			_localizationStrings = new Dictionary<string, string>();
			// dostupné jazyky
			_availableLanguages = new List<CultureInfo>();

            string lang = "Lang/";
            try
            {
                foreach (var dir in Directory.GetDirectories(lang))
                {
                    try
                    {
                        // The folder name is parsed as a culture and rebuilt from its
                        // KeyboardLayoutId, so a neutral name such as "cs" yields a specific
                        // culture, the same way the setter does.
                        var culture = new CultureInfo(new CultureInfo(Path.GetFileNameWithoutExtension(dir)).KeyboardLayoutId);
                        _availableLanguages.Add(culture);
                    }
                    catch (ArgumentNullException)
                    {
                    }
                    catch (ArgumentException)
                    {
                        Logger.Warning(String.Format("Invalud culture {0}", dir));
                    }
                }
            }
            catch (DirectoryNotFoundException)
            {
            }
		}

		/// <summary>
		/// Dostupné jazyky.
		/// </summary>
		public static IEnumerable<CultureInfo> AvailableLanguages
		{
			get
			{
				return _availableLanguages;
			}
		}

		/// <summary>
		/// Aktuální kultura.
		/// </summary>
		public static CultureInfo CurrentCulture
		{
			get
			{
				return _currentCulture;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentException("Culture can not be null.");
				}

				// nastaví kulturu
				_currentCulture = value;

				// pokud je kultura neutrální, použij místo ní specifickou kulturu
				if (_currentCulture.IsNeutralCulture)
				{
					_currentCulture = new CultureInfo(_currentCulture.KeyboardLayoutId);
				}

				// vyvolej inicializaci
				Init(_currentCulture);

				// vyvolej událost
				CultureChanged.Fire(_currentCulture);
			}
		}

		// Inicializuj lokaci z adresáře Lang, ze specifických souborů dané lokace
		private static void Init(CultureInfo cultureInfo)
		{
			// Replaces the whole dictionary, so strings of the previous language are gone. Files
			// come from Lang/ plus the two-letter name, so cs-CZ reads Lang/cs. XML files load
			// before text files and the first value of a key wins, so XML beats text. Any
			// exception stops the remaining files and is only logged.
			try
			{
				// nastaví aktuální kulturu
				Thread.CurrentThread.CurrentUICulture = cultureInfo;

				// inicializuj uložiště
				_localizationStrings = new Dictionary<string, string>();

				// adresář s lokalizacemi
                string lang = "Lang/" + cultureInfo.TwoLetterISOLanguageName;
				// nejprve zpracuj všechny xml soubory
				foreach (var xmlFile in Directory.GetFiles(lang, "*.xml"))
				{
					// přidej lokalizované texty z xml souboru
					ReadXmlFile(xmlFile);
				}

				// poté zpracuj všechny textové soubory
				foreach (var textFile in Directory.GetFiles(lang, "*.txt"))
				{
					// přidej lokalizované texty z textového souboru
					ReadTextFile(textFile);
				}
			}
			catch (Exception exception)
			{
				Logger.Error(exception);
			}
		}

		/// <summary>
		/// Načítá xml soubor s lokalizacemi.
		/// </summary>
		/// <param name="fileName">Název souboru.</param>
		private static void ReadXmlFile(string fileName)
		{
			try
			{
				// vytvoření instance dokumentu
				var xmlDocument = new XmlDocument();
				// External resources such as DTDs are not resolved while loading.
				xmlDocument.XmlResolver = null;

				// nahrát xml z disku
				xmlDocument.Load(fileName);

				if (xmlDocument.DocumentElement == null)
				{
					return;
				}

				// projdi hlavičku
				ParseXml(xmlDocument.DocumentElement, String.Empty);
			}
			catch (XmlException exception)
			{
				// Only XML errors are caught here; I/O errors reach Init and stop the remaining
				// files.
				Logger.Error(exception);
			}
		}

		/// <summary>
		/// Parsuje xml soubor.
		/// </summary>
		/// <param name="node">Uzel.</param>
		/// <param name="prefix">Předpona.</param>
		private static void ParseXml(XmlNode node, string prefix)
		{
			// projdi všechny uzly
			foreach (XmlNode child in node.ChildNodes)
			{
				// The root element is not part of the key: <r><Menu><Open>x</Open></Menu></r>
				// gives "Menu.Open".
				var key = String.IsNullOrEmpty(prefix) ? child.Name : prefix + Separator + child.Name;

				// pokud uzel nemá žádné podřízené uzly (pouze hodnotu)
				if (!child.HasChildNodes || (child.HasChildNodes && child.ChildNodes.Count == 1 && child.FirstChild.NodeType != XmlNodeType.Element))
				{
                    // A leaf is an element with no children or a single non-element child such as
                    // text; its InnerText is stored.
                    AddLocalizedString(key, child.InnerText);
                }
				else
				{
					// vytvoř rekurzivně podřízený uloz
					ParseXml(child, key);
				}
			}
		}

		/// <summary>
		/// Přidá lokalizovaný text do repozitáře lokalizací.
		/// </summary>
		/// <param name="key">Kód.</param>
		/// <param name="value">Text.</param>
		private static void AddLocalizedString(string key, string value)
		{
			// pokud již klíč nebyl přidán
			if (!_localizationStrings.ContainsKey(key))
			{
                // First value wins; later duplicates are only logged.
                _localizationStrings.Add(key, value);
            }
			else
			{
				Logger.Warning(String.Format("Duplicate key '{0}' for locale '{1}'", key, CurrentCulture));
			}
		}

		private static void ReadTextFile(string fileName)
		{
			using (var streamReader = new StreamReader(fileName))
			{
				string keyPrefix = Path.GetFileNameWithoutExtension(fileName) + ".";

				string text = streamReader.ReadToEnd();
				string[] lines = text.Split('\n');
				foreach (string line in lines)
				{
					int indexOf = line.IndexOf(':');
					if (indexOf > 0 && line.Length > indexOf + 1)
					{
						string key = line.Substring(0, indexOf).Trim();
						string value = line.Substring(indexOf + 1).Trim();
						if (key.Length > 0 && value.Length > 0)
						{
							AddLocalizedString(keyPrefix + key, value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Převede spojené slovo na slova oddělená mezerami.
		/// </summary>
		public static string ToSentenceCase(this string str)
		{
            // "saveFile" gives "save file". Matches do not overlap, so "aBcD" gives "a bc d".
            return Regex.Replace(str, @"[a-z][A-Z]", m => m.Value[0] + " " + char.ToLower(m.Value[1]));
		}

		/// <summary>
		/// Najde lokalizovaný text podle klíče.
		/// </summary>
		/// <param name="key">Kód.</param>
		/// <returns>Lokalizovaný text.</returns>
		public static string GetString(string key)
		{
            string result = GetString(key, null);

            if (result == null)
            {
                var index = key.LastIndexOf(Separator);
                // Uses the whole key when there is no dot, the dot is first, or nothing follows
                // it; "Menu.OpenFile" gives "Open file".
                var fromName = index > 0 && key.Length > index + Separator.Length ? key.Substring(index + 1) : key;

                result = ToSentenceCase(fromName);
                // Cached, so the next lookup of this key hits the dictionary.
                _localizationStrings.Add(key, result);

                Logger.Warning(String.Format("Localization: Key '{0}' was not found for locale '{1}'", key, CurrentCulture));
            }

            return result;
		}

		/// <summary>
		/// Najde lokalizovaný text podle klíče.
		/// </summary>
		/// <param name="key">Kód.</param>
		/// <param name="defaultValue">Výchozí hodnota.</param>
		/// <returns>Lokalizovaný text.</returns>
		public static string GetString(string key, string defaultValue)
		{
			string result;
			if (_localizationStrings.TryGetValue(key, out result))
			{
				return result;
			}

			Logger.Warning(String.Format("Localization: Key '{0}' was not found for locale '{1}'", key, CurrentCulture));

			// Stored values are never null, so null here marks a miss for the one-argument
			// overload.
			return defaultValue;
		}
	}
}
