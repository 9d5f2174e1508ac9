/*
 * Tests the logging, localization, string, path, e-mail and XML helpers of the shared library.
 * Parallel test runs are turned off because these tests change process-wide state: Logger's static
 * listeners and level, the current directory and a fixed local port. MemoryLogListener collects
 * each line Logger writes to it, and tests that add or swap listeners or change the level put them
 * back in finally blocks, since the configuration test expects the original set. The e-mail test
 * runs ServeOneMail on a second thread as a minimal SMTP server and checks the recorded
 * conversation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Def;
using Def.Log;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FrontDisplay.Tests
{
    public class MemoryLogListener : LogListener
    {
        public readonly List<string> Lines = new List<string>();

        public override void Write(string message, LogLevel logLevel)
        {
            // Each line is the level name, a space and the message, for example "Error e"; the
            // lock serialises concurrent writes into the list.
            lock (Lines) Lines.Add(logLevel + " " + message);
        }
    }

    public class LoggerTests
    {
        [Fact]
        public void LogsOnlyUpToTheLevel()
        {
            var listener = new MemoryLogListener();
            var errorsOnly = new MemoryLogListener { LogLevel = LogLevel.Error };
            Logger.Listeners.Add(listener);
            Logger.Listeners.Add(errorsOnly);
            // Saved so the finally block can restore the level that was in force before the test.
            var level = Logger.Level;
            try
            {
                // With the level at Warning, Error and Warning pass, and Info and Debug are
                // dropped before reaching any listener.
                Logger.Level = LogLevel.Warning;
                Logger.Error("e");
                Logger.Warning("w");
                Logger.Info("i");
                Logger.Debug("d");
                // An exception becomes a single line holding the messages of both it and its inner
                // exception. It is logged at Error level, since the errors-only listener receives
                // it too.
                Logger.Error(new Exception("outer", new Exception("inner")));
            }
            finally
            {
                Logger.Level = level;
                Logger.Listeners.Remove(listener);
                Logger.Listeners.Remove(errorsOnly);
            }
            Assert.Equal(new[] { "Error e", "Warning w" }, listener.Lines.Take(2));
            Assert.Equal(3, listener.Lines.Count);
            Assert.Contains("outer", listener.Lines[2]);
            Assert.Contains("inner", listener.Lines[2]);
            // Each listener applies its own LogLevel on top of Logger's, so the one set to Error
            // gets only the two error lines.
            Assert.Equal(new[] { "Error e", listener.Lines[2] }, errorsOnly.Lines);
        }

        [Fact]
        public void ConfigSectionBuildsFileAndEmailListeners()
        {
            // Single fails unless exactly one listener of each type is present, so any test that
            // removes one must put it back.
            var file = Logger.Listeners.OfType<FileLogListener>().Single();
            var email = Logger.Listeners.OfType<EmailLogListener>().Single();
            // The e-mail test below depends on these values: a loopback SMTP server and a Warning
            // threshold, so an Info message is not mailed.
            Assert.Equal(LogLevel.Debug, Logger.Level);
            Assert.Equal("Logs", Logger.Directory);
            Assert.Equal(LogLevel.Info, file.LogLevel);
            Assert.Equal("127.0.0.1", email.SmtpServer);
            Assert.Equal(LogLevel.Warning, email.LogLevel);
            Assert.Equal("Front Display", email.Subject);
        }

        [Fact]
        public void FileListenerAppendsLinesToTheFileOfItsNaming()
        {
            var dir = Path.Combine(Path.GetTempPath(), "fdlog" + Guid.NewGuid().ToString("N"));
            // The directory does not exist yet and ends with a slash. The listener must create it,
            // because the file is read from it afterwards.
            var listener = new FileLogListener(LogLevel.Debug, dir + "/", FileLogListener.FileNaming.DateOnly);
            listener.Write("first\tline", LogLevel.Info);
            // Tabs and line breaks inside a message become spaces, keeping one entry per line:
            // "second\nline" is stored as "second line". Fields are tab-separated and end with the
            // level and the message.
            listener.Write("second\nline", LogLevel.Error);
            // Date-only naming gives a file named year.month.day with a .txt extension, formatted
            // with the invariant culture.
            var file = Path.Combine(dir, DateTime.Now.ToString("yyyy.MM.dd", CultureInfo.InvariantCulture) + ".txt");
            var lines = File.ReadAllLines(file);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("\tInfo\tfirst line", lines[0]);
            Assert.EndsWith("\tError\tsecond line", lines[1]);

            // Class-name naming names the file after the writing class, here LoggerTests.txt, and
            // the directory also works without a trailing slash.
            new FileLogListener(LogLevel.Debug, dir, FileLogListener.FileNaming.ClassName).Write("by class", LogLevel.Debug);
            Assert.EndsWith("\tDebug\tby class", File.ReadAllText(Path.Combine(dir, "LoggerTests.txt")).Trim());
            // Recursive delete removes both log files along with the folder.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void EmailListenerSendsToTheConfiguredServer()
        {
            // a listener as configured, without the pause that a failed mail of an earlier test leaves
            var configured = Logger.Listeners.OfType<EmailLogListener>().Single();
            // The copy takes the configured sender, recipient, subject, server and level, so the
            // assertions below still test the configured values.
            var email = new EmailLogListener(configured.FromEmail, configured.ToEmail, configured.Subject) { SmtpServer = configured.SmtpServer, LogLevel = configured.LogLevel };
            Logger.Listeners.Remove(configured);
            Logger.Listeners.Add(email);
            var server = new TcpListener(IPAddress.Loopback, 25);
            server.Start();
            string mail = null;
            // The conversation runs on its own thread while this thread logs; mail is read only
            // after Join has succeeded.
            var thread = new Thread(() => mail = ServeOneMail(server));
            thread.Start();
            try
            {
                Logger.Info("not mailed");
                Logger.Warning("disk almost full");
                // Join waits up to 10 seconds for ServeOneMail to return, after QUIT or a closed
                // connection; a false result fails the test.
                Assert.True(thread.Join(10000));
            }
            finally
            {
                // Stopping the listener closes its socket even if no client ever connected.
                server.Stop();
                Logger.Listeners.Remove(email);
                Logger.Listeners.Add(configured);
            }
            Assert.Contains("disk almost full", mail);
            // Info is below the listener's Warning threshold, so only the warning is mailed. The
            // recipient appears in RCPT TO and the configured subject in the headers.
            Assert.DoesNotContain("not mailed", mail);
            Assert.Contains("RCPT TO:<admin@example.com>", mail);
            Assert.Contains("Subject: Front Display", mail);
        }

        // Minimal SMTP conversation: answers every command and returns what the client sent.
        private static string ServeOneMail(TcpListener server)
        {
            using (var client = server.AcceptTcpClient())
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream);
                // Replies end in CRLF as SMTP requires, and AutoFlush sends each reply at once,
                // because the client waits for a reply before its next command.
                var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
                var all = new System.Text.StringBuilder();
                // The 220 greeting comes first, since an SMTP client sends nothing until it is
                // received.
                writer.WriteLine("220 localhost");
                string line;
                bool data = false;
                while ((line = reader.ReadLine()) != null)
                {
                    all.AppendLine(line);
                    // Inside the message body, lines are only recorded. A line holding just a dot
                    // ends the body and is answered with 250.
                    if (data)
                    {
                        if (line == ".") { data = false; writer.WriteLine("250 queued"); }
                        continue;
                    }
                    // Commands are compared in upper case, so DATA and QUIT are recognised in any
                    // case. Every other command simply gets 250 OK.
                    var command = line.ToUpperInvariant();
                    if (command.StartsWith("DATA")) { data = true; writer.WriteLine("354 go on"); }
                    else if (command.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
                    else writer.WriteLine("250 OK");
                }
                // The transcript holds commands, headers and body in the order received, ending at
                // QUIT or where the client closed the connection.
                return all.ToString();
            }
        }
    }

    public class LocalizationTests
    {
        [Fact]
        public void ReadsXmlAndTextFilesOfTheLanguageAndFallsBackOnTheKeyName()
        {
            // The Lang folder is created under a temporary directory, which becomes the current
            // directory while strings are read; the finally block restores the old directory
            // before deleting the temporary one.
            var old = Environment.CurrentDirectory;
            var dir = Path.Combine(Path.GetTempPath(), "fdlang" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Lang", "en"));
            File.WriteAllText(Path.Combine(dir, "Lang", "en", "Strings.xml"),
                "<Strings><Global><Info>Information</Info></Global><Music><Music>Music</Music></Music></Strings>");
            // Text files hold key: value lines. The space after the colon is trimmed, a missing
            // space is accepted, and a line without a colon must not break loading.
            File.WriteAllText(Path.Combine(dir, "Lang", "en", "Power.txt"), "Power: Power off\nShutdown:Turn off\nbroken line\n");
            try
            {
                Environment.CurrentDirectory = dir;
                // The en-US culture reads its files from the en folder.
                Localization.CurrentCulture = new CultureInfo("en-US");
                // XML keys are the element path below the root, so Global/Info becomes
                // "Global.Info". Text-file keys are the file name plus the line key, such as
                // "Power.Shutdown".
                Assert.Equal("Information", Localization.GetString("Global.Info"));
                Assert.Equal("Music", Localization.GetString("Music.Music"));
                Assert.Equal("Power off", Localization.GetString("Power.Power"));
                Assert.Equal("Turn off", Localization.GetString("Power.Shutdown"));
                // With an explicit default, a missing key returns that default, here null.
                Assert.Null(Localization.GetString("Weather.None", null));
                // Without a default or an entry, the text is made from the key's last part:
                // "NextSong" is split at its capital letter and gives "Next song".
                Assert.Equal("Next song", Localization.GetString("Music.NextSong"));
            }
            finally
            {
                Environment.CurrentDirectory = old;
                Directory.Delete(dir, true);
            }
        }
    }

    /// <summary>
    /// Public read-write properties and a parameterless constructor let both serializers below
    /// rebuild it.
    /// </summary>
    [Serializable]
    public class Sample
    {
        public string Name { get; set; }
        public int Count { get; set; }
    }

    public class ExtensionTests
    {
        [Fact]
        public void SplitQuotedKeepsQuotedTextTogether()
        {
            // Spaces separate items by default, and a quoted part stays one item with its quotes
            // removed. A given separator replaces the space, and an empty string gives no items.
            Assert.Equal(new[] { "find", "artist", "Pink Floyd" }, "find artist \"Pink Floyd\"".SplitQuoted());
            Assert.Equal(new[] { "a", "b c" }, "a;\"b c\"".SplitQuoted(";"));
            Assert.Empty("".SplitQuoted());
        }

        [Fact]
        public void NormalizePathUsesForwardSlashesWithoutTrailingOnes()
        {
            // Trailing slashes are removed and the platform's separator becomes a forward slash,
            // so on Windows a backslash path comes back with /.
            Assert.Equal("/music/rock", "/music/rock//".NormalizePath());
            Assert.Equal("C:/Music", (@"C:" + Path.DirectorySeparatorChar + "Music").NormalizePath());
        }

        [Fact]
        public void ValidatesEmailAddresses()
        {
            // Accepted addresses include dots, an underscore and a plus in the local part and a
            // long top-level domain. A doubled @, a domain without a dot and null are rejected.
            Assert.True("user.name@mail.example.org".IsValidEmailAddress());
            Assert.True("a@b.cz".IsValidEmailAddress());
            Assert.True("first_name+logs@example.photography".IsValidEmailAddress());
            Assert.False("user@@example.com".IsValidEmailAddress());
            Assert.False("user@example".IsValidEmailAddress());
            Assert.False(((string)null).IsValidEmailAddress());
            // The listener checks its recipient on construction, and a value that is not an
            // address throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new EmailLogListener("display@example.com", "nobody"));
        }

        [Fact]
        public void IOFileAndIOStringRoundTrip()
        {
            var file = Path.GetTempFileName();
            // Each pair writes an object and reads a new one back, first through a temporary file
            // and then through a string.
            IOFile.Serialize(new Sample { Name = "x", Count = 3 }, file);
            var back = IOFile.Deserialize<Sample>(file);
            File.Delete(file);
            Assert.Equal("x", back.Name);
            Assert.Equal(3, back.Count);

            var xml = IOString.Serialize(new Sample { Name = "y", Count = 4 });
            var fromXml = IOString.Deserialize<Sample>(xml);
            Assert.Equal("y", fromXml.Name);
            Assert.Equal(4, fromXml.Count);
        }

        [Fact]
        public void XmlExtensionReadsTypedValuesWithDefaults()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<w temp=\"21\" on=\"1\" kind=\"Paused\" name=\"Prague\"><city>Brno</city><n>x</n><b>true</b></w>");
            XmlNode node = doc.DocumentElement;
            // Typed reads fall back to the default when a value does not parse: "Prague" is not a
            // number, so 0. "1" reads as true, and an enum is parsed from its member name.
            Assert.Equal(21, node.GetAttribute("temp", 0));
            Assert.Equal(0, node.GetAttribute("name", 0));
            Assert.True(node.GetAttribute("on", false));
            Assert.Equal(MPlayer.Common.PlayerState.Paused, node.GetAttribute<MPlayer.Common.PlayerState>("kind"));
            Assert.Equal(5, node.GetAttribute<int>("missing", 5));
            // Forms without a default return the raw text and throw for a missing attribute or
            // element; Assert.Throws requires exactly System.Exception, not a derived type.
            Assert.Equal("Prague", node.GetAttribute("name"));
            Assert.Throws<Exception>(() => node.GetAttribute("missing"));
            Assert.Equal("Brno", node.GetElement("city"));
            Assert.Equal("none", node.GetElement("town", "none"));
            // Elements follow the same rules using their text: "x" is not a number, so the default
            // 7 is returned.
            Assert.Equal(7, node.GetElement("n", 7));
            Assert.True(node.GetElement("b", false));
            Assert.Throws<Exception>(() => node.GetElement("town"));
        }
    }
}
