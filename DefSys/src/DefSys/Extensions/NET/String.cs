using System.Text.RegularExpressions;
using System.Collections;
using System.IO;

namespace System
{
	/// <summary>
	/// Representuje extension methody pro .NET typy.
	/// </summary>
	public static class Extension
	{
		/// <summary>
		/// Zjišťuje, jestli je platná e-mailová adresa.
		/// </summary>
		public static bool IsValidEmailAddress(this string email)
		{
			// Null yields false instead of throwing, so CheckEmail reports it as an invalid
			// address.
			if (email == null)
				return false;

			// The address may not start with a dot; besides the listed endings, any final part of
			// two or more letters is accepted.
			return Regex.IsMatch(email, @"^[-a-zA-Z0-9_+][-.a-zA-Z0-9_+]*@[-.a-zA-Z0-9]+(\.[-.a-zA-Z0-9]+)*\.(com|edu|info|gov|int|mil|net|org|biz|name|museum|coop|aero|pro|[a-zA-Z]{2,})$",
				RegexOptions.IgnorePatternWhitespace);
		}

		/// <summary>
		/// Rozděluje text na prvky
		/// </summary>
		/// <param name="text">Text, který se má rozdělit.</param>
		/// <param name="delimiters">Oddělovače.</param>
		/// <returns>Pole s rozděleným textem.</returns>
		public static string[] SplitQuoted(this string text, string delimiters = null)
		{
			if (text == null)
				throw new ArgumentNullException("text");

			if (String.IsNullOrEmpty(delimiters))
				delimiters = " \t";

			ArrayList list = new ArrayList();
			// Delimiters go into a character class unescaped, so ']', '\', '^' or '-' among them
			// change its meaning. Quoted text loses its quotes but keeps backslash escapes, e.g. a
			// "b c" d gives a, b c and d.
			string pattern = "\"([^\"\\\\]*(?:\\\\.[^\"\\\\]*)*)\"|([^" + delimiters + "]+)";

			foreach (Match match in Regex.Matches(text, pattern))
			{
				string quoted = match.Groups[1].Value;
				string buffer = match.Groups[2].Value;

				if (!String.IsNullOrEmpty(buffer))
				{
					list.Add(buffer);
				}
				else
				{
					// An empty quoted pair "" still adds an empty string.
					list.Add(quoted);
				}
			}

			return (string[])list.ToArray(typeof(string));
		}

		/// <summary>
		/// Vyvolá událost.
		/// </summary>
		/// <param name="action">událost.</param>
		public static void Fire(this Action action)
		{
			// The delegate is held in a parameter, so the check and the call use the same instance
			// even if the event field changes in between.
			if (action != null)
			{
				action();
			}
		}
		/// <summary>
		/// Vyvolá událost.
		/// </summary>
		/// <param name="action">Událost.</param>
		/// <param name="parameter">Parametr události.</param>
		public static void Fire<T>(this Action<T> action, T parameter)
		{
			if (action != null)
			{
				action(parameter);
			}
		}
		/// <summary>
		/// Vyvolá událost.
		/// </summary>
		/// <typeparam name="T1">Typ prvního parametru.</typeparam>
		/// <typeparam name="T2">Typ druhého parametru.</typeparam>
		/// <param name="action">Událost.</param>
		/// <param name="param1">První parametr.</param>
		/// <param name="param2">Druhý parametr.</param>
		public static void Fire<T1, T2>(this Action<T1, T2> action, T1 param1, T2 param2)
		{
			if (action != null)
			{
				action(param1, param2);
			}
		}
		/// <summary>
		/// Vyvolá událost.
		/// </summary>
		/// <param name="eventHandler">Událost.</param>
		/// <param name="sender">Objekt, který vyvolal událost.</param>
		public static void Fire(this EventHandler eventHandler, object sender)
		{
			if (eventHandler != null)
			{
				eventHandler(sender, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Vyvolá událost.
		/// </summary>
		/// <typeparam name="T">Typ data.</typeparam>
		/// <param name="eventHandler">Událost.</param>
		/// <param name="sender">Objekt, který vyvolal událost.</param>
		/// <param name="eventArgs">Událost.</param>
		public static void Fire<T>(this EventHandler<T> eventHandler, object sender, T eventArgs) where T : EventArgs
		{
			if (eventHandler != null)
			{
				eventHandler(sender, eventArgs);
			}
		}

		/// <summary>
		/// Sjednotí oddělovače v cestě a odstraní oddělovače na konci.
		/// </summary>
		/// <param name="path">Cesta.</param>
		/// <returns>Upravená cesta.</returns>
		public static string NormalizePath(this string path)
		{
			string result = path.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

			// All trailing separators are removed, e.g. "C:\Logs\\" becomes "C:/Logs" on Windows
			// and "/" becomes an empty string; path must not be null.
			while (result.Length > 0 && result[result.Length - 1] == Path.AltDirectorySeparatorChar)
			{
				result = result.Substring(0, result.Length - 1);
			}

			return result;
		}
	}
}
