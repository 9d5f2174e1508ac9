/*
 * Tests for iTunesClient with a playlist file built from the MusicFolder songs and found through
 * ITUNES_PLAYLIST. The constructor writes the file and sets the variable; Dispose clears the
 * variable and disposes the folder. PlayerEvents is attached before Connect, and each control call
 * is followed by a wait for its matching event. The client is disposed explicitly, in a finally
 * block or at the end of the test.
 */
using System;
using System.IO;
using System.Linq;
using MPlayer.Common;
using Xunit;

namespace FrontDisplay.Tests
{
    /// <summary>iTunesClient against the iTunes stand-in, its playlist the music folder's songs.</summary>
    public class iTunesClientTests : IDisposable
    {
        private readonly MusicFolder _folder = new MusicFolder();
        private PlayerEvents _events;

        public iTunesClientTests()
        {
            var playlist = Path.Combine(_folder.Path, "itunes.txt");
            // The "#" line is written as is, and every other entry becomes an absolute path from
            // the working directory. The order Time, So What, Money sets playlist positions 0 to
            // 2.
            File.WriteAllLines(playlist, new[] { "# my iTunes", MusicFolder.Time, MusicFolder.SoWhat, MusicFolder.Money }.Select(file => file.StartsWith("#") ? file : Path.GetFullPath(file)));
            Environment.SetEnvironmentVariable("ITUNES_PLAYLIST", playlist);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ITUNES_PLAYLIST", null);
            _folder.Dispose();
        }

        private iTunesClient.iTunesClient Connect()
        {
            var client = new iTunesClient.iTunesClient();
            _events = new PlayerEvents(client);
            client.Connect();
            return client;
        }

        [Fact]
        public void FindsITunesAndFollowsAndDrivesIt()
        {
            var client = Connect();
            try
            {
                // The playlist arrives only after Connect, so the test waits for its event before
                // reading it.
                _events.WaitFor("playlist");
                Assert.Equal(new[] { "Time", "So What", "Money" }, client.Playlist.Select(song => song.Title));
                Assert.Equal("Pink Floyd", client.Playlist[0].Artist);
                Assert.Equal(59, client.Playlist[0].Time.TotalSeconds);
                client.Play();
                _events.WaitFor("state Playing");
                client.Next();
                _events.WaitFor("song 1 So What");
                client.Seek(20);
                _events.WaitFor("time 20");
                client.Pause();
                _events.WaitFor("state Paused");
                client.Pause(true);
                System.Threading.Thread.Sleep(600);
                Assert.Equal(PlayerState.Paused, client.State);
                client.Pause(false);
                _events.WaitFor("state Playing");
                client.Previous();
                _events.WaitFor("song 0 Time");
                // Seek(2, 1) selects Money at one second, and only its song event is awaited.
                client.Seek(2, 1);
                _events.WaitFor("song 2 Money");
                client.Volume = 30;
                _events.WaitFor("volume 30");
                client.Stop();
                _events.WaitFor("state Stopped");
            }
            finally
            {
                client.Dispose();
            }
        }

        [Fact]
        public void WithoutITunesItStaysIdleWithoutErrors()
        {
            // Without the variable the client must never find the player. Play and Seek must throw
            // nothing, and Playlist stays null, unlike WinampClient, which reports an empty
            // playlist.
            Environment.SetEnvironmentVariable("ITUNES_PLAYLIST", null);
            var client = Connect();
            System.Threading.Thread.Sleep(600);
            client.Play();
            client.Seek(1, 10);
            Assert.Equal(PlayerState.Unknown, client.State);
            Assert.Null(client.Playlist);
            Assert.Empty(_events.All);
            client.Dispose();
        }
    }
}
