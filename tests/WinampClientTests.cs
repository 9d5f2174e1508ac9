/*
 * Tests for WinampClient. The constructor copies /bin/sleep into a unique temp directory under the
 * name "Winamp" and runs it for 60 seconds, so a process with that name exists during each test.
 * It also writes an M3U playlist there and points WINAMP_PLAYLIST at it. Dispose clears the
 * variable, kills the process and deletes the directory. Connect attaches PlayerEvents before
 * client.Connect, so events raised while connecting are recorded too.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MPlayer.Common;
using Xunit;

namespace FrontDisplay.Tests
{
    /// <summary>WinampClient against stubs/user32's Winamp window, with a process named Winamp running.</summary>
    public class WinampClientTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives a GUID without dashes, so every test instance gets its own
        /// directory.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "fdwinamp" + Guid.NewGuid().ToString("N"));
        private readonly Process _winamp;
        private PlayerEvents _events;

        public WinampClientTests()
        {
            Directory.CreateDirectory(_dir);
            File.Copy("/bin/sleep", Path.Combine(_dir, "Winamp"));
            _winamp = Process.Start(Path.Combine(_dir, "Winamp"), "60");
            var playlist = Path.Combine(_dir, "winamp.m3u");
            // The first two entries take their title from the text after the comma in #EXTINF,
            // with lengths of 200 and 300 seconds. The third has no #EXTINF line, so its title
            // must come from the file name, "Money".
            File.WriteAllText(playlist, "#EXTM3U\n#EXTINF:200,Pink Floyd - Time\n/music/time.mp3\n#EXTINF:300,Miles Davis - So What\n/music/so what.mp3\n/music/Money.mp3\n");
            Environment.SetEnvironmentVariable("WINAMP_PLAYLIST", playlist);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WINAMP_PLAYLIST", null);
            _winamp.Kill();
            // The process is waited on so that its executable is no longer in use when the
            // directory is deleted.
            _winamp.WaitForExit();
            Directory.Delete(_dir, true);
        }

        private WinampClient.WinampClient Connect()
        {
            var client = new WinampClient.WinampClient();
            _events = new PlayerEvents(client);
            client.Connect();
            return client;
        }

        [Fact]
        public void FollowsAndDrivesWinamp()
        {
            using (var client = Connect())
            {
                Assert.Equal(new[] { "Pink Floyd - Time", "Miles Davis - So What", "Money" }, client.Playlist.Select(song => song.Title));
                client.Play();
                _events.WaitFor("state Playing");
                client.Next();
                _events.WaitFor("song 1 Miles Davis - So What");
                Assert.Equal(300, client.CurrentSong.Time.TotalSeconds);
                client.Seek(120);
                _events.WaitFor("time 120");
                client.Pause();
                _events.WaitFor("state Paused");
                // Pause(true) on a player that is already paused must leave it paused, which is
                // checked after 600 ms.
                client.Pause(true);
                System.Threading.Thread.Sleep(600);
                Assert.Equal(PlayerState.Paused, client.State);
                client.Pause(false);
                _events.WaitFor("state Playing");
                client.Previous();
                _events.WaitFor("song 0 Pink Floyd - Time");
                // Seek(2, 30) moves to index 2 at 30 seconds, so both a song event and a time
                // event are expected.
                client.Seek(2, 30);
                _events.WaitFor("song 2 Money");
                _events.WaitFor("time 30");
                client.Volume = 60;
                _events.WaitFor("volume 60");
                client.Stop();
                _events.WaitFor("state Stopped");
                Assert.Equal(3, client.Playlist.Count);
            }
        }

        [Fact]
        public void WithoutAWinampWindowItIsUnknownAndRaisesNoError()
        {
            // The variable is cleared before Connect, so the client must stay Unknown, keep an
            // empty playlist and raise no events.
            Environment.SetEnvironmentVariable("WINAMP_PLAYLIST", null);
            using (var client = Connect())
            {
                System.Threading.Thread.Sleep(600);
                Assert.Equal(PlayerState.Unknown, client.State);
                Assert.Equal(0, client.Playlist.Count);
                Assert.Empty(_events.All);
            }
        }
    }
}
