/*
 * Speaks the MPD text protocol directly to a MusicPlayer through MpdConnection and compares the
 * exact answer text, ACK errors included. Each test starts from a player whose library scan has
 * finished and whose playlist is empty, and Dispose closes the socket before stopping the player
 * and deleting the folder. Commands of one test run in order on one connection, so later
 * assertions rely on the playlist and stored lists that earlier commands left behind.
 */
using System;
using System.Linq;
using MPlayer.Common;
using MPlayer.Core;
using Xunit;

namespace FrontDisplay.Tests
{
    public class MpdServerTests : IDisposable
    {
        private readonly MusicFolder _folder = new MusicFolder();
        private readonly MusicPlayer _player;
        private readonly MpdConnection _mpd;

        public MpdServerTests()
        {
            _player = MusicFolder.StartPlayer();
            _player.Playlist.Clear();
            _mpd = new MpdConnection(MusicFolder.MpdPort);
        }

        public void Dispose()
        {
            _mpd.Dispose();
            _player.Stop();
            _player.Dispose();
            _folder.Dispose();
        }

        [Fact]
        public void AnswersStatusStatsAndCurrentSong()
        {
            Assert.Equal("OK MPD 0.13.0", _mpd.Greeting);
            // Adding the Rock directory queues its two songs; status then reports song 0 even
            // though playback is stopped.
            _mpd.Send("add \"TestMusic/Rock\"", "setvol 55");
            var status = _mpd.Send("status");
            Assert.Contains("volume: 55\n", status);
            Assert.Contains("playlistlength: 2\n", status);
            Assert.Contains("state: stop\n", status);
            Assert.Contains("song: 0\n", status);
            var stats = _mpd.Send("stats");
            Assert.Contains("artists: 2\n", stats);
            Assert.Contains("albums: 2\n", stats);
            Assert.Contains("songs: 3\n", stats);
            Assert.Contains("db_playtime: 101\n", stats);
            // Money is written as 55 frames of 36 ms, 1980 ms in all, and is listed as Time: 1;
            // the track number comes back zero-padded.
            Assert.Equal("file: TestMusic/Rock/Money.mp3\nTime: 1\nArtist: Pink Floyd\nTitle: Money\nAlbum: The Dark Side of the Moon\n" +
                "Track: 06\nDate: 1973\nGenre: Rock\nPos: 0\nId: 0\nOK\n", _mpd.Send("currentsong"));
        }

        [Fact]
        public void EditsThePlaylist()
        {
            _mpd.Send("add \"TestMusic/Jazz/Só Whát.flac\"");
            _mpd.Send("add \"TestMusic/Rock\"");
            // So What received Id 0 and the two Rock songs Ids 1 and 2, so the next added song
            // gets Id 3.
            Assert.Equal("Id: 3\nOK\n", _mpd.Send("addid \"TestMusic/Rock/Time.mp3\""));
            Assert.Equal("0:TestMusic/Jazz/Só Whát.flac\n1:TestMusic/Rock/Money.mp3\n2:TestMusic/Rock/Time.mp3\n3:TestMusic/Rock/Time.mp3\nOK\n",
                _mpd.Send("playlist"));
            _mpd.Send("delete 1");
            // Deleting position 1 drops Money and deleting Id 0 drops So What, leaving the two
            // Time entries.
            _mpd.Send("deleteid 0");
            var info = _mpd.Send("playlistinfo");
            Assert.Equal(2, info.Split('\n').Count(line => line == "file: TestMusic/Rock/Time.mp3"));
            // The remaining entries are expected with Ids 0 and 1, equal to their positions, not
            // the 2 and 3 given when they were added.
            Assert.Contains("Pos: 1\nId: 1\n", info);
            // Since version 0 every entry counts as changed, so plchanges must equal playlistinfo.
            Assert.Equal(info, _mpd.Send("plchanges 0"));
            Assert.Equal("cpos: 0\nId: 0\ncpos: 1\nId: 1\nOK\n", _mpd.Send("plchangesposid 0"));
            Assert.Contains("Title: Time\n", _mpd.Send("playlistid 1"));
            _mpd.Send("clear");
            Assert.Equal("OK\n", _mpd.Send("playlist"));
            // Adding the root queues the three readable songs; broken.mp3 is left out.
            _mpd.Send("add /");
            Assert.Equal(3, _player.Playlist.Count);
        }

        [Fact]
        public void ControlsPlayback()
        {
            _mpd.Send("add \"TestMusic/Rock/Time.mp3\"", "add \"TestMusic/Jazz/Só Whát.flac\"");
            _mpd.Send("play 1");
            MusicFolder.WaitFor(() => _player.State == PlayerState.Playing);
            // Play 1 starts So What, the second queued song.
            Assert.Contains("state: play\nsong: 1\n", _mpd.Send("status"));
            System.Threading.Thread.Sleep(100); // paused at 0 ms, a song counts as stopped
            _mpd.Send("pause 1");
            MusicFolder.WaitFor(() => _player.State == PlayerState.Paused);
            // Pause without an argument toggles, so the paused song plays again.
            _mpd.Send("pause");
            MusicFolder.WaitFor(() => _player.State == PlayerState.Playing);
            _mpd.Send("previous");
            // Previous and next are checked at once, without waiting, so they change the position
            // before the answer is sent.
            Assert.Equal(0, _player.CurrentSongPos);
            _mpd.Send("next");
            Assert.Equal(1, _player.CurrentSongPos);
            _mpd.Send("seek 0 20");
            MusicFolder.WaitFor(() => _player.CurrentSongPos == 0 && _player.Position == 20);
            _mpd.Send("seekid 1 10");
            MusicFolder.WaitFor(() => _player.CurrentSongPos == 1 && _player.Position == 10);
            _mpd.Send("playid 0");
            MusicFolder.WaitFor(() => _player.CurrentSongPos == 0 && _player.Position == 0);
            // A volume of 120 is clamped to 100, as the status below expects.
            _mpd.Send("setvol 120", "random 1", "repeat 1", "crossfade 3");
            var status = _mpd.Send("status");
            Assert.Contains("volume: 100\nrepeat: 1\nrandom: 1\n", status);
            Assert.Contains("xfade: 3\n", status);
            _mpd.Send("stop");
            MusicFolder.WaitFor(() => _player.State == PlayerState.Stopped);
            Assert.Contains("state: stop\n", _mpd.Send("status"));
        }

        [Fact]
        public void SearchesAndBrowsesTheLibrary()
        {
            var found = _mpd.Send("find artist \"Pink Floyd\" title Money");
            Assert.StartsWith("file: TestMusic/Rock/Money.mp3\n", found);
            Assert.Single(found.Split('\n').Where(line => line.StartsWith("file:")));
            // find compares whole values, so "pink" matches nothing, while search below matches
            // parts regardless of case and finds both songs.
            Assert.Equal("OK\n", _mpd.Send("find artist pink"));
            Assert.Equal(2, _mpd.Send("search artist pink").Split('\n').Count(line => line.StartsWith("file:")));
            Assert.Equal("Artist: Miles Davis\nArtist: Pink Floyd\nOK\n", _mpd.Send("list artist"));
            Assert.Equal("Album: The Dark Side of the Moon\nOK\n", _mpd.Send("list album artist \"Pink Floyd\""));
            Assert.Equal("songs: 2\nplaytime: 61\nOK\n", _mpd.Send("count genre Rock"));
            Assert.Equal("directory: TestMusic\nOK\n", _mpd.Send("lsinfo"));
            Assert.Equal("directory: TestMusic/Jazz\ndirectory: TestMusic/Rock\nOK\n", _mpd.Send("lsinfo TestMusic"));
            Assert.Contains("file: TestMusic/Rock/Time.mp3\nTime: 59\nArtist: Pink Floyd\n", _mpd.Send("lsinfo TestMusic/Rock"));
            // The unreadable broken.mp3 is not listed even though it is in the Jazz folder.
            Assert.Equal("directory: TestMusic/Jazz\nfile: TestMusic/Jazz/Só Whát.flac\nOK\n", _mpd.Send("listall TestMusic/Jazz"));
            Assert.Contains("Title: So What\n", _mpd.Send("listallinfo"));

            // Adding the Jazz folder queues only So What, then findadd appends Money, giving the
            // order checked next.
            _mpd.Send("lsinfo TestMusic", "add TestMusic/Jazz", "findadd title Money");
            Assert.Equal(new[] { MusicFolder.SoWhat, MusicFolder.Money }, _player.Playlist.Select(song => song.FileName));
            Assert.Contains("Pos: 1\n", _mpd.Send("playlistfind title Money"));
            // playlistfind also needs the whole value, so "mon" finds nothing.
            Assert.Equal("OK\n", _mpd.Send("playlistfind title mon"));
            Assert.Contains("Pos: 0\n", _mpd.Send("playlistsearch artist miles"));
        }

        [Fact]
        public void KeepsStoredPlaylists()
        {
            _mpd.Send("add TestMusic/Rock");
            // save stores the current playlist of Money and Time as "rock"; playlistadd creates
            // "jazz" on its first use.
            _mpd.Send("save rock");
            _mpd.Send("playlistadd jazz \"TestMusic/Jazz/Só Whát.flac\"");
            _mpd.Send("playlistadd jazz TestMusic/Rock/Money.mp3");
            var lists = _mpd.Send("listplaylists");
            Assert.Contains("playlist: jazz\nLast-Modified: ", lists);
            Assert.Contains("playlist: rock\nLast-Modified: ", lists);
            Assert.Equal("file: TestMusic/Jazz/Só Whát.flac\nfile: TestMusic/Rock/Money.mp3\nOK\n", _mpd.Send("listplaylist jazz"));
            // Deleting entry 1 drops Money, leaving So What alone in "jazz".
            _mpd.Send("playlistdelete jazz 1");
            Assert.Contains("Title: So What\n", _mpd.Send("listplaylistinfo jazz"));
            // The current playlist held Money and Time before, and afterwards holds only So What,
            // so load replaces it.
            _mpd.Send("load jazz");
            Assert.Equal(new[] { MusicFolder.SoWhat }, _player.Playlist.Select(song => song.FileName));
            _mpd.Send("rename jazz cool");
            _mpd.Send("playlistclear cool");
            Assert.Equal("OK\n", _mpd.Send("listplaylist cool"));
            _mpd.Send("rm rock");
            Assert.StartsWith("playlist: cool\n", _mpd.Send("listplaylists"));
            // Stored-playlist errors use code 50, where argument errors elsewhere use code 2.
            Assert.Equal("ACK [50@0] {listplaylist} No such playlist\n", _mpd.Send("listplaylist rock"));
        }

        [Fact]
        public void ListsAndSelectsOutputs()
        {
            Assert.Equal("outputid: 0\noutputname: No sound (FMOD stand-in)\noutputenabled: 1\nOK\n", _mpd.Send("outputs"));
            Assert.Equal("OK\n", _mpd.Send("enableoutput 0"));
            // The only output has Id 0, and enabling it makes it the player's current output.
            Assert.Equal(0, _player.CurrentOutput.Id);
        }

        [Fact]
        public void RunsCommandListsAsOne()
        {
            // A command list gets a single OK; adding Money and Time, then deleting position 0,
            // leaves Time.
            Assert.Equal("OK\n", _mpd.Send("command_list_begin", "add TestMusic/Rock", "setvol 20", "delete 0", "command_list_end"));
            Assert.Equal(new[] { MusicFolder.Time }, _player.Playlist.Select(song => song.FileName));
            Assert.Equal(20, _player.Volume);
            // The failing play names itself in the ACK, and the playlist count staying at 1 shows
            // that the Jazz add in the same list left nothing behind.
            Assert.Equal("ACK [2@0] {play} need an integer\n", _mpd.Send("command_list_begin", "add TestMusic/Jazz", "play x", "command_list_end"));
            Assert.Equal(1, _player.Playlist.Count);
        }

        [Fact]
        public void AnswersProtocolQueriesAndAcksErrors()
        {
            Assert.Equal("OK\n", _mpd.Send("ping"));
            Assert.Equal("tagtype: Any\ntagtype: Artist\ntagtype: Album\ntagtype: Title\ntagtype: Track\ntagtype: Genre\ntagtype: Date\ntagtype: Composer\ntagtype: FileName\nOK\n",
                _mpd.Send("tagtypes"));
            Assert.Equal("handler: http://\nOK\n", _mpd.Send("urlhandlers"));
            Assert.Contains("command: playlistinfo\n", _mpd.Send("commands"));
            Assert.Equal("ACK [2@0] Unknown command \"bogus\"\n", _mpd.Send("bogus"));
            Assert.Equal("ACK [2@0] {status} wrong number of arguments for \"status\"\n", _mpd.Send("status 1"));
            Assert.Equal("ACK [2@0] {find} too few arguments for \"find\"\n", _mpd.Send("find artist"));
            Assert.Equal("ACK [2@0] {setvol} need an integer\n", _mpd.Send("setvol loud"));
            Assert.Equal("ACK [2@0] {list} \"mood\" is not known\n", _mpd.Send("list mood"));
            Assert.Equal("ACK [2@0] {count} incorrect arguments\n", _mpd.Send("count mood x"));
            Assert.Equal("ACK [50@0] {lsinfo} directory not found\n", _mpd.Send("lsinfo Nowhere"));
            Assert.Equal("ACK [50@0] {listall} directory or file not found\n", _mpd.Send("listall Nowhere"));
            // A final ping shows the connection still answers after the errors.
            Assert.Equal("OK\n", _mpd.Send("ping"));
        }
    }
}
