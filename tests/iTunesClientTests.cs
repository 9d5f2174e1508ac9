using System;
using System.Collections.Generic;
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
        private readonly List<string> _events = new List<string>();

        public iTunesClientTests()
        {
            var playlist = Path.Combine(_folder.Path, "itunes.txt");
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
            client.StateChanged += (s, e) => Record("state " + e.State);
            client.SongChanged += (s, e) => Record("song " + e.Position + " " + e.Song.Title);
            client.TimeChanged += (s, e) => Record("time " + (int)e.Time.TotalSeconds);
            client.VolumeChanged += (s, e) => Record("volume " + e.Value);
            client.PlaylistChanged += (s, e) => Record("playlist");
            client.ErrorRaised += (s, e) => Record("error " + e.Error.Message);
            client.Connect();
            return client;
        }

        private void Record(string text)
        {
            lock (_events) _events.Add(text);
        }

        private void WaitForEvent(string text)
        {
            MusicFolder.WaitFor(() => { lock (_events) return _events.Contains(text); });
            lock (_events) _events.Clear();
        }

        [Fact]
        public void FindsITunesAndFollowsAndDrivesIt()
        {
            var client = Connect();
            try
            {
                WaitForEvent("playlist");
                Assert.Equal(new[] { "Time", "So What", "Money" }, client.Playlist.Select(song => song.Title));
                Assert.Equal("Pink Floyd", client.Playlist[0].Artist);
                Assert.Equal(59, client.Playlist[0].Time.TotalSeconds);
                client.Play();
                WaitForEvent("state Playing");
                client.Next();
                WaitForEvent("song 1 So What");
                client.Seek(20);
                WaitForEvent("time 20");
                client.Pause();
                WaitForEvent("state Paused");
                client.Pause(true);
                WaitForEvent("state Playing");
                client.Previous();
                WaitForEvent("song 0 Time");
                client.Seek(2, 1);
                WaitForEvent("song 2 Money");
                client.Volume = 30;
                WaitForEvent("volume 30");
                client.Stop();
                WaitForEvent("state Stopped");
            }
            finally
            {
                client.Dispose();
            }
        }

        [Fact]
        public void WithoutITunesItStaysIdleWithoutErrors()
        {
            Environment.SetEnvironmentVariable("ITUNES_PLAYLIST", null);
            var client = Connect();
            System.Threading.Thread.Sleep(600);
            client.Play();
            client.Seek(1, 10);
            Assert.Equal(PlayerState.Unknown, client.State);
            Assert.Null(client.Playlist);
            lock (_events) Assert.Empty(_events);
            client.Dispose();
        }
    }
}
