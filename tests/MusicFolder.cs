/*
 * Builds the per-test world: a fresh temp folder made the process's working directory, holding
 * tagged test songs whose relative paths match the constants. Helpers start a MusicPlayer only
 * after a log line shows its library scan finished, and poll conditions with a timeout.
 * MpdConnection sends raw protocol lines and counts how many answers to read back, and
 * PlayerEvents records a player's events as text for tests to wait on. Because the working
 * directory is process-wide, every relative path used in a test resolves inside the current folder
 * until Dispose restores the old one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MPlayer.Common;
using MPlayer.Core;
using Xunit;

namespace FrontDisplay.Tests
{
    /// <summary>
    /// A temp folder made the working directory, holding the music folder that App.config names
    /// (TestMusic): two MP3s and a FLAC with tags, and a file no player can open.
    /// </summary>
    public class MusicFolder : IDisposable
    {
        public const int MpdPort = 16600;
        public const string Money = "TestMusic/Rock/Money.mp3";
        public const string Time = "TestMusic/Rock/Time.mp3";
        public const string SoWhat = "TestMusic/Jazz/Só Whát.flac";
        private readonly string _oldDirectory = Environment.CurrentDirectory;

        public string Path { get; private set; }

        public MusicFolder()
        {
            // A new GUID in the name gives each instance its own folder.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fdmusic" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            // Changing the working directory comes first, so the relative paths written below land
            // in this folder.
            Environment.CurrentDirectory = Path;
            WriteMp3(Money, 2, "Pink Floyd", "Money", "The Dark Side of the Moon", 6, "Rock");
            WriteMp3(Time, 60, "Pink Floyd", "Time", "The Dark Side of the Moon", 4, "Rock");
            WriteFlac(SoWhat, 40, "Miles Davis", "So What", "Kind of Blue", "Jazz");
            // The unreadable file is what the library counts and listings are expected to leave
            // out.
            File.WriteAllText("TestMusic/Jazz/broken.mp3", "this is not music");
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _oldDirectory;
            Directory.Delete(Path, true);
        }

        // MPEG-1 layer III frames of 32 kbit/s at 32 kHz (144 bytes, 36 ms each) with an ID3v2.3 tag.
        public static void WriteMp3(string file, int seconds, string artist, string title, string album, uint track, string genre)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            // The frame count is truncated: 2 s gives 2000 / 36 = 55 frames (7920 bytes) and 60 s
            // gives 1666 frames, just under 60 s of audio.
            int frames = seconds * 1000 / 36;
            var data = new byte[144 * frames];
            for (int i = 0; i < frames; i++)
            {
                // Only the first four bytes of each frame are set; the rest of the frame stays
                // zero.
                data[i * 144] = 0xFF;
                data[i * 144 + 1] = 0xFB;
                data[i * 144 + 2] = 0x18;
                data[i * 144 + 3] = 0xC0;
            }
            File.WriteAllBytes(file, data);
            // These TagLib settings are static, so they hold for every tag written afterwards in
            // the process.
            TagLib.Id3v2.Tag.DefaultVersion = 3;
            TagLib.Id3v2.Tag.ForceDefaultVersion = true;
            TagLib.Id3v2.Tag.UseNumericGenres = false;
            Tag(file, artist, title, album, track, genre);
        }

        // A FLAC stream header (STREAMINFO of 44.1 kHz stereo) with Vorbis comments.
        public static void WriteFlac(string file, int seconds, string artist, string title, string album, string genre)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            // The buffer holds the marker, a 4-byte block header, a 34-byte STREAMINFO block and
            // 1024 further zero bytes.
            var data = new byte[4 + 4 + 34 + 1024];
            Encoding.ASCII.GetBytes("fLaC").CopyTo(data, 0);
            data[4] = 0x80;
            data[7] = 34;
            data[8] = data[10] = 0x10;
            // The lowest bits carry 44100 × seconds; for 40 s that is 1,764,000.
            ulong info = (44100UL << 44) | (1UL << 41) | (15UL << 36) | (ulong)(44100 * seconds);
            for (int i = 0; i < 8; i++)
            {
                // The eight bytes are written most significant first, starting at byte 18.
                data[18 + i] = (byte)(info >> (56 - 8 * i));
            }
            File.WriteAllBytes(file, data);
            Tag(file, artist, title, album, 1, genre);
        }

        private static void Tag(string file, string artist, string title, string album, uint track, string genre)
        {
            using (var tagged = TagLib.File.Create(file))
            {
                tagged.Tag.Performers = new[] { artist };
                tagged.Tag.Title = title;
                tagged.Tag.Album = album;
                tagged.Tag.Track = track;
                // Every song gets the same year, and WriteFlac always passes track 1.
                tagged.Tag.Year = 1973;
                tagged.Tag.Genres = new[] { genre };
                tagged.Save();
            }
        }

        /// <summary>
        /// The listener is created and added to the logger once, when the class is first used, and
        /// keeps every log line for ScansCompleted.
        /// </summary>
        private static readonly MemoryLogListener Log = AddLog();

        private static MemoryLogListener AddLog()
        {
            var log = new MemoryLogListener();
            Def.Log.Logger.Listeners.Add(log);
            return log;
        }

        private static int ScansCompleted
        {
            // The log list is locked because the logger can add lines while this count runs.
            get { lock (Log.Lines) return Log.Lines.Count(line => line.EndsWith("Reading of song info completed")); }
        }

        /// <summary>Starts MPlayer.Core's player as its Program does, once its scan of the music folder is over.</summary>
        public static MusicPlayer StartPlayer(bool connect = true)
        {
            // The count taken before the player exists makes the wait below end only on a scan
            // finished after this call, not an earlier player's.
            var scans = ScansCompleted;
            var player = new MusicPlayer();
            WaitFor(() => ScansCompleted > scans);
            if (connect)
            {
                player.Connect();
            }
            return player;
        }

        public static void WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var until = DateTime.Now.AddMilliseconds(milliseconds);
            // The condition is tried before the deadline, so one that already holds returns at
            // once; otherwise it is rechecked every 20 ms until the assert fails after the
            // timeout.
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out waiting");
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>A plain MPD protocol connection: a command in, its whole answer out.</summary>
    public class MpdConnection : IDisposable
    {
        private readonly TcpClient _client;
        private readonly StreamReader _reader;
        private readonly StreamWriter _writer;

        public string Greeting { get; private set; }

        public MpdConnection(int port)
        {
            _client = new TcpClient("127.0.0.1", port);
            var stream = _client.GetStream();
            // With a read timeout, a missing answer raises an error instead of blocking the test
            // forever.
            stream.ReadTimeout = 10000;
            // UTF-8 without a byte-order mark keeps names such as Só Whát intact and adds no
            // prefix bytes to the first command.
            _reader = new StreamReader(stream, new UTF8Encoding(false));
            _writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
            // The greeting is read here so that Send only ever reads answers.
            Greeting = _reader.ReadLine();
        }

        /// <summary>Sends the lines and reads an answer for each command (one for a command list).</summary>
        public string Send(params string[] lines)
        {
            var answers = 0;
            var inList = false;
            foreach (var line in lines)
            {
                _writer.WriteLine(line);
                // Lines inside a command list add no answer and command_list_end closes the list
                // and adds one; begin, add, setvol, end therefore expect exactly one answer.
                inList = line == "command_list_begin" || (inList && line != "command_list_end");
                answers += inList ? 0 : 1;
            }
            var answer = new StringBuilder();
            while (answers-- > 0)
            {
                string read;
                do
                {
                    read = _reader.ReadLine();
                    answer.Append(read).Append('\n');
                }
                while (read != "OK" && !read.StartsWith("ACK"));
            }
            return answer.ToString();
        }

        public void Dispose()
        {
            _client.Close();
        }
    }

    /// <summary>The events a player raises, as text, for a test to wait on.</summary>
    public class PlayerEvents
    {
        private readonly List<string> _events = new List<string>();

        public PlayerEvents(IMusicPlayer player)
        {
            // Each handler turns its event into a short text such as "state Playing" or "time 30".
            player.StateChanged += (s, e) => Add("state " + e.State);
            player.SongChanged += (s, e) => Add("song " + e.Position + " " + e.Song.Title);
            player.TimeChanged += (s, e) => Add("time " + (int)e.Time.TotalSeconds);
            player.VolumeChanged += (s, e) => Add("volume " + e.Value);
            player.RandomChanged += (s, e) => Add("random " + e.Value);
            player.RepeatChanged += (s, e) => Add("repeat " + e.Value);
            player.PlaylistChanged += (s, e) => Add("playlist");
            player.ErrorRaised += (s, e) => Add("error " + e.Error.Message);
        }

        private void Add(string text)
        {
            // Every access to the list locks it, so handlers and the test thread can use it at the
            // same time.
            lock (_events) _events.Add(text);
        }

        public string[] All
        {
            get { lock (_events) return _events.ToArray(); }
        }

        /// <summary>Waits for the event, then forgets those seen so far.</summary>
        public void WaitFor(string text)
        {
            MusicFolder.WaitFor(() => { lock (_events) return _events.Contains(text); });
            // Clearing drops every recorded event, including any raised after the awaited one, so
            // a later wait must see a fresh event.
            lock (_events) _events.Clear();
        }
    }
}
