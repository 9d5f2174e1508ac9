/*
 * Integration tests that start a music player over the test music folder with
 * MusicFolder.StartPlayer, change its playlist, library or controls, and then check tags, saved
 * state, raised events and how it moves from song to song. xUnit builds a new class instance for
 * each test, so every test gets its own MusicFolder, and Dispose releases it afterwards. The
 * player reports state changes asynchronously, so tests wait on a condition with
 * MusicFolder.WaitFor before they assert. One test drives FmodPlayer directly, and another sends
 * commands over an MpdConnection on MusicFolder.MpdPort.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MPlayer.Common;
using MPlayer.Core;
using Xunit;

namespace FrontDisplay.Tests
{
    public class MusicPlayerTests : IDisposable
    {
        private readonly MusicFolder _folder = new MusicFolder();

        public void Dispose()
        {
            _folder.Dispose();
        }

        [Fact]
        public void ScanReadsTagsAndLengthsAndDropsFilesItCannotOpen()
        {
            using (var player = MusicFolder.StartPlayer())
            {
                // ToDictionary throws on a repeated file name, so the scan must list each file
                // once. The key check then allows exactly these three files, so anything else in
                // the folder must not show up in the library.
                var songs = player.Library.Songs.ToDictionary(song => song.FileName);
                // Keys are sorted ordinally, so the expected array has to be written in that same
                // ordinal order.
                Assert.Equal(new[] { MusicFolder.SoWhat, MusicFolder.Money, MusicFolder.Time }, songs.Keys.OrderBy(k => k, StringComparer.Ordinal));
                var money = songs[MusicFolder.Money];
                Assert.Equal("Pink Floyd", money.Artist);
                Assert.Equal("Money", money.Title);
                Assert.Equal("The Dark Side of the Moon", money.Album);
                // Track is a string, and parsing it compares the number, so a padded value such as
                // "06" passes as well.
                Assert.Equal(6, int.Parse(money.Track));
                Assert.Equal("1973", money.Date);
                Assert.Equal("Rock", money.Genre);
                // The bound is inclusive and one second wide, so a decoded length that rounds
                // either way passes. The length of So What below must be exactly 40.
                Assert.InRange(songs[MusicFolder.Time].Time.TotalSeconds, 59, 60);
                var soWhat = songs[MusicFolder.SoWhat];
                Assert.Equal("Miles Davis", soWhat.Artist);
                Assert.Equal("So What", soWhat.Title);
                Assert.Equal("Jazz", soWhat.Genre);
                Assert.Equal(40, soWhat.Time.TotalSeconds);
                // The scan has to leave Music.dat in the working directory.
                Assert.True(File.Exists("Music.dat"));
            }
        }

        [Fact]
        public void DatabasePlaylistsAndPlayerStateComeBackAtTheNextStart()
        {
            using (var player = MusicFolder.StartPlayer())
            {
                // Adding a directory path puts its songs into the playlist, here Money followed by
                // Time.
                player.Playlist.Clear();
                player.Playlist.Add("TestMusic/Rock");
                player.Library.CreatePlaylist("jazz").Add("TestMusic/Jazz");
                // Next moves from position 0 to position 1, which the second session must report
                // as its current song.
                player.Next();
                player.Volume = 35;
                player.Stop();
            }

            // This player runs over the same folder, so every value checked below must come from
            // what the first session saved.
            using (var player = MusicFolder.StartPlayer(false))
            {
                Assert.Equal(new[] { MusicFolder.Money, MusicFolder.Time }, player.Playlist.Select(song => song.FileName));
                Assert.Equal(new[] { MusicFolder.SoWhat }, player.Library.Playlists["jazz"].Select(song => song.FileName));
                // Connect comes before the current song, volume and state are read, so those
                // values are only checked once the player is connected.
                player.Connect();
                Assert.Equal(MusicFolder.Time, player.CurrentSong.FileName);
                Assert.Equal(1, player.CurrentSongPos);
                Assert.Equal(35, player.Volume);
                Assert.Equal(PlayerState.Stopped, player.State);
            }
        }

        [Fact]
        public void ControlsChangeTheStateAndRaiseTheirEvents()
        {
            using (var player = MusicFolder.StartPlayer())
            {
                player.Playlist.Clear();
                player.Playlist.AddRange(new[] { MusicFolder.Time, MusicFolder.SoWhat });
                var events = new List<string>();
                // Each handler locks the list because events may arrive on another thread. The
                // block at the end takes the same lock before it reads the list.
                player.StateChanged += (s, e) => { lock (events) events.Add("state " + e.State); };
                player.SongChanged += (s, e) => { lock (events) events.Add("song " + e.Position); };
                player.VolumeChanged += (s, e) => { lock (events) events.Add("volume " + e.Value); };
                player.TimeChanged += (s, e) => { lock (events) events.Add("time " + e.Time.TotalSeconds); };

                player.Play();
                MusicFolder.WaitFor(() => player.State == PlayerState.Playing);
                player.Seek(30);
                MusicFolder.WaitFor(() => player.Position == 30);
                player.Pause();
                MusicFolder.WaitFor(() => player.State == PlayerState.Paused);
                player.Pause(false);
                MusicFolder.WaitFor(() => player.State == PlayerState.Playing);
                // Next and Previous are checked without waiting, so the current song has to change
                // before each call returns.
                player.Next();
                Assert.Equal(MusicFolder.SoWhat, player.CurrentSong.FileName);
                player.Previous();
                Assert.Equal(MusicFolder.Time, player.CurrentSong.FileName);
                player.Volume = 60;
                player.Stop();
                MusicFolder.WaitFor(() => player.State == PlayerState.Stopped);
                // Stop must also reset the position to 0, not just the state.
                Assert.Equal(0, player.Position);

                lock (events)
                {
                    Assert.Contains("state Playing", events);
                    Assert.Contains("time 30", events);
                    Assert.Contains("state Paused", events);
                    Assert.Contains("volume 60", events);
                    // Only song events are compared, and in order: Next gives 1, then Previous
                    // gives 0. Play on position 0 must raise no song event, because an extra "song
                    // 0" at the front would fail this comparison.
                    Assert.Equal(new[] { "song 1", "song 0" }, events.Where(e => e.StartsWith("song")));
                    // Earlier state events may come in any mix, but the last one must be Stopped.
                    Assert.Equal("state Stopped", events.Last(e => e.StartsWith("state")));
                }
            }
        }

        [Fact]
        public void NextFollowsThePlayingSongWhenSongsBeforeItAreRemoved()
        {
            using (var player = MusicFolder.StartPlayer())
            {
                player.Playlist.Clear();
                player.Playlist.AddRange(new[] { MusicFolder.Money, MusicFolder.Time, MusicFolder.SoWhat });
                // Seek(1, 0) selects Time at 0 seconds. Removing index 0 shifts Time to index 0,
                // so the current position must follow it there, and Next then reaches So What at
                // index 1.
                player.Seek(1, 0);
                player.Playlist.RemoveAt(0);
                Assert.Equal(0, player.CurrentSongPos);
                player.Next();
                Assert.Equal(MusicFolder.SoWhat, player.CurrentSong.FileName);
                player.Stop();
            }
        }

        [Fact]
        public void ASongThatHasPlayedToItsEndIsReleasedWhenTheNextOpens()
        {
            // The test asserts nothing: it passes when OpenFile and the disposal at the end of the
            // using throw nothing.
            using (var fmod = new FmodPlayer(0))
            {
                fmod.Play(MusicFolder.Money);
                fmod.Seek(2);
                fmod.OpenFile(MusicFolder.Time);
            }
        }

        [Fact]
        public void ADirectoryIsListedAndAddedWithoutASiblingOfTheSameBeginning()
        {
            // This extra directory's name starts with "Rock", so a plain prefix match on
            // TestMusic/Rock would pick it up.
            MusicFolder.WriteMp3("TestMusic/Rockabilly/Shoes.mp3", 2, "Carl Perkins", "Blue Suede Shoes", "Dance Album", 1, "Rock");
            using (var player = MusicFolder.StartPlayer())
            using (var mpd = new MpdConnection(MusicFolder.MpdPort))
            {
                player.Playlist.Clear();
                // The listall reply for TestMusic/Rock must not mention the sibling directory at
                // all.
                Assert.DoesNotContain("Rockabilly", mpd.Send("listall TestMusic/Rock"));
                mpd.Send("add TestMusic/Rock");
                Assert.Equal(new[] { MusicFolder.Money, MusicFolder.Time }, player.Playlist.Select(song => song.FileName));
            }
        }

        [Fact]
        public void PlayingPastTheEndOfASongGoesOnToTheNext()
        {
            using (var player = MusicFolder.StartPlayer())
            {
                player.Playlist.Clear();
                player.Playlist.AddRange(new[] { MusicFolder.Money, MusicFolder.Time });
                // Seek(0, 0) starts Money from its beginning, and the player must move to Time on
                // its own. The wait below allows 5000 ms for this.
                player.Seek(0, 0);
                Assert.Equal(0, player.CurrentSongPos);
                MusicFolder.WaitFor(() => player.CurrentSongPos == 1, 5000);
                Assert.Equal(MusicFolder.Time, player.CurrentSong.FileName);
                // After moving on, the next song must keep playing rather than stop.
                MusicFolder.WaitFor(() => player.State == PlayerState.Playing);
                player.Stop();
            }
        }
    }
}
