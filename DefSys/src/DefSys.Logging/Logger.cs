/*
 * Routes log messages to a shared set of listeners. The static constructor builds the listener
 * collection. It then reads the "Def/Log" configuration section to set the global level and
 * directory, and adds one file listener per File element and one email listener per Email element.
 * If the section is absent, it falls back to Error and "Logs". Each public method tags its text
 * with a level and hands it to AddRecord, which forwards it to each listener whose own level and
 * the global level both admit it.
 */
using System;
using System.Configuration;

namespace Def.Log
{
    /// <summary>
    /// Representuje třídu pro zapisování logů.
    /// </summary>
    public static class Logger
    {
        private static readonly LogListenerCollection _listeners;

        /// <summary>
        /// Kolekce poslouchačů zpráv.
        /// </summary>
        public static LogListenerCollection Listeners
        {
            get
            {
                return _listeners;
            }
        }

        /// <summary>
        /// Nastavuje data konfigurační sekce.
        /// </summary>
        static Logger()
        {
            // Created before the section is read, because the loops below add into it through
            // Listeners.
            _listeners = new LogListenerCollection();

            var configuration = (Configuration)ConfigurationManager.GetSection("Def/Log");

            if (configuration != null)
            {
                // Level is assigned before any listener is added, because
                // LogListenerCollection.Add copies Logger.Level into a listener whose own level is
                // null.
                Level = configuration.Level;
                Directory = configuration.Directory;

                foreach (var file in configuration.File)
                {
                    // The configuration collection enumerates as plain objects, hence the as-cast
                    // and null check.
                    var fileListener = file as FileListenerConfigurationElement;

                    if (fileListener != null)
                    {
                        Listeners.Add(new FileLogListener(fileListener.Level, fileListener.Directory,
                                                          fileListener.FileNaming));
                    }
                }

                foreach (var email in configuration.Email)
                {
                    var emailListener = email as EmailListenerConfigurationElement;

                    if (emailListener != null)
                    {
                        // The initializer runs after the constructor, so the configured Level
                        // replaces the Error level the constructor sets. The constructor throws
                        // ArgumentException for a From or To that fails IsValidEmailAddress.
                        Listeners.Add(new EmailLogListener(emailListener.From, emailListener.To, emailListener.Subject)
                                          {
                                              SmtpServer = emailListener.SmtpServer,
                                              LogLevel = emailListener.Level
                                          });
                    }
                }
            }
            else
            {
                Level = LogLevel.Error;
                Directory = "Logs";
            }
        }

        /// <summary>
        /// Úroveň logování.
        /// </summary>
        public static LogLevel Level { get; set; }

        /// <summary>
        /// Adresář pro ukládání logů.
        /// </summary>
        public static string Directory { get; private set; }

        private static void AddRecord(string text, LogLevel logLevel)
        {
            foreach (var logListener in Listeners)
            {
                // Lower enum values are more severe, so a message passes when its level is at or
                // below both limits. For example, with Level = Warning and a listener at Error, a
                // Warning (1) passes the global check but fails 1 <= 0, while an Error (0) is
                // written.
                if (logLevel <= Level && (logListener.LogLevel == null || logLevel <= logListener.LogLevel))
                {
                    logListener.Write(text, logLevel);
                }
            }
        }

        /// <summary>
        /// Chybová hláška.
        /// </summary>
        /// <param name="exception">Výjimka.</param>
        public static void Error(Exception exception)
        {
            string message = String.Empty;
            string stackTrace = String.Empty;

            // Walks the InnerException chain outermost first. An outer exception "A" wrapping "B"
            // gives "A", newline, "B", newline, followed by both stack traces in the same order
            // inside parentheses.
            for (; exception != null; exception = exception.InnerException)
            {
                message += exception.Message + Environment.NewLine;
                stackTrace += exception.StackTrace + Environment.NewLine;
            }
            AddRecord(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ({1})", message, stackTrace),
                      LogLevel.Error);
        }

        /// <summary>
        /// Chybová hláška.
        /// </summary>
        /// <param name="text">Textový řetězec.</param>
        public static void Error(string text)
        {
            AddRecord(text, LogLevel.Error);
        }

        /// <summary>
        /// Varovná hláška.
        /// </summary>
        /// <param name="text">Textový řetězec.</param>
        public static void Warning(string text)
        {
            AddRecord(text, LogLevel.Warning);
        }

        /// <summary>
        /// Informativní hláška.
        /// </summary>
        /// <param name="text">Textový řetězec.</param>
        public static void Info(string text)
        {
            AddRecord(text, LogLevel.Info);
        }

        /// <summary>
        /// Debugovací hláška.
        /// </summary>
        /// <param name="text">Textový řetězec.</param>
        public static void Debug(string text)
        {
            AddRecord(text, LogLevel.Debug);
        }
    }
}
