using System;

namespace Def.Log
{
	/// <summary>
	/// Logování do konzole.
	/// </summary>
	public class ConsoleLogListener : LogListener
	{
		/// <summary>
		/// Napíše zprávy do konzole.
		/// </summary>
		/// <param name="message">Zpráva.</param>
		/// <param name="logLevel">Úroveň logování.</param>
		public override void Write(string message, LogLevel logLevel)
		{
			// Separators are quoted so they do not follow the current culture. Fields are time
			// with seven fractional digits, level and message, separated by tabs.
			Console.WriteLine("{0:yyyy'-'MM'-'dd' 'HH':'mm':'ss'.'fffffff}\t{1}\t{2}", DateTime.Now, logLevel, message);
		}
	}
}
