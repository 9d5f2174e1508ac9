using System;
using System.Globalization;
using System.IO;

namespace Def.Log
{
	/// <summary>
	/// Logování do souboru.
	/// </summary>
	public class FileLogListener : LogListener
	{
		/// <summary>
		/// Jak bude pojmenován soubor.
		/// </summary>
		public enum FileNaming
		{
			/// <summary>
			/// Název bude obsahovat datum.
			/// </summary>
			DateOnly,
			/// <summary>
			/// Název bude obsahovat datum a čas.
			/// </summary>
			DateTime,
			/// <summary>
			/// Název bude název třídy, která zprávu zapisuje.
			/// </summary>
			ClassName,
		}

		private string _logDirectory;
		private string _logFileName;
		private string _logFile;
		private FileNaming _fileNaming;

		/// <summary>
		/// The directory is set before the file name, so the final SetLogFileName builds the path
		/// with it. The name is fixed here, so a DateOnly listener keeps writing to the file of the
		/// day it was created.
		/// </summary>
		private void Constructor(LogLevel logLevel, string logDirectory, FileNaming fileNaming)
		{
            LogLevel = logLevel;
            _fileNaming = fileNaming;
            SetLogDirectory(logDirectory);
            string fileMask = "yyyy.MM.dd";
            if (fileNaming == FileNaming.DateTime)
            {
                // Names then carry hour and minute as well, giving one file per listener creation
                // minute.
                fileMask += " HH.mm";
            }
            SetLogFileName(System.DateTime.Now.ToString(fileMask, CultureInfo.InvariantCulture) + ".txt");
        }

		/// <summary>
		/// Konstruktor.
		/// </summary>
		public FileLogListener()
		{
			Constructor(Logger.Level, Logger.Directory, FileNaming.DateOnly);
		}

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="fileNaming">Formát jména souboru.</param>
		public FileLogListener(FileNaming fileNaming)
		{
			Constructor(Logger.Level, Logger.Directory, fileNaming);
		}

		/// <summary>
		/// Konstruktor.
		/// </summary>
		public FileLogListener(LogLevel logLevel, string logDirectory, FileNaming fileNaming)
		{
			Constructor(logLevel, logDirectory, fileNaming);
		}

		/// <summary>
        /// Nastaví úložný adresář.
		/// </summary>
		/// <param name="logDirectory">Název adresáře.</param>
		protected void SetLogDirectory(string logDirectory)
		{
			_logDirectory = logDirectory;

            if (_logDirectory != null)
            {
                // Backslashes become '/' and trailing separators are stripped, so the '/' added in
                // SetLogFileName is never doubled.
                _logDirectory = _logDirectory.NormalizePath();
            }
			SetLogFileName(_logFileName);
		}

		/// <summary>
        /// Nastaví soubor pro zápis logů.
		/// </summary>
		/// <param name="fileName">Název souboru.</param>
		protected void SetLogFileName(string fileName)
		{
			_logFileName = fileName;
			_logFile = _logDirectory + Path.AltDirectorySeparatorChar + _logFileName;
		}

		/// <summary>
		/// Zapíše zprávy do souboru.
		/// </summary>
		/// <param name="message">Zpráva.</param>
		/// <param name="logLevel">Úroveň logování.</param>
		public override void Write(string message, LogLevel logLevel)
		{
			try
			{
				// Tabs separate the fields in GetLogLine and line breaks would split one record
				// into several lines, so all three become spaces.
				message = message.Replace('\t', ' ');
				message = message.Replace('\n', ' ');
				message = message.Replace('\r', ' ');

				if (!Directory.Exists(_logDirectory))
				{
					try
					{
						// A failure here is ignored; the FileStream below then fails as well and
						// that is swallowed, so nothing is logged.
						Directory.CreateDirectory(_logDirectory);
					}
					catch (IOException)
					{
						// Directory exists or IO error.
					}
					catch
					{
						// Pokud se nepodaří adresář vytvořit, aplikace běží a chyby nejsou logovány.
					}
				}

				string logFile = _fileNaming == FileNaming.ClassName
					? _logDirectory + Path.AltDirectorySeparatorChar + GetCallerClassName() + ".txt"
					: _logFile;
				// Append creates the file if it is missing; disposing the writer also closes this
				// stream.
				FileStream stream = new FileStream(logFile, FileMode.Append);
				using (StreamWriter sw = new StreamWriter(stream))
				{
					sw.WriteLine(GetLogLine(message, logLevel));
				}
			}
			catch (IOException)
			{
				// IO error.
			}
			catch
			{
				// Pokud se nepodaří soubor uložit, aplikace běží a chyby nejsou logovány.
			}
		}

		// první třída na zásobníku mimo logování
		private static string GetCallerClassName()
		{
			foreach (var frame in new System.Diagnostics.StackTrace().GetFrames())
			{
				var type = frame.GetMethod().DeclaringType;
				// Frames in Logger's namespace are skipped, so the name is that of the first class
				// outside the logging code; nested types whose name starts with '<' are replaced
				// by their enclosing type.
				if (type != null && type.Namespace != typeof(Logger).Namespace)
				{
					while (type.DeclaringType != null && type.Name.StartsWith("<"))
					{
						type = type.DeclaringType;
					}
					return type.Name;
				}
			}
			return typeof(Logger).Name;
		}

	    protected virtual string GetLogLine(string message, LogLevel logLevel)
	    {
	        // Separators are quoted so the timestamp does not follow the current culture; fields
	        // are timestamp with seven fractional second digits, level and message, separated by
	        // tabs.
	        return String.Format("{0:yyyy'-'MM'-'dd' 'HH':'mm':'ss'.'fffffff}\t{1}\t{2}", System.DateTime.Now, logLevel,
	                             message);
	    }
	}
}
