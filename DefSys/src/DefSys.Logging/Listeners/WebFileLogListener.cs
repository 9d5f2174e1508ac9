using System;
using System.Globalization;

namespace Def.Log
{
	/// <summary>
	/// Logování pro web.
	/// </summary>
	public class WebFileLogListener : FileLogListener
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		public WebFileLogListener() : base(FileNaming.DateOnly) { }

		/// <summary>
		/// Konstruktor.
		/// </summary>
		public WebFileLogListener(LogLevel logLevel, string logDirectory) : base(logLevel, logDirectory, FileNaming.DateOnly) { }

		/// <summary>
		/// Zapíše zprávy do souboru.
		/// </summary>
		/// <param name="message">Zpráva.</param>
		/// <param name="logLevel">Úroveň logování.</param>
		public override void Write(string message, LogLevel logLevel)
		{
			// The name is recomputed on every write, so each day gets its own file named
			// yyyy.MM.dd.txt in invariant culture.
			SetLogFileName(DateTime.Now.ToString("yyyy.MM.dd", CultureInfo.InvariantCulture) + ".txt");
			base.Write(message, logLevel);
		}

		protected override string GetLogLine(string message, LogLevel logLevel)
		{
			string userHostAddress;
			try
			{
				userHostAddress = "TODO";
			}
			catch
			{
				userHostAddress = "Unknown";
			}

			// The line is host, time, level and message separated by tabs. The time uses the
			// invariant culture's default pattern.
			return String.Format(CultureInfo.InvariantCulture,
			                     "{0}\t{1}\t{2}\t{3}", userHostAddress, DateTime.Now, logLevel, message);
		}
	}
}
