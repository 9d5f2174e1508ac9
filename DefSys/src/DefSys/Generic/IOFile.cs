using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace Def
{
	/// <summary>
	/// Representuje třídu pro práci se soubory.
	/// </summary>
	public static class IOFile
	{
		/// <summary>
		/// Serializuje objekt do binárního souboru.
		/// </summary>
		/// <typeparam name="T">Typ objektu.</typeparam>
		/// <param name="obj">Objekt.</param>
		/// <param name="fileName">Název souboru.</param>
		public static void Serialize<T>(T obj, string fileName)
		{
			var formatter = new BinaryFormatter();

			// The writer only supplies its BaseStream; the file is created or overwritten.
			using (var stream = new StreamWriter(fileName))
			{
				// The formatter writes to the raw stream, bypassing the writer's text encoding.
				formatter.Serialize(stream.BaseStream, obj);
			}
		}

		/// <summary>
		/// Deserializuje objekt z binárního souboru.
		/// </summary>
		/// <typeparam name="T">Typ objektu.</typeparam>
		/// <param name="fileName">Název souboru.</param>
		/// <returns>Deserializovaný objekt.</returns>
		public static T Deserialize<T>(string fileName) where T : new()
		{
			var formatter = new BinaryFormatter();

			T obj;
			using (var stream = new StreamReader(fileName))
			{
				// The cast throws InvalidCastException if the file holds a different type.
				obj = (T)formatter.Deserialize(stream.BaseStream);
			}

			return obj;
		}

	}
}
