using System.Globalization;
using System.Xml;

namespace System.Xml
{
    /// <summary>
    /// Reprezentuje extension methody pro XML.
    /// </summary>
    public static class XmlExtension
    {
        /// <summary>
        /// Transformuje générický typ z řetzec.
        /// </summary>
        public static T GetValue<T>(string value)
        {
            object result;

            // bool and the integer types parse with the current culture, decimal, floating and
            // DateTime with the invariant culture; enum names ignore case.
            if (typeof(T) == typeof(bool))
            {
                result = Convert.ToBoolean(value);
            }
            else if (typeof(T) == typeof(short))
            {
                result = Convert.ToInt16(value);
            }
            else if (typeof(T) == typeof(int))
            {
                result = Convert.ToInt32(value);
            }
            else if (typeof(T) == typeof(long))
            {
                result = Convert.ToInt64(value);
            }
            else if (typeof(T) == typeof(decimal))
            {
                result = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
            else if (typeof(T) == typeof(double))
            {
                result = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            else if (typeof(T) == typeof(float))
            {
                result = Convert.ToSingle(value, CultureInfo.InvariantCulture);
            }
            else if (typeof(T) == typeof(DateTime))
            {
                result = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
            }
            else if (typeof(T).IsEnum)
            {
                result = Enum.Parse(typeof(T), value, true);
            }
            else
            {
                // Any other type gets the string itself, so T must then be string or object,
                // otherwise the cast below throws.
                result = value;
            }

            // Unboxing needs the boxed type to be exactly T, which every branch above produces.
            return (T)result;
        }

        /// <summary>
        /// Vrátí atribut jako nullovatelný typ
        /// </summary>
        public static T? GetAttribute<T>(this XmlNode xmlNode, string name) where T : struct
        {
            // Despite the nullable return type, a missing attribute throws and a found one always
            // yields a value.
            var result = xmlNode.GetAttribute(name);

            return GetValue<T>(result);
        }

        /// <summary>
        /// Vrátí atribut jako nullovatelný typ
        /// </summary>
        public static T? GetAttribute<T>(this XmlNode xmlNode, string name, T? defaultValue) where T : struct
        {
            try
            {
                // A missing attribute falls back to the default's text form, which is parsed
                // again; a null default becomes an empty string, fails to parse and null is
                // returned.
                var result = xmlNode.GetAttribute(name, Convert.ToString(defaultValue, CultureInfo.InvariantCulture));

                return GetValue<T>(result);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Vrátí hodnotu jako logický typ.
        /// </summary>
        /// <param name="xmlNode">Prvek.</param>
        /// <param name="name">Název atributu.</param>
        /// <param name="defaultValue">Výchozí hodnota v případě, že atribut nebyl nalezen.</param>
        /// <returns>Logický typ.</returns>
        public static bool GetAttribute(this XmlNode xmlNode, string name, bool defaultValue)
        {
            // Accepts "true"/"false" in any case, otherwise an integer where only values above
            // zero count as true, e.g. "1" is true, "0" and "-2" are false; other text gives the
            // default.
            var result = xmlNode.GetAttribute(name, defaultValue.ToString());

            try
            {
                return Convert.ToBoolean(result);
            }
            catch
            {
                try
                {
                    return Convert.ToInt32(result) > 0;
                }
                catch
                {
                    return defaultValue;
                }
            }
        }

        /// <summary>
        /// Vrátí hodnotu jako celočíselný typ.
        /// </summary>
        /// <param name="xmlNode">Prvek.</param>
        /// <param name="name">Název atributu.</param>
        /// <param name="defaultValue">Výchozí hodnota v případě, že atribut nebyl nalezen.</param>
        /// <returns>Celočíselný typ.</returns>
        public static int GetAttribute(this XmlNode xmlNode, string name, int defaultValue)
        {
            // A missing attribute goes through the default's text form; unparsable or out-of-range
            // values also return the default.
            var result = xmlNode.GetAttribute(name, defaultValue.ToString());

            try
            {
                return Convert.ToInt32(result);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Vrací textovou hodnotu prvku.
        /// </summary>
        /// <param name="xmlNode">Prvek.</param>
        /// <param name="name">Název atributu.</param>
        /// <param name="defaultValue">Výchozí hodnota pokud hodnota nenalezena nebo je nevalidní.</param>
        /// <returns>Textová hodnota atributu.</returns>
        public static string GetAttribute(this XmlNode xmlNode, string name, string defaultValue)
        {
            try
            {
                // For a missing attribute the indexer returns null and the access throws; that and
                // a null node both end in the default.
                return xmlNode.Attributes[name].Value;
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Vrací textovou hodnotu prvku.
        /// </summary>
        /// <param name="xmlNode">Prvek.</param>
        /// <param name="name">Název atributu.</param>
        /// <returns>Textová hodnota atributu.</returns>
        public static string GetAttribute(this XmlNode xmlNode, string name)
        {
            try
            {
                return xmlNode.Attributes[name].Value;
            }
            catch (Exception exception)
            {
                // Any failure, a null node included, becomes a plain Exception that keeps the
                // cause as InnerException.
                throw new Exception(String.Format("Attribute '{0}' not found.", name), exception);
            }
        }

        /// <summary>
        /// Vrací hodnotu generického prvku.
        /// </summary>
        /// <typeparam name="T">Typ pro převod.</typeparam>
        /// <param name="xmlNode">Prvek.</param>
        /// <param name="name">Název prvku.</param>
        /// <param name="defaultValue">Výchozí hodnota v případě, že se nepodaří najít hodnotu.</param>
        /// <returns>Hodnota prvku.</returns>
        public static T GetElement<T>(this XmlNode xmlNode, string name, T defaultValue)
        {
            // A missing element goes through the default's text form; any parse failure returns
            // the default itself.
            string result = xmlNode.GetElement(name, Convert.ToString(defaultValue, CultureInfo.InvariantCulture));

            try
            {
                return GetValue<T>(result);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Vrací logický typ prvku.
        /// </summary>
        /// <param name="xmlNode">Prvek.</param>
        /// <param name="name">Název prvku.</param>
        /// <param name="defaultValue">Výchozí hodnota v případě, že se nepodaří najít hodnotu.</param>
        /// <returns>Hodnota prvku.</returns>
        public static bool GetElement(this XmlNode xmlNode, string name, bool defaultValue)
        {
            var result = xmlNode.GetElement(name, defaultValue.ToString());

            try
            {
                // Same rules as the bool attribute overload: text first, then an integer above
                // zero.
                return Convert.ToBoolean(result);
            }
            catch (FormatException)
            {
                try
                {
                    // Overflowing or non-numeric text also yields the default.
                    return Convert.ToInt32(result) > 0;
                }
                catch
                {
                    return defaultValue;
                }
            }
        }

        /// <summary>
        /// Vrací celočíselný typ prvku.
        /// </summary>
        /// <param name="xmlNode">Prvek.</param>
        /// <param name="name">Název prvku.</param>
        /// <param name="defaultValue">Výchozí hodnota v případě, že se nepodaří najít hodnotu.</param>
        /// <returns>Hodnota prvku.</returns>
        public static int GetElement(this XmlNode xmlNode, string name, int defaultValue)
        {
            var result = xmlNode.GetElement(name, defaultValue.ToString());

            try
            {
                return Convert.ToInt32(result);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Vrací hodnotu prvku.
        /// </summary>
        /// <param name="xmlNode">Prvek.</param>
        /// <param name="name">Název prvku.</param>
        /// <param name="defaultValue">Výchozí hodnota v případě, že se nepodaří najít prvek.</param>
        /// <returns>Hodnota prvku.</returns>
        public static string GetElement(this XmlNode xmlNode, string name, string defaultValue)
        {
            try
            {
                // Only direct children are searched and the first whose Name, prefix included,
                // matches wins; InnerText joins all nested text.
                foreach (XmlNode node in xmlNode.ChildNodes)
                {
                    if (node.Name == name)
                    {
                        return node.InnerText;
                    }
                }

                // Reached when no child matches; an empty matching element returns "" rather than
                // the default.
                return defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Vrací hodnotu prvku.
        /// </summary>
        /// <param name="xmlNode">Prvek.</param>
        /// <param name="name">Název prvku.</param>
        public static string GetElement(this XmlNode xmlNode, string name)
        {
            try
            {
                foreach (XmlNode node in xmlNode.ChildNodes)
                {
                    if (node.Name == name)
                    {
                        return node.InnerText;
                    }
                }

                // Caught just below and wrapped again, so callers get two nested exceptions with
                // the same message.
                throw new Exception(String.Format("Element '{0}' not found.", name));
            }
            catch (Exception exception)
            {
                throw new Exception(String.Format("Element '{0}' not found.", name), exception);
            }
        }
    }
}
