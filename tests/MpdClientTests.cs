/*
 * Drives an MpdClient against a real MusicPlayer started on the MusicFolder, checking each effect
 * both on the server object and as events recorded by PlayerEvents. The constructor puts the
 * server into a known state of two queued songs, volume 50 and random and repeat off, and
 * subscribes the events before any test calls Connect. Two tests replace the server with a
 * TcpListener, one scripting a single error answer and one refusing every connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mpd;
using MPlayer.Common;
using MPlayer.Core;
using Xunit;

namespace FrontDisplay.Tests
{
    public class MpdClientTests : IDisposable
    {
        private readonly MusicFolder _folder = new MusicFolder();
        private readonly MusicPlayer _server;
        private readonly MpdClient _client = new MpdClient();
        private readonly PlayerEvents _events;

        public MpdClientTests()
        {
            // StartPlayer returns only after the player's scan of the music folder has finished,
            // so the library is complete before the playlist is filled.
            _server = MusicFolder.StartPlayer();
            _server.Playlist.Clear();
            _server.Playlist.AddRange(new[] { MusicFolder.Time, MusicFolder.SoWhat });
            _server.Volume = 50;
            _server.Random = false;
            _server.Repeat = false;
            _client.UpdateTimerPeriod = 50;
            // Subscribing here, before Connect, is what lets the connect test find the "volume 50"
            // event raised while connecting.
            _events = new PlayerEvents(_client);
        }

        public void Dispose()
        {
            // The client is disposed before the server stops, so it does not see the server go
            // away mid-test.
            _client.Dispose();
            _server.Stop();
            _server.Dispose();
            _folder.Dispose();
        }

        [Fact]
        public void ConnectReadsStatusAndCurrentSong()
        {
            _client.Connect();
            Assert.True(_client.IsConnected);
            // Time is reported as the current song although nothing plays yet, because it heads
            // the playlist; FileName keeps the relative path.
            Assert.Equal("Time", _client.CurrentSong.Title);
            Assert.Equal(MusicFolder.Time, _client.CurrentSong.FileName);
            Assert.Equal(50, _client.Volume);
            Assert.Contains("volume 50", _events.All);
        }

        [Fact]
        public void ControlsReachTheServerAndComeBackAsEvents()
        {
            _client.Connect();
            _client.Play();
            // PlayerEvents.WaitFor clears the recorded events after each match, so the second wait
            // for "song 1 So What" below cannot be satisfied by the event from Next.
            _events.WaitFor("state Playing");
            Assert.Equal(PlayerState.Playing, _server.State);
            _client.Next();
            _events.WaitFor("song 1 So What");
            _client.Previous();
            _events.WaitFor("song 0 Time");
            _client.Seek(30);
            _events.WaitFor("time 30");
            // The two-argument Seek selects playlist position 1 and a time within it, which is why
            // the song event comes back.
            _client.Seek(1, 10);
            _events.WaitFor("song 1 So What");
            _client.Pause();
            _events.WaitFor("state Paused");
            _client.Pause(false);
            // Resuming is checked on the server's state, not on an event.
            MusicFolder.WaitFor(() => _server.State == PlayerState.Playing);
            _client.Volume = 70;
            _events.WaitFor("volume 70");
            _client.Random = true;
            _events.WaitFor("random True");
            _client.Repeat = true;
            _events.WaitFor("repeat True");
            _client.CrossFade = 4;
            // Crossfade has no event, so the value is read straight from the server.
            Assert.Equal(4, _server.CrossFade);
            _client.Stop();
            _events.WaitFor("state Stopped");
            Assert.Equal(70, _server.Volume);
            Assert.True(_server.Random && _server.Repeat);
        }

        [Fact]
        public void EditsTheServersPlaylist()
        {
            _client.Connect();
            var playlist = _client.Playlist;
            Assert.Equal(2, playlist.Count);
            Assert.Equal(new[] { "Time", "So What" }, playlist.Select(song => song.Title));
            playlist.Add(MusicFolder.Money);
            playlist.AddRange(new[] { MusicFolder.Money, MusicFolder.Time });
            // Count and items are checked only after a "playlist" event, so the client's copy has
            // been refreshed with the three added songs.
            _events.WaitFor("playlist");
            Assert.Equal(5, _server.Playlist.Count);
            Assert.Equal(5, playlist.Count);
            Assert.Equal("Money", playlist[2].Title);
            Assert.True(playlist.Contains(_server.Playlist[3]));
            // The playlist is Time, So What, Money, Money, Time; removing positions 0 and 3 leaves
            // So What, Money, Time.
            playlist.RemoveRange(new[] { 0, 3 });
            Assert.Equal(new[] { MusicFolder.SoWhat, MusicFolder.Money, MusicFolder.Time }, _server.Playlist.Select(song => song.FileName));
            Assert.True(playlist.Remove(_server.Playlist[1]));
            // Removing Money by item and then position 0 leaves only Time.
            playlist.RemoveAt(0);
            Assert.Equal(new[] { MusicFolder.Time }, _server.Playlist.Select(song => song.FileName));
            playlist.Clear();
            Assert.Equal(0, _server.Playlist.Count);
            Assert.Empty(playlist);
        }

        [Fact]
        public void SearchesTheLibraryAndKeepsStoredPlaylists()
        {
            _client.Connect();
            var library = _client.Library;
            // The artist filter "pink" is matched in part and regardless of case, so both Pink
            // Floyd songs are found.
            Assert.Equal(new[] { "Money", "Time" }, library.Search(new SearchInfo { Artist = "pink" }).Select(song => song.Title));
            Assert.Equal(new[] { "Miles Davis", "Pink Floyd" }, library.SearchTags(TagItem.Artist, SearchInfo.Empty));
            Assert.Equal(new[] { "Kind of Blue" }, library.SearchTags(TagItem.Album, new SearchInfo { Artist = "Miles Davis" }));
            Assert.Equal(new[] { "Jazz" }, library.SearchTags(TagItem.Genre, song => song.Artist == "Miles Davis"));
            // Only three songs count, because broken.mp3 cannot be read as music.
            Assert.Equal(3, library.Songs.Count);
            Assert.Equal(new[] { "So What" }, library.Search(song => song.Album == "Kind of Blue").Select(song => song.Title));
            // The directories are sorted because their order is not relied on.
            Assert.Equal(new[] { "TestMusic", "TestMusic/Jazz", "TestMusic/Rock" }, library.Directories.OrderBy(d => d));
            Assert.Equal(2, library.GetSongId(_server.Playlist[0]));

            library.CreatePlaylist("mix").AddRange(new[] { MusicFolder.Money, MusicFolder.SoWhat });
            Assert.Equal(new[] { MusicFolder.Money, MusicFolder.SoWhat }, _server.Library.Playlists["mix"].Select(song => song.FileName));
            Assert.Equal(new[] { "mix" }, library.Playlists.Names);
            library.Playlists["mix"].RemoveAt(0);
            // After RemoveAt, "mix" holds only So What, and making it active replaces the server's
            // playlist with it.
            library.SetActivePlaylist("mix");
            Assert.Equal(new[] { MusicFolder.SoWhat }, _server.Playlist.Select(song => song.FileName));
            var one = library.CreatePlaylist("one");
            one.Add(MusicFolder.Money);
            library.SetActivePlaylist(one);
            Assert.Equal(new[] { MusicFolder.Money }, _server.Playlist.Select(song => song.FileName));
            library.DeletePlaylist("mix");
            Assert.Equal(new[] { "one" }, library.Playlists.Names);
        }

        [Fact]
        public void AnErrorLineOfTheServerRaisesErrorRaised()
        {
            // Port 0 lets the system pick a free port, which the client then connects to.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var thread = new Thread(() =>
            {
                using (var connection = listener.AcceptTcpClient())
                {
                    var reader = new StreamReader(connection.GetStream());
                    var writer = new StreamWriter(connection.GetStream()) { AutoFlush = true, NewLine = "\n" };
                    writer.WriteLine("OK MPD 0.13.0");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // The fake server answers status with an error field and every other
                        // command with a bare OK, so the error reaches the client during Connect.
                        writer.Write(line == "status" ? "state: stop\nerror: problems opening audio device\nOK\n" : "OK\n");
                    }
                }
            });
            thread.Start();
            using (var client = new MpdClient("127.0.0.1", port))
            {
                Exception error = null;
                client.ErrorRaised += (s, e) => error = e.Error;
                client.Connect();
                Assert.IsType<MpdException>(error);
                Assert.Equal("problems opening audio device", error.Message);
            }
            // Disposing the client closes the connection, so the server thread's ReadLine returns
            // null and its loop ends before the join.
            listener.Stop();
            thread.Join(5000);
        }

        [Fact]
        public void ConnectWithoutAServerThrowsAndStaysDisconnected()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The listener is stopped right after getting a free port, so nothing accepts on it
            // and the connection attempt fails.
            listener.Stop();
            var client = new MpdClient("127.0.0.1", port);
            Assert.Throws<SocketException>(() => client.Connect());
            Assert.False(client.IsConnected);
        }
    }
}
