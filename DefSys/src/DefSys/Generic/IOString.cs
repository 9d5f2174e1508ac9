using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace Def
{
	/// <summary>
	/// Reprezentuje třídu pro práci se streamy a řetězci.
	/// </summary>
	public static class IOString
	{
		/// <summary>
		/// Serializace objektu do řetězce.
		/// </summary>
		/// <typeparam name="T">Typ objektu.</typeparam>
		/// <param name="obj">Objekt pro serializaci.</param>
		public static string Serialize<T>(T obj)
		{
			// XmlSerializer needs T to be a public type with a parameterless constructor.
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			var stringWriter = new StringWriter();

			serializer.Serialize(stringWriter, obj);

			// Output written through a StringWriter declares encoding utf-16 in its XML header.
			return stringWriter.ToString();
		}

		/// <summary>
		/// Deserializace z řetězce.
		/// </summary>
		/// <typeparam name="T">Typ objektu.</typeparam>
		/// <param name="xmlData">Xml řetězec.</param>
		public static T Deserialize<T>(string xmlData)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			var stringReader = new StringReader(xmlData);

			// Malformed XML or a root that does not match T throws InvalidOperationException.
			var result = (T)serializer.Deserialize(stringReader);

			return result;
		}
	}
}
