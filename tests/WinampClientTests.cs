using System;
using System.Collections.Generic;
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
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "fdwinamp" + Guid.NewGuid().ToString("N"));
        private readonly Process _winamp;
        private readonly List<string> _events = new List<string>();

        public WinampClientTests()
        {
            Directory.CreateDirectory(_dir);
            File.Copy("/bin/sleep", Path.Combine(_dir, "Winamp"));
            _winamp = Process.Start(Path.Combine(_dir, "Winamp"), "60");
            var playlist = Path.Combine(_dir, "winamp.m3u");
            File.WriteAllText(playlist, "#EXTM3U\n#EXTINF:200,Pink Floyd - Time\n/music/time.mp3\n#EXTINF:300,Miles Davis - So What\n/music/so what.mp3\n/music/Money.mp3\n");
            Environment.SetEnvironmentVariable("WINAMP_PLAYLIST", playlist);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WINAMP_PLAYLIST", null);
            _winamp.Kill();
            _winamp.WaitForExit();
            Directory.Delete(_dir, true);
        }

        private WinampClient.WinampClient Connect()
        {
            var client = new WinampClient.WinampClient();
            client.StateChanged += (s, e) => Record("state " + e.State);
            client.SongChanged += (s, e) => Record("song " + e.Position + " " + e.Song.Title);
            client.TimeChanged += (s, e) => Record("time " + (int)e.Time.TotalSeconds);
            client.VolumeChanged += (s, e) => Record("volume " + e.Value);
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
        public void FollowsAndDrivesWinamp()
        {
            using (var client = Connect())
            {
                Assert.Equal(new[] { "Pink Floyd - Time", "Miles Davis - So What", "Money" }, client.Playlist.Select(song => song.Title));
                client.Play();
                WaitForEvent("state Playing");
                client.Next();
                WaitForEvent("song 1 Miles Davis - So What");
                Assert.Equal(300, client.CurrentSong.Time.TotalSeconds);
                client.Seek(120);
                WaitForEvent("time 120");
                client.Pause();
                WaitForEvent("state Paused");
                client.Pause(true);
                WaitForEvent("state Playing");
                client.Previous();
                WaitForEvent("song 0 Pink Floyd - Time");
                client.Seek(2, 30);
                WaitForEvent("song 2 Money");
                WaitForEvent("time 30");
                client.Volume = 60;
                WaitForEvent("volume 60");
                client.Stop();
                WaitForEvent("state Stopped");
                Assert.Equal(3, client.Playlist.Count);
            }
        }

        [Fact]
        public void WithoutAWinampWindowItIsUnknownAndRaisesNoError()
        {
            Environment.SetEnvironmentVariable("WINAMP_PLAYLIST", null);
            using (var client = Connect())
            {
                System.Threading.Thread.Sleep(600);
                Assert.Equal(PlayerState.Unknown, client.State);
                Assert.Equal(0, client.Playlist.Count);
                lock (_events) Assert.Empty(_events);
            }
        }
    }
}
