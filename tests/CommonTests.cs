/*
 * Exercises the shared music-player types against in-memory doubles. SongLibrary serves a fixed
 * list of songs to the library search helpers, and RecordingPlayer logs each command it receives
 * and raises player events when told to. CommonTests builds three songs that differ in artist,
 * album and genre, then checks tag matching, library search, playlist editing, the manager's
 * forwarding of calls and events, and time and name formatting. The manager test depends on call
 * order: events raised while connecting and switching players are cleared first, and a later event
 * from the replaced player must not reach the manager's handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MPlayer.Common;
using Xunit;

namespace FrontDisplay.Tests
{
    public class SongLibrary : BaseMusicLibrary
    {
        /// <summary>
        /// Keeps the songs in constructor order; GetSongId returns the position in this list, so
        /// the first song is 0 and an unknown song is -1.
        /// </summary>
        private readonly List<ISong> _songs;
        public SongLibrary(params ISong[] songs) { _songs = songs.ToList(); }
        public override ICollection<ISong> Songs { get { return _songs; } }
        public override void SetActivePlaylist(IPlaylist playlist) { }
        public override ICollection<string> Directories { get { return new string[0]; } }
        public override int GetSongId(ISong song) { return _songs.IndexOf(song); }
        /// <summary>
        /// Playlist members do nothing or return null, so the tests reach this library only through
        /// its songs and the search helpers.
        /// </summary>
        public override IPlaylist CreatePlaylist(string playlistName) { return null; }
        public override void DeletePlaylist(string playlistName) { }
        public override void SetActivePlaylist(string playlistName) { }
        public override IPlaylistCollection Playlists { get { return null; } }
    }

    /// <summary>A player whose commands are recorded and whose events the test raises.</summary>
    public class RecordingPlayer : BaseMusicPlayer
    {
        /// <summary>
        /// Commands in the order received, each as its name plus any arguments; for example,
        /// Seek(2, 5) adds "Seek 2 5". Tests compare the whole list to see which player the manager
        /// called.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public override string Name { get { return "recording"; } }
        public override void Connect() { Calls.Add("Connect"); }
        public override void Disconnect() { Calls.Add("Disconnect"); }
        public override IPlaylist Playlist { get { return NullPlaylist.Instance; } }
        /// <summary>
        /// Play, Next and Seek(int) both record the call and raise an event, so one command shows
        /// up both in Calls and in the manager's handlers.
        /// </summary>
        public override void Play() { Calls.Add("Play"); OnStateChanged(PlayerState.Playing); }
        public override void Pause() { Calls.Add("Pause"); }
        public override void Pause(bool state) { Calls.Add("Pause " + state); }
        public override void Stop() { Calls.Add("Stop"); }
        public override void Next() { Calls.Add("Next"); OnSongChanged(new Song { Title = "next" }, 1); }
        public override void Previous() { Calls.Add("Previous"); }
        public override void Seek(int time) { Calls.Add("Seek " + time); OnTimeChanged(TimeSpan.FromSeconds(time)); }
        public override void Seek(int id, int time) { Calls.Add("Seek " + id + " " + time); }
        public override void Dispose() { Calls.Add("Dispose"); }
        /// <summary>
        /// The volume, repeat, random and crossfade setters record nothing and only raise the
        /// matching change event; SetState does neither.
        /// </summary>
        protected override void SetVolume(int volume) { OnVolumeChanged(volume); }
        protected override void SetRepeat(bool repeat) { OnRepeatChanged(repeat); }
        protected override void SetRandom(bool random) { OnRandomChanged(random); }
        protected override void SetState(PlayerState state) { }
        protected override void SetCrossFade(int value) { OnCrossFadeChanged(value); }
        /// <summary>
        /// Lets a test raise ErrorRaised as though the player had failed.
        /// </summary>
        public void Fail(Exception ex) { OnErrorRaised(ex); }
    }

    public class CommonTests
    {
        /// <summary>
        /// Money has an empty album and no genre, and only Wall has an album containing "Wall"; the
        /// album and genre assertions below rely on these differences.
        /// </summary>
        private static readonly Song Wall = new Song { Artist = "Pink Floyd", Title = "Another Brick", Album = "The Wall", FileName = "/m/b.mp3", Genre = "Rock" };
        private static readonly Song Money = new Song { Artist = "Pink Floyd", Title = "Money", Album = "", FileName = "/m/a.mp3" };
        private static readonly Song Jazz = new Song { Artist = "Miles Davis", Title = "So What", Album = "Kind of Blue", FileName = "/m/c.mp3", Genre = "Jazz" };

        [Fact]
        public void SearchInfoMatchesPartOrWholeValueOfATagOrAnyTag()
        {
            // A partial match ignores case and accepts a substring, so "floyd" is found in Wall's
            // artist. With IsCompleteMatch the whole value must match, still ignoring case.
            Assert.True(new SearchInfo { Artist = "floyd" }.Match(Wall));
            Assert.False(new SearchInfo { Artist = "floyd", IsCompleteMatch = true }.Match(Wall));
            Assert.True(new SearchInfo { Artist = "PINK FLOYD", IsCompleteMatch = true }.Match(Wall));
            // An empty value with a partial match accepts Jazz. With a complete match it accepts
            // only a song whose tag is empty itself, so Money's album passes and Wall's does not.
            Assert.True(new SearchInfo { Artist = "", IsCompleteMatch = false }.Match(Jazz));
            Assert.True(new SearchInfo { Album = "", IsCompleteMatch = true }.Match(Money));
            Assert.False(new SearchInfo { Album = "", IsCompleteMatch = true }.Match(Wall));
            // Wall sets no composer, so a non-empty composer criterion fails it.
            Assert.False(new SearchInfo { Composer = "x" }.Match(Wall));
            var any = new SearchInfo();
            // TagItem.Any searches every tag at once: "blue" is found in Jazz's album and in none
            // of Wall's tags.
            any[TagItem.Any] = "blue";
            Assert.True(any.Match(Jazz));
            Assert.False(any.Match(Wall));
            // Empty criteria match any song.
            Assert.True(SearchInfo.Empty.Match(Wall));
        }

        [Fact]
        public void LibrarySearchesSongsAndDistinctTagValues()
        {
            var library = new SongLibrary(Wall, Money, Jazz);
            // Only the two songs with "pink" in the artist match. The expected order is Money then
            // Wall, not the library's order of Wall then Money.
            Assert.Equal(new[] { Money, Wall }, library.Search(new SearchInfo { Artist = "pink" }));
            Assert.Equal(new[] { Jazz }, library.Search(s => s.Genre == "Jazz"));
            // Each distinct album is returned once in sorted order, with Money's empty album
            // first; ExcludeEmptyStrings drops that empty entry.
            Assert.Equal(new[] { "", "Kind of Blue", "The Wall" }, library.SearchTags(TagItem.Album, new SearchInfo()));
            Assert.Equal(new[] { "Kind of Blue", "The Wall" }, library.SearchTags(TagItem.Album, new SearchInfo { ExcludeEmptyStrings = true }));
            // The criteria first narrow the songs to the exact artist, and their albums are then
            // collected: Wall gives its album and Money gives the empty string.
            Assert.Equal(new[] { "", "The Wall" }, library.SearchTags(TagItem.Album, new SearchInfo { Artist = "Pink Floyd", IsCompleteMatch = true }));
            // A null predicate applies no filter, so the artists of all three songs collapse into
            // two distinct names.
            Assert.Equal(new[] { "Miles Davis", "Pink Floyd" }, library.SearchTags(TagItem.Artist, (Func<ISong, bool>)null));
            Assert.Equal(new[] { "Jazz" }, library.SearchTags(TagItem.Genre, s => s == Jazz));
        }

        [Fact]
        public void PlaylistEditingRaisesPlaylistChanged()
        {
            var playlist = new MPlayer.Core.Database.Playlist();
            int changes = 0;
            // Counts events, not songs. One AddRange of three songs raises a single event, so
            // after Add and AddRange the count is 2 while the playlist holds 4 songs, with Wall in
            // it twice.
            playlist.PlaylistChanged += (s, e) => changes++;
            playlist.Add(Wall);
            playlist.AddRange(new ISong[] { Money, Jazz, Wall });
            Assert.Equal(2, changes);
            Assert.Equal(4, playlist.Count);
            // Remove drops both occurrences of Wall in one event, leaving Money and Jazz, so the
            // next Remove of Wall returns false.
            Assert.True(playlist.Remove(Wall));
            Assert.Equal(3, changes);
            Assert.Equal(new ISong[] { Money, Jazz }, playlist);
            Assert.False(playlist.Remove(Wall));
            playlist.AddRange(new ISong[] { Wall, Jazz });
            // The indexes refer to the playlist before removal. From Money, Jazz, Wall, Jazz,
            // positions 0 and 3 go and Jazz, Wall remain; 7 is past the end and throws nothing.
            playlist.RemoveRange(new[] { 0, 3, 7 });
            Assert.Equal(new ISong[] { Jazz, Wall }, playlist);
            // An index past the end is ignored.
            playlist.RemoveAt(5);
            playlist.RemoveAt(0);
            Assert.Equal(new ISong[] { Wall }, playlist);
            Assert.True(playlist.Contains(Wall));
            Assert.Equal(0, playlist.IndexOf(Wall));
            playlist.Clear();
            Assert.Equal(0, playlist.Count);
            // The six calls made after the count reached 3 add four events in total, ending at 7.
            Assert.Equal(7, changes);
        }

        [Fact]
        public void ManagerForwardsCallsAndEventsOfItsPlayer()
        {
            var manager = new BaseMusicPlayerManager();
            var first = new RecordingPlayer();
            var second = new RecordingPlayer();
            var events = new List<string>();
            manager.StateChanged += (s, e) => events.Add("state " + e.State);
            manager.SongChanged += (s, e) => events.Add("song " + e.Song.Title + " " + e.Position);
            manager.TimeChanged += (s, e) => events.Add("time " + e.Time.TotalSeconds);
            manager.VolumeChanged += (s, e) => events.Add("volume " + e.Value);
            manager.ErrorRaised += (s, e) => events.Add("error " + e.Error.Message);
            manager.RandomChanged += (s, e) => events.Add("random " + e.Value);
            manager.CrossFadeChanged += (s, e) => events.Add("crossfade " + e.Value);
            IMusicPlayer current = null;
            // CurrentPlayerChanged passes the new player itself rather than a sender and event
            // args.
            manager.CurrentPlayerChanged += p => current = p;

            // Setting a player connects it and announces it. Replacing it disconnects the old
            // player and then disposes it, in that order.
            manager.SetPlayer(first);
            Assert.Same(first, current);
            Assert.Equal(new[] { "Connect" }, first.Calls);
            manager.SetPlayer(second);
            Assert.Equal(new[] { "Connect", "Disconnect", "Dispose" }, first.Calls);
            // Drops whatever connecting and switching raised, so the list holds only events from
            // the calls below.
            events.Clear();

            manager.Play();
            manager.Next();
            manager.Seek(42);
            manager.Volume = 30;
            manager.Random = true;
            manager.CrossFade = 3;
            second.Fail(new Exception("boom"));
            // The replaced player raises StateChanged here. The expected list holds only one
            // "state Playing", from the manager's own Play, so the manager no longer forwards this
            // player's events.
            first.Play();
            manager.Pause(true);
            manager.Seek(2, 5);
            // Each manager call reaches the current player, and each event that player raises
            // comes back through the manager. For example, Volume = 30 calls SetVolume, which
            // raises VolumeChanged with 30.
            Assert.Equal(new[] { "state Playing", "song next 1", "time 42", "volume 30", "random True", "crossfade 3", "error boom" }, events);
            // Property setters and Fail leave no trace in Calls, and Pause(true) writes its flag
            // as "True".
            Assert.Equal(new[] { "Connect", "Play", "Next", "Seek 42", "Pause True", "Seek 2 5" }, second.Calls);
            Assert.Equal(30, manager.Volume);
            // State reads Playing although SetState does nothing, so it follows the StateChanged
            // event raised by Play; Name comes from the current player.
            Assert.Equal(PlayerState.Playing, manager.State);
            Assert.Equal("recording", manager.Name);
        }

        [Fact]
        public void FormatsTimesAndSongNames()
        {
            // Without the flag, minutes are not split into hours: 185 s gives 3:05 and 61 min
            // gives 61:00. A negative span shows as 0:00.
            Assert.Equal("3:05", TimeSpan.FromSeconds(185).Formatted());
            Assert.Equal("61:00", TimeSpan.FromMinutes(61).Formatted());
            Assert.Equal("0:00", TimeSpan.FromSeconds(-5).Formatted());
            // With the flag, hours appear once the span reaches an hour, so 61 min becomes
            // 1:01:00. Whole days are written out, so 51 h is 2 days and 3 hours.
            Assert.Equal("3:05", TimeSpan.FromSeconds(185).Formatted(true));
            Assert.Equal("1:01:00", TimeSpan.FromMinutes(61).Formatted(true));
            Assert.Equal("2 days 3:00:00", TimeSpan.FromHours(51).Formatted(true));
            // FullName joins artist and title with " - ". Without an artist it gives the title
            // alone, without a title the file name, and a null song gives an empty string.
            Assert.Equal("Pink Floyd - Money", Money.FullName());
            Assert.Equal("Money", new Song { Title = "Money" }.FullName());
            Assert.Equal("/m/x.mp3", new Song { FileName = "/m/x.mp3" }.FullName());
            Assert.Equal(string.Empty, ((ISong)null).FullName());
        }
    }
}
