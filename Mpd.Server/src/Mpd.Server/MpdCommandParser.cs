/*
 * Turns each text line from a client of an MPD-style protocol into calls on an IMusicPlayer and
 * its library, and writes the protocol reply to the client stream. ParseCommand splits the line,
 * checks the command name and its argument count, and dispatches to one Process method per
 * command. Handlers do not write to the stream: they append reply lines to a shared StringBuilder,
 * queue files to add and positions to remove, or throw Mpd*Exception types that become error
 * replies. Once no command list is open and no error was raised, the queued changes are applied to
 * the playlist and the buffered text is sent with a trailing OK. Throughout, a song's id is its
 * position in the playlist, so each *id command behaves like its positional twin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using MPlayer.Common;
using Def;

namespace Mpd
{
    /// <summary>
    /// Keeps per-connection state between calls, so one instance should serve a single client
    /// stream and see its lines in order.
    /// </summary>
    class MpdCommandParser
    {
        /// <summary>
        /// Files queued by add and findadd; they are added to the playlist in one AddRange only
        /// after a command, or a whole command list, finishes with no error.
        /// </summary>
        private List<string> _filesToPlayList = new List<string>();
        /// <summary>
        /// Library directories with their drive prefix removed; set by InternalGetListAll and read
        /// by the non-recursive branch of GetAllFilesFromDirectory, so it is only valid after that
        /// call.
        /// </summary>
        private ICollection<string> _directories;
        private readonly IMusicPlayer _musicPlayer;
        private readonly Stream _stream;
        /// <summary>
        /// Command being handled; also used to build error messages after a handler throws.
        /// </summary>
        private MpdCommand _mpdCommand;
        /// <summary>
        /// Arguments after the command name; empty when the line has only the command.
        /// </summary>
        private string[] _args;
        /// <summary>
        /// Set when any command reports an error; while it is set, no buffered reply or queued
        /// playlist change is committed, and it is cleared once no command list is open.
        /// </summary>
        private bool _error;
        /// <summary>
        /// True between command_list_begin and command_list_end; while true, replies and queued
        /// changes pile up across lines and nothing is sent except error messages.
        /// </summary>
        private bool _isCommandListStarted;
        /// <summary>
        /// Reply text for the current command or command list; sent, followed by OK, only on
        /// success.
        /// </summary>
        private StringBuilder _builder;
        private MpdServer _mpdServer;
        /// <summary>
        /// Playlist positions queued by delete and deleteid; removed after the queued additions.
        /// </summary>
        private List<int> _idsToRemove = new List<int>();

        /// <summary>
        /// The parser writes replies to the given stream and reads statistics and the playlist
        /// version from the server.
        /// </summary>
        public MpdCommandParser(MpdServer mpdServer, IMusicPlayer musicPlayer, Stream stream)
        {
            _mpdServer = mpdServer;
            _musicPlayer = musicPlayer;
            _stream = stream;
        }

        /// <summary>
        /// Handles one protocol line. Outside a command list it sends either an error or the
        /// buffered reply plus OK. Inside a list it only buffers, and command_list_end commits the
        /// whole batch at once.
        /// </summary>
        internal void ParseCommand(string command)
        {
            Def.Log.Logger.Debug(string.Format("MPD command: {0}", command));
            // If the line splits into no tokens, a bare OK is sent and no state changes.
            var splittedCommand = command.SplitQuoted();
            if (splittedCommand.Length == 0)
            {
                MpdServer.SendResponseToClient("OK\n", _stream);
                return;
            }

            var strCommand = splittedCommand[0];
            // Copies every token after the first; a line holding only a command name gives a
            // zero-length array.
            _args = new string[splittedCommand.Length - 1];
            for (int i = 0; i < splittedCommand.Length - 1; i++)
            {
                _args[i] = splittedCommand[i + 1];
            }

            // Enum.IsDefined compares names case-sensitively, so the command must match an
            // MpdCommand member exactly; an unknown name gets an error before any state is reset.
            if (!Enum.IsDefined(typeof(MpdCommand), strCommand))
            {
                MpdServer.SendErrorToClient(string.Format("Unknown command \"{0}\"", strCommand), _stream);
                return;
            }

            _mpdCommand = (MpdCommand)Enum.Parse(typeof(MpdCommand), strCommand, true);

            // Outside a list each command starts from empty buffers. Inside a list they are kept,
            // so the output and queued files of every command in the list add up.
            // command_list_begin itself passes through here, so the list starts empty.
            if (!_isCommandListStarted)
            {
                _builder = new StringBuilder();
                _filesToPlayList = new List<string>();
                _idsToRemove = new List<int>();
            }

            // Only the Mpd*Exception types caught below become error replies; any other exception
            // from a handler goes to the caller with nothing sent.
            try
            {
                // Validates the argument count before any handler runs, so a malformed command
                // changes nothing.
                CheckCommandArguments();

                switch (_mpdCommand)
                {
                    // Only sets the flag; because it is now true, the commit block at the end is
                    // skipped and no OK is sent yet.
                    case MpdCommand.command_list_begin:
                        _isCommandListStarted = true;
                        break;
                    // Clearing the flag lets the commit block below send everything buffered since
                    // command_list_begin.
                    case MpdCommand.command_list_end:
                        _isCommandListStarted = false;
                        break;
                    case MpdCommand.clearerror:
                        ProcessClearError();
                        break;
                    case MpdCommand.currentsong:
                        ProcessCurrentSong();
                        break;
                    case MpdCommand.idle:
                        ProcessIdle();
                        break;
                    case MpdCommand.status:
                        ProcessStatus();
                        break;
                    case MpdCommand.stats:
                        ProcessStats();
                        break;
                    case MpdCommand.consume:
                        ProcessConsume();
                        break;
                    case MpdCommand.crossfade:
                        ProcessCrossfade();
                        break;
                    case MpdCommand.random:
                        ProcessRandom();
                        break;
                    case MpdCommand.repeat:
                        ProcessRepeat();
                        break;
                    case MpdCommand.setvol:
                        ProcessSetvol();
                        break;
                    case MpdCommand.single:
                        ProcessSingle();
                        break;
                    case MpdCommand.next:
                        ProcessNext();
                        break;
                    case MpdCommand.pause:
                        ProcessPause();
                        break;
                    case MpdCommand.play:
                        ProcessPlay();
                        break;
                    case MpdCommand.playid:
                        ProcessPlayId();
                        break;
                    case MpdCommand.previous:
                        ProcessPrevious();
                        break;
                    case MpdCommand.seek:
                        ProcessSeek();
                        break;
                    case MpdCommand.seekid:
                        ProcessSeekId();
                        break;
                    case MpdCommand.stop:
                        ProcessStop();
                        break;
                    case MpdCommand.add:
                        ProcessAdd();
                        break;
                    case MpdCommand.addid:
                        ProcessAddId();
                        break;
                    case MpdCommand.clear:
                        ProcessClear();
                        break;
                    case MpdCommand.delete:
                        ProcessDelete();
                        break;
                    case MpdCommand.deleteid:
                        ProcessDeleteId();
                        break;
                    case MpdCommand.move:
                        ProcessMove();
                        break;
                    case MpdCommand.moveid:
                        ProcessMoveId();
                        break;
                    case MpdCommand.playlist:
                        ProcessPlaylist();
                        break;
                    case MpdCommand.playlistfind:
                        ProcessPlaylistFind();
                        break;
                    case MpdCommand.playlistid:
                        ProcessPlaylistId();
                        break;
                    case MpdCommand.playlistinfo:
                        ProcessPlaylistInfo();
                        break;
                    case MpdCommand.playlistsearch:
                        ProcessPlaylistSearch();
                        break;
                    case MpdCommand.plchanges:
                        ProcessPlChanges();
                        break;
                    case MpdCommand.plchangesposid:
                        ProcessPlChangesPosId();
                        break;
                    case MpdCommand.shuffle:
                        ProcessShuffle();
                        break;
                    case MpdCommand.swap:
                        ProcessSwap();
                        break;
                    case MpdCommand.swapid:
                        ProcessSwapId();
                        break;
                    case MpdCommand.listplaylist:
                        ProcessListPlaylist();
                        break;
                    case MpdCommand.listplaylistinfo:
                        ProcessListPlaylistInfo();
                        break;
                    case MpdCommand.listplaylists:
                        ProcessListPlaylists();
                        break;
                    case MpdCommand.load:
                        ProcessLoad();
                        break;
                    case MpdCommand.playlistadd:
                        ProcessPlaylistAdd();
                        break;
                    case MpdCommand.playlistclear:
                        ProcessPlaylistClear();
                        break;
                    case MpdCommand.playlistdelete:
                        ProcessPlaylistDelete();
                        break;
                    case MpdCommand.playlistmove:
                        ProcessPlaylistMove();
                        break;
                    case MpdCommand.rename:
                        ProcessRename();
                        break;
                    case MpdCommand.rm:
                        ProcessRm();
                        break;
                    case MpdCommand.save:
                        ProcessSave();
                        break;
                    case MpdCommand.count:
                        ProcessCount();
                        break;
                    case MpdCommand.find:
                        ProcessFind();
                        break;
                    case MpdCommand.findadd:
                        ProcessFindAdd();
                        break;
                    case MpdCommand.list:
                        ProcessList();
                        break;
                    case MpdCommand.listall:
                        ProcessListAll();
                        break;
                    case MpdCommand.listallinfo:
                        ProcessListAllInfo();
                        break;
                    case MpdCommand.lsinfo:
                        ProcessLsInfo();
                        break;
                    case MpdCommand.search:
                        ProcessSearch();
                        break;
                    case MpdCommand.update:
                        ProcessUpdate();
                        break;
                    case MpdCommand.sticker:
                        ProcessSticker();
                        break;
                    // ProcessClose closes the stream, so this returns at once and skips the commit
                    // block, which would otherwise write to the closed stream.
                    case MpdCommand.close:
                        ProcessClose();
                        return;
                    case MpdCommand.kill:
                        ProcessKill();
                        break;
                    case MpdCommand.password:
                        ProcessPassword();
                        break;
                    case MpdCommand.disableoutput:
                        ProcessDisableOutput();
                        break;
                    case MpdCommand.enableoutput:
                        ProcessEnableOutput();
                        break;
                    case MpdCommand.outputs:
                        ProcessOutputs();
                        break;
                    case MpdCommand.commands:
                        ProcessCommands();
                        break;
                    case MpdCommand.notcommands:
                        ProcessNotCommands();
                        break;
                    case MpdCommand.tagtypes:
                        ProcessTagTypes();
                        break;
                    case MpdCommand.urlhandlers:
                        ProcessUrlHandlers();
                        break;
                    // Needs no work; it falls through to the commit block and gets a plain OK.
                    case MpdCommand.ping:
                        break;
                    // Reached by MpdCommand members that have no case above.
                    default:
                        _error = true;
                        MpdServer.SendErrorToClient(String.Format("Command \"{0}\" is not supported", _mpdCommand), _stream);
                        break;
                }
            }
            catch (MpdWrongArgumentsNumberException ex)
            {
                _error = true;
                // "{{{0}}}" yields the command name in literal braces, and {0} is used twice. For
                // add this gives {add} wrong number of arguments for "add", sent with the error
                // code the exception carries.
                MpdServer.SendErrorToClient(ex.ErrorCode, String.Format("{{{0}}} wrong number of arguments for \"{0}\"", _mpdCommand), _stream);
            }
            catch (MpdTooFewArgumentsException ex)
            {
                _error = true;
                MpdServer.SendErrorToClient(ex.ErrorCode, String.Format("{{{0}}} too few arguments for \"{0}\"", _mpdCommand), _stream);
            }
            catch (MpdTooManyArgumentsException ex)
            {
                _error = true;
                MpdServer.SendErrorToClient(ex.ErrorCode, String.Format("{{{0}}} too many arguments for \"{0}\"", _mpdCommand), _stream);
            }
            catch (MpdCommandErrorException ex)
            {
                _error = true;
                // Gives "{command} message", for example {setvol} need an integer when
                // GetIntParameter fails.
                MpdServer.SendErrorToClient(ex.ErrorCode, String.Format("{{{0}}} {1}", _mpdCommand, ex.Message), _stream);
            }

            // Commits only when no list is open. Additions go first, then removals, so positions
            // queued by delete are passed to RemoveRange after the new files are already in the
            // playlist.
            if (!_isCommandListStarted)
            {
                if (!_error)
                {
                    if (_filesToPlayList.Count > 0)
                    {
                        _musicPlayer.Playlist.AddRange(_filesToPlayList);
                    }

                    if (_idsToRemove.Count > 0)
                    {
                        _musicPlayer.Playlist.RemoveRange(_idsToRemove);
                    }

                    // Every successful reply ends with OK, even when no handler wrote anything.
                    _builder.Append("OK\n");
                    MpdServer.SendResponseToClient(_builder.ToString(), _stream);
                }
                // Reset whether or not the commit ran. If an error occurred inside a list, the
                // error was already sent, and the rest of the list's output is dropped when the
                // list ends.
                _error = false;
            }
        }

        /// <summary>
        /// Checks counts only for the commands listed here. Other commands are limited only when a
        /// handler asks for a missing index through GetStringParameter, and extra arguments to them
        /// are ignored.
        /// </summary>
        private void CheckCommandArguments()
        {
            bool isError = false;

            switch (_mpdCommand)
            {
                case MpdCommand.status:
                case MpdCommand.stats:
                case MpdCommand.playlist:
                case MpdCommand.listplaylists:
                case MpdCommand.tagtypes:
                case MpdCommand.ping:
                    // These take no arguments; for example, status 1 ends with
                    // MpdWrongArgumentsNumberException at the bottom of the method.
                    isError = (_args.Length != 0);
                    break;
                case MpdCommand.random:
                case MpdCommand.repeat:
                case MpdCommand.setvol:
                case MpdCommand.add:
                    isError = (_args.Length != 1);
                    break;
                case MpdCommand.find:
                case MpdCommand.search:
                    // Arguments come in tag/value pairs. Fewer than two gives too-few, and an odd
                    // count of two or more, such as 3, gives "incorrect arguments".
                    isError = (_args.Length % 2 != 0);
                    if (_args.Length < 2)
                    {
                        throw new MpdTooFewArgumentsException();
                    }
                    if (isError)
                    {
                        throw new MpdCommandErrorException("incorrect arguments");
                    }
                    break;
                case MpdCommand.lsinfo:
                    // lsinfo allows zero or one path.
                    isError = (_args.Length > 1);
                    if (isError)
                    {
                        throw new MpdTooManyArgumentsException();
                    }
                    break;
                case MpdCommand.list:
                    // list needs one to three arguments. Zero throws too-few here, while four or
                    // more fall through to the wrong-number exception at the end.
                    isError = (_args.Length < 1 || _args.Length > 3);
                    if (_args.Length < 1)
                    {
                        throw new MpdTooFewArgumentsException();
                    }
                    break;
                case MpdCommand.count:
                    // count needs at least a tag and a value; extra arguments are not checked.
                    isError = (_args.Length < 2);
                    if (isError)
                    {
                        throw new MpdTooFewArgumentsException();
                    }
                    break;
                case MpdCommand.listall:
                case MpdCommand.listallinfo:
                    isError = (_args.Length > 1);
                    if (isError)
                    {
                        throw new MpdTooManyArgumentsException();
                    }
                    break;
            }

            if (isError)
            {
                throw new MpdWrongArgumentsNumberException();
            }
        }

        /// <summary>
        /// Every positional read goes through here. An index past the end becomes a wrong-number
        /// error, which gives a count check to commands that CheckCommandArguments does not cover.
        /// </summary>
        private string GetStringParameter(int num)
        {
            if (num >= _args.Length)
            {
                throw new MpdWrongArgumentsNumberException();
            }
            return _args[num];
        }

        private int GetIntParameter(int num)
        {
            var arg = GetStringParameter(num);
            int result;
            // Anything int.TryParse rejects, including a value out of int range, becomes "need an
            // integer".
            bool isParsed = int.TryParse(arg, out result);
            if (!isParsed)
            {
                throw new MpdCommandErrorException("need an integer");
            }
            return result;
        }

        /// <summary>
        /// Resolves a tag name regardless of case, for example "artist" to TagItem.Artist if that
        /// member exists.
        /// </summary>
        private TagItem GetTagParameter(int num)
        {
            var arg = GetStringParameter(num);
            // The value must equal a member name, so a numeric string such as "1" is rejected here
            // even though Enum.Parse alone would accept it.
            if (Enum.GetNames(typeof(TagItem)).Select(item => item.ToLowerInvariant()).Contains(arg.ToLowerInvariant()))
            {
                var result = (TagItem)Enum.Parse(typeof(TagItem), arg, true);
                return result;
            }

            throw new MpdCommandErrorException(String.Format("\"{0}\" is not known", arg));
        }

        #region Protocol commands

        /// <summary>
        /// Queues files instead of adding them now, so the playlist changes only when the command
        /// or list succeeds.
        /// </summary>
        private void ProcessAdd()
        {
            var file = GetStringParameter(0);
            // "/" queues every song in the library by file name.
            if (file == "/")
            {
                _filesToPlayList.AddRange(_musicPlayer.Library.Songs.Select(song => song.FileName));
            }
            else
            {
                var fileName = GetStringParameter(0);
                // If the argument matches a library directory once the drive prefix is stripped,
                // the full directory path, with its drive, is queued in place of the argument.
                // Otherwise the argument is queued as given.
                var directory = _musicPlayer.Library.Directories.FirstOrDefault(d => GetDirectoryWithoutDrive(d) == fileName);
                if (directory != null)
                {
                    fileName = directory;
                }
                _filesToPlayList.Add(fileName);
            }
        }

        /// <summary>
        /// Unlike add, this changes the playlist at once, even inside a command list, and reports
        /// the new entry's position as its id. For example, a playlist of 4 becomes 5 and the reply
        /// is Id: 4.
        /// </summary>
        private void ProcessAddId()
        {
            var file = GetStringParameter(0);
            _musicPlayer.Playlist.Add(file);
            _builder.Append(String.Format("Id: {0}\n", (_musicPlayer.Playlist.Count - 1)));
        }

        private void ProcessClear()
        {
            _musicPlayer.Playlist.Clear();
        }

        /// <summary>
        /// Lists every MpdCommand name, including those whose handlers do nothing.
        /// </summary>
        private void ProcessCommands()
        {
            foreach (var name in Enum.GetNames(typeof(MpdCommand)))
            {
                _builder.AppendFormat("command: {0}\n", name);
            }
        }

        private void ProcessConsume()
        {
        }

        /// <summary>
        /// Reports how many songs match one tag exactly and their total length in whole seconds.
        /// </summary>
        private void ProcessCount()
        {
            TagItem tag;
            try
            {
                tag = GetTagParameter(0);
            }
            catch (MpdCommandErrorException ex)
            {
                // A bad tag name is reported as "incorrect arguments", with the original error
                // kept as the inner exception.
                throw new MpdCommandErrorException("incorrect arguments", ex);
            }
            var arg = GetStringParameter(1);
            var searchInfo = new SearchInfo
            {
                IsCompleteMatch = true
            };
            searchInfo[tag] = arg;
            var songs = _musicPlayer.Library.Search(searchInfo);
            _builder.Append(String.Format("songs: {0}\n", songs.Count()));
            // The total is truncated only after summing: songs of 200.5 s and 100.7 s give
            // playtime: 301.
            _builder.Append(String.Format("playtime: {0}\n", (long)songs.Sum(song => song.Time.TotalSeconds)));
        }

        private void ProcessCrossfade()
        {
            _musicPlayer.CrossFade = GetIntParameter(0);
        }

        private void ProcessCurrentSong()
        {
            // Prints the current song with its position as both Pos and Id.
            GetSongInfo(_musicPlayer.CurrentSong, _musicPlayer.CurrentSongPos);
        }

        /// <summary>
        /// Only queues the position; the removal happens in the commit block after any queued
        /// additions.
        /// </summary>
        private void ProcessDelete()
        {
            var pos = GetIntParameter(0);
            _idsToRemove.Add(pos);
        }

        /// <summary>
        /// Ids equal positions, so deleting by id is the same as deleting by position.
        /// </summary>
        private void ProcessDeleteId()
        {
            ProcessDelete();
        }

        private void ProcessDisableOutput()
        {
        }

        /// <summary>
        /// Picks the output with the given id; disableoutput has no matching action.
        /// </summary>
        private void ProcessEnableOutput()
        {
            var id = GetIntParameter(0);
            _musicPlayer.SelectOutput(id);
        }

        private void ProcessFind()
        {
            InternalSearch(true);
        }

        /// <summary>
        /// Adds every song that matches the pairs exactly to the same deferred queue that add uses.
        /// </summary>
        private void ProcessFindAdd()
        {
            _filesToPlayList.AddRange(Search(true).Select(song => song.FileName));
        }

        private void ProcessIdle()
        {
        }

        private void ProcessKill()
        {
        }

        /// <summary>
        /// Lists the distinct values of the first tag. An optional second tag and value, given
        /// together, restrict the results by exact match, so exactly two arguments is refused.
        /// </summary>
        private void ProcessList()
        {
            var searchInfo = new SearchInfo
            {
                IsCompleteMatch = true
            };
            var tag1 = GetTagParameter(0);
            if (_args.Length == 2)
            {
                throw new MpdCommandErrorException("should be \"Album\" for 3 arguments");
            }
            if (_args.Length > 2)
            {
                var tag2 = GetTagParameter(1);
                var arg2 = GetStringParameter(2);
                searchInfo[tag2] = arg2;
            }
            var result = _musicPlayer.Library.SearchTags(tag1, searchInfo);
            foreach (var tag in result)
            {
                // The key printed is the TagItem member name, not the client's spelling; list
                // artist prints lines such as "Artist: value" if that is the member's name.
                _builder.AppendFormat("{0}: {1}\n", tag1, tag);
            }
        }

        /// <summary>
        /// Recursive listing that gives file names only.
        /// </summary>
        private void ProcessListAll()
        {
            InternalGetListAll(false, true);
        }

        /// <summary>
        /// Recursive listing that gives full song details.
        /// </summary>
        private void ProcessListAllInfo()
        {
            InternalGetListAll(true, true);
        }

        /// <summary>
        /// Prints only normalized file names of the stored playlist, with no tags.
        /// </summary>
        private void ProcessListPlaylist()
        {
            foreach (var song in GetStoredPlaylist())
            {
                GetSongInfo(song, false);
            }
        }

        private void ProcessListPlaylistInfo()
        {
            foreach (var song in GetStoredPlaylist())
            {
                GetSongInfo(song);
            }
        }

        private void ProcessListPlaylists()
        {
            foreach (var name in _musicPlayer.Library.Playlists.Names)
            {
                _builder.AppendFormat("playlist: {0}\n", name);
                // Converts the modified time to UTC before formatting; T and Z in the format
                // string are printed as written.
                _builder.AppendFormat("Last-Modified: {0:yyyy-MM-ddTHH:mm:ssZ}\n", _musicPlayer.Library.Playlists[name].ModifiedDate.ToUniversalTime());
            }
        }

        /// <summary>
        /// Uses the first argument as the stored playlist's name. A null from the library's indexer
        /// is treated as missing and reported with error code 50.
        /// </summary>
        private IPlaylist GetStoredPlaylist()
        {
            var playlist = _musicPlayer.Library.Playlists[GetStringParameter(0)];
            if (playlist == null)
            {
                throw new MpdCommandErrorException("No such playlist") { ErrorCode = 50 };
            }
            return playlist;
        }

        private void ProcessLoad()
        {
            var name = GetStringParameter(0);
            _musicPlayer.Library.SetActivePlaylist(name);
        }

        /// <summary>
        /// Unlike listall, this lists one level only, with full song details, and has its own
        /// not-found message.
        /// </summary>
        private void ProcessLsInfo()
        {
            InternalGetListAll(true, false, "directory not found");
        }

        private void ProcessMove()
        {
        }

        private void ProcessMoveId()
        {
        }

        private void ProcessNext()
        {
            _musicPlayer.Next();
        }

        /// <summary>
        /// With an argument, only 0 (resume) or 1 (pause) is accepted; with none, the parameterless
        /// Pause overload is called.
        /// </summary>
        private void ProcessPause()
        {
            if (_args.Length == 1)
            {
                var pos = GetIntParameter(0);
                if (pos == 0 || pos == 1)
                {
                    _musicPlayer.Pause(pos == 1);
                }
                else
                {
                    throw new MpdCommandErrorException(String.Format("\"{0}\" is not 0 or 1", pos));
                }
            }
            else
            {
                _musicPlayer.Pause();
            }
        }

        private void ProcessPassword()
        {
        }

        private void ProcessOutputs()
        {
            foreach (var output in _musicPlayer.Outputs)
            {
                _builder.AppendFormat("outputid: {0}\n", output.Id);
                _builder.AppendFormat("outputname: {0}\n", output.Name);
                // Only the output whose Id equals the current output's Id is reported as enabled.
                _builder.AppendFormat("outputenabled: {0}\n", (output.Id == _musicPlayer.CurrentOutput.Id) ? 1 : 0);
            }
        }

        /// <summary>
        /// A position argument starts that entry from second 0 through Seek; with no argument, Play
        /// is called.
        /// </summary>
        private void ProcessPlay()
        {
            if (_args.Length > 0)
            {
                var songPos = GetIntParameter(0);
                _musicPlayer.Seek(songPos, 0);
            }
            else
            {
                _musicPlayer.Play();
            }
        }

        /// <summary>
        /// Ids equal positions, so playid takes the same path as play.
        /// </summary>
        private void ProcessPlayId()
        {
            ProcessPlay();
        }

        private void ProcessPlaylist()
        {
            var i = 0;
            foreach (var song in _musicPlayer.Playlist)
            {
                // Prints "position:file" with the file name as stored, not normalized.
                _builder.Append(String.Format("{0}:{1}\n", i, song.FileName));
                i++;
            }
        }

        /// <summary>
        /// Exact-match filter over the current playlist. Its arguments are not checked up front, so
        /// with no arguments the SearchInfo passed to Match is empty.
        /// </summary>
        private void ProcessPlaylistFind()
        {
            var search = GetSearchInfo(true);
            ProcessPlaylistInfo((song, pos) => search.Match(song));
        }

        /// <summary>
        /// With an id, only the entry at that position is printed, because ids equal positions;
        /// with none, the whole playlist is printed.
        /// </summary>
        private void ProcessPlaylistId()
        {
            if (_args.Length > 0)
            {
                var id = GetIntParameter(0);
                ProcessPlaylistInfo((song, pos) => pos == id);
            }
            else
            {
                ProcessPlaylistInfo();
            }
        }

        private void ProcessPlaylistInfo()
        {
            ProcessPlaylistInfo((song, pos) => true);
        }

        /// <summary>
        /// Walks the playlist once, counting positions from 0, and prints each song the predicate
        /// accepts with that position as its Pos and Id.
        /// </summary>
        private void ProcessPlaylistInfo(Func<ISong, int, bool> predicate)
        {
            var i = 0;
            foreach (var song in _musicPlayer.Playlist)
            {
                if (predicate(song, i))
                {
                    GetSongInfo(song, i);
                }
                i++;
            }
        }

        private void ProcessPlaylistAdd()
        {
            var name = GetStringParameter(0);
            // Adding to a name that does not exist creates the stored playlist first.
            var playlist = _musicPlayer.Library.Playlists[name] ?? _musicPlayer.Library.CreatePlaylist(name);
            playlist.Add(GetStringParameter(1));
        }

        private void ProcessPlaylistClear()
        {
            GetStoredPlaylist().Clear();
        }

        private void ProcessPlaylistDelete()
        {
            // The second argument is the position to remove in the stored playlist named by the
            // first.
            GetStoredPlaylist().RemoveAt(GetIntParameter(1));
        }

        private void ProcessPlaylistMove()
        {
        }

        /// <summary>
        /// Same as playlistfind, but the SearchInfo is built for partial matching.
        /// </summary>
        private void ProcessPlaylistSearch()
        {
            var search = GetSearchInfo(false);
            ProcessPlaylistInfo((song, pos) => search.Match(song));
        }

        /// <summary>
        /// Lists the whole current playlist whatever version argument is given.
        /// </summary>
        private void ProcessPlChanges()
        {
            ProcessPlaylistInfo();
        }

        private void ProcessPlChangesPosId()
        {
            for (var i = 0; i < _musicPlayer.Playlist.Count; i++)
            {
                // The single {0} fills both fields, so each line pair carries the same number as
                // cpos and Id.
                _builder.AppendFormat("cpos: {0}\nId: {0}\n", i);
            }
        }

        private void ProcessPrevious()
        {
            _musicPlayer.Previous();
        }

        private void ProcessClearError()
        {
        }

        /// <summary>
        /// Accepts only 0 or 1; any other integer is an error and leaves the setting as it was.
        /// </summary>
        private void ProcessRandom()
        {
            var r = GetIntParameter(0);
            if (r != 0 && r != 1)
            {
                throw new MpdCommandErrorException(String.Format("\"{0}\" is not 0 or 1", r));
            }
            _musicPlayer.Random = (r != 0);
        }

        /// <summary>
        /// The playlist object is fetched before its name is removed, so it can be added back under
        /// the new name. A missing source name fails before anything changes.
        /// </summary>
        private void ProcessRename()
        {
            var playlist = GetStoredPlaylist();
            _musicPlayer.Library.Playlists.Remove(GetStringParameter(0));
            _musicPlayer.Library.Playlists.Add(GetStringParameter(1), playlist);
        }

        private void ProcessRepeat()
        {
            var r = GetIntParameter(0);
            if (r != 0 && r != 1)
            {
                throw new MpdCommandErrorException(String.Format("\"{0}\" is not 0 or 1", r));
            }
            _musicPlayer.Repeat = (r != 0);
        }

        private void ProcessRm()
        {
            var file = GetStringParameter(0);
            _musicPlayer.Library.DeletePlaylist(file);
        }

        /// <summary>
        /// Copies the current playlist's songs into a new stored playlist with the given name.
        /// </summary>
        private void ProcessSave()
        {
            var file = GetStringParameter(0);
            var playlist = _musicPlayer.Library.CreatePlaylist(file);
            playlist.AddRange(_musicPlayer.Playlist);
        }

        private void ProcessSearch()
        {
            InternalSearch(false);
        }

        private void InternalSearch(bool isCompleteMatch)
        {
            foreach (var song in Search(isCompleteMatch))
            {
                GetSongInfo(song);
            }
        }

        private IEnumerable<ISong> Search(bool isCompleteMatch)
        {
            return _musicPlayer.Library.Search(GetSearchInfo(isCompleteMatch));
        }

        /// <summary>
        /// Reads the arguments as tag/value pairs. Integer division drops a trailing unpaired
        /// argument, so three arguments give one pair. A repeated tag keeps its last value.
        /// </summary>
        private SearchInfo GetSearchInfo(bool isCompleteMatch)
        {
            var searchInfo = new SearchInfo
            {
                IsCompleteMatch = isCompleteMatch
            };

            try
            {
                for (var i = 0; i < _args.Length / 2; i++)
                {
                    var tag = GetTagParameter(i * 2);
                    var param = GetStringParameter(i * 2 + 1);
                    searchInfo[tag] = param;
                }
            }
            catch (MpdCommandErrorException ex)
            {
                throw new MpdCommandErrorException("incorrect arguments", ex);
            }

            return searchInfo;
        }

        private void ProcessSeek()
        {
            // The first argument is the playlist position and the second the offset passed on to
            // Seek.
            _musicPlayer.Seek(GetIntParameter(0), GetIntParameter(1));
        }

        private void ProcessSeekId()
        {
            ProcessSeek();
        }

        /// <summary>
        /// Clamps to the range 0..100 rather than rejecting: 150 becomes 100 and -5 becomes 0.
        /// </summary>
        private void ProcessSetvol()
        {
            var n = GetIntParameter(0);
            if (n < 0)
            {
                n = 0;
            }
            if (n > 100)
            {
                n = 100;
            }
            _musicPlayer.Volume = n;
        }

        private void ProcessShuffle()
        {
        }

        private void ProcessSingle()
        {
        }

        private void ProcessStats()
        {
            _builder.Append(String.Format("artists: {0}\n", _mpdServer.Stats.Artists));
            _builder.Append(String.Format("albums: {0}\n", _mpdServer.Stats.Albums));
            _builder.Append(String.Format("songs: {0}\n", _mpdServer.Stats.Songs));
            // Uptime is truncated to whole seconds.
            _builder.Append(String.Format("uptime: {0}\n", (long)_mpdServer.Uptime.TotalSeconds));
            _builder.Append(String.Format("playtime: {0}\n", _mpdServer.Stats.PlayTime));
            _builder.Append(String.Format("db_playtime: {0}\n", _mpdServer.Stats.DBPlayTime));
            _builder.Append(String.Format("db_update: {0}\n", _mpdServer.Stats.DBUpdate));
        }

        /// <summary>
        /// Song-specific lines appear only when CurrentSongPos is 0 or more. songid repeats the
        /// position because ids equal positions.
        /// </summary>
        private void ProcessStatus()
        {
            _builder.Append(String.Format("volume: {0}\n", _musicPlayer.Volume));
            _builder.Append(String.Format("repeat: {0}\n", _musicPlayer.Repeat ? 1 : 0));
            _builder.Append(String.Format("random: {0}\n", _musicPlayer.Random ? 1 : 0));
            _builder.Append(String.Format("playlist: {0}\n", _mpdServer.PlaylistVersion));
            _builder.Append(String.Format("playlistlength: {0}\n", _musicPlayer.Playlist.Count));
            _builder.Append(String.Format("xfade: {0}\n", _musicPlayer.CrossFade));
            _builder.Append(String.Format("state: {0}\n", GetMpdState(_musicPlayer.State)));
            if (_musicPlayer.CurrentSongPos >= 0)
            {
                _builder.Append(String.Format("song: {0}\n", _musicPlayer.CurrentSongPos));
                _builder.Append(String.Format("songid: {0}\n", _musicPlayer.CurrentSongPos));
                // Prints elapsed and total time as "Position:seconds", with the total truncated to
                // whole seconds.
                _builder.Append(String.Format("time: {0}:{1}\n", _musicPlayer.Position, (int)_musicPlayer.CurrentSong.Time.TotalSeconds));
                // The bitrate and audio values are fixed literals, not read from the song.
                _builder.Append(String.Format("bitrate: {0}\n", 320));
                _builder.Append(String.Format("audio: {0}:{1}:{2}\n", 44100, 16, 2));
            }
        }

        /// <summary>
        /// Any state other than Playing or Paused is reported as "stop".
        /// </summary>
        private static string GetMpdState(PlayerState state)
        {
            switch (state)
            {
                case PlayerState.Playing:
                    return "play";
                case PlayerState.Paused:
                    return "pause";
                default:
                    return "stop";
            }
        }

        private void ProcessSticker()
        {
        }

        private void ProcessStop()
        {
            _musicPlayer.Stop();
        }

        private void ProcessSwap()
        {
        }

        private void ProcessSwapId()
        {
        }

        private void ProcessUrlHandlers()
        {
            _builder.Append("handler: http://\n");
        }

        private void ProcessUpdate()
        {
        }

        /// <summary>
        /// Closes the client stream; ParseCommand returns right after this without sending OK.
        /// </summary>
        private void ProcessClose()
        {
            _stream.Close();
        }

        private void ProcessTagTypes()
        {
            foreach (var tagType in Enum.GetNames(typeof(TagItem)))
            {
                _builder.Append(String.Format("tagtype: {0}\n", tagType));
            }
        }

        private void ProcessNotCommands()
        {
        }

        #endregion

        /// <summary>
        /// Returns the folder part of a file path, normalized and without a drive prefix, in the
        /// same form as the listing's directory names.
        /// </summary>
        private string GetParentDir(string directory)
        {
            return GetDirectoryWithoutDrive(Path.GetDirectoryName(directory).NormalizePath());
        }

        /// <summary>
        /// Writes directory and song entries under one folder given without a drive prefix, where
        /// an empty string means the root. The recursive form walks every song below the folder;
        /// the flat form lists child folders and then songs directly in it.
        /// </summary>
        private void GetAllFilesFromDirectory(string directory, bool isExtendedInfo, bool isRecursive)
        {
            if (isRecursive)
            {
                // Seeded with the requested folder, so neither it nor a folder already printed is
                // printed again.
                var dirs = new HashSet<string> { directory };
                if (directory != String.Empty)
                {
                    _builder.Append(String.Format("directory: {0}\n", directory));
                }

                // the directory itself and those below it, not a sibling whose name begins the same
                var prefix = directory == String.Empty ? directory : directory + "/";
                // Adding "/" to each song's folder lets the prefix test match the folder itself as
                // well as its subfolders. For the root the prefix is empty, so every song matches.
                foreach (var song in _musicPlayer.Library.Search(s => (GetDirectoryWithoutDrive(Path.GetDirectoryName(s.FileName).NormalizePath()) + "/").StartsWith(prefix)))
                {
                    var dir = GetParentDir(song.FileName);
                    if (!dirs.Contains(dir))
                    {
                        // Steps from the requested folder down through each path level to the
                        // song's folder and prints any level not yet seen. Requesting "a" for a
                        // song in "a/b/c" prints "a/b" and then "a/b/c"; for the root, the search
                        // starting at index 1 gives "a" first.
                        var d = directory;
                        while (d != dir)
                        {
                            var index = dir.IndexOf('/', d.Length + 1);
                            d = (index > 0) ? dir.Substring(0, index) : dir;
                            if (!dirs.Contains(d))
                            {
                                _builder.Append(String.Format("directory: {0}\n", d));
                                dirs.Add(d);
                            }
                        }
                    }
                    // Song entries come out in the order the library search returns them, each
                    // after the folders that lead to it.
                    GetSongInfo(song, isExtendedInfo);
                }
            }
            else
            {
                // Entries in _directories already lack a drive, so their normalized parent can be
                // compared straight to the requested folder. Child folders are listed sorted.
                foreach (var dir in _directories.Where(d => Path.GetDirectoryName(d).NormalizePath() == directory).OrderBy(d => d))
                {
                    _builder.Append(String.Format("directory: {0}\n", dir));
                }

                foreach (var song in _musicPlayer.Library.Search(s => GetDirectoryWithoutDrive(Path.GetDirectoryName(s.FileName).NormalizePath()) == directory))
                {
                    GetSongInfo(song, isExtendedInfo);
                }
            }
        }

        /// <summary>
        /// Removes the first three characters when the second is ':', so "C:\Music" becomes
        /// "Music". A string of three or fewer characters, such as "C:\", is returned unchanged.
        /// </summary>
        private static string GetDirectoryWithoutDrive(String directory)
        {
            if (directory.Length > 3 && directory[1] == ':')
            {
                return directory.Substring(3);
            }
            return directory;
        }

        private void InternalGetListAll(bool isExtendedInfo, bool isRecursive)
        {
            InternalGetListAll(isExtendedInfo, isRecursive, "directory or file not found");
        }

        /// <summary>
        /// Fills _directories before listing, which the flat branch of GetAllFilesFromDirectory
        /// depends on.
        /// </summary>
        private void InternalGetListAll(bool isExtendedInfo, bool isRecursive, string errorMessage)
        {
            _directories = _musicPlayer.Library.Directories.Select(d => GetDirectoryWithoutDrive(d)).ToArray();

            // No argument or "/" means the library root, given as the empty string.
            if (_args.Length == 0 || (_args.Length == 1 && _args[0] == "/"))
            {
                GetAllFilesFromDirectory(string.Empty, isExtendedInfo, isRecursive);
            }
            else
            {
                var dir = _args[0];
                // The argument must equal a known folder exactly in its drive-less form; otherwise
                // error code 50 is raised with the caller's message.
                if (!_directories.Contains(dir))
                {
                    throw new MpdCommandErrorException(errorMessage) { ErrorCode = 50 };
                }
                GetAllFilesFromDirectory(dir, isExtendedInfo, isRecursive);
            }
        }

        /// <summary>
        /// The short form prints only the normalized file name; the extended form prints the stored
        /// name with its tags.
        /// </summary>
        private void GetSongInfo(ISong song, bool isExtendedInfo)
        {
            if (isExtendedInfo)
            {
                GetSongInfo(song);
            }
            else
            {
                _builder.Append("file: ");
                _builder.Append(song.FileName.NormalizePath());
                _builder.Append('\n');
            }
        }

        /// <summary>
        /// file and Time are always printed; each other tag only when it is non-empty. Time is
        /// truncated to whole seconds.
        /// </summary>
        private void GetSongInfo(ISong song)
        {
            _builder.Append(String.Format("file: {0}\n", song.FileName));
            _builder.Append(String.Format("Time: {0}\n", (long)song.Time.TotalSeconds));
            if (!String.IsNullOrEmpty(song.Artist))
            {
                _builder.Append(String.Format("Artist: {0}\n", song.Artist));
            }
            if (!String.IsNullOrEmpty(song.Title))
            {
                _builder.Append(String.Format("Title: {0}\n", song.Title));
            }
            if (!String.IsNullOrEmpty(song.Album))
            {
                _builder.Append(String.Format("Album: {0}\n", song.Album));
            }
            if (!String.IsNullOrEmpty(song.Track))
            {
                _builder.Append(String.Format("Track: {0}\n", song.Track));
            }
            if (!String.IsNullOrEmpty(song.Date))
            {
                _builder.Append(String.Format("Date: {0}\n", song.Date));
            }
            if (!String.IsNullOrEmpty(song.Genre))
            {
                _builder.Append(String.Format("Genre: {0}\n", song.Genre));
            }
            if (!String.IsNullOrEmpty(song.Composer))
            {
                _builder.Append(String.Format("Composer: {0}\n", song.Composer));
            }
        }

        /// <summary>
        /// Adds Pos and Id to the song details, both set to the playlist position.
        /// </summary>
        private void GetSongInfo(ISong song, int pos)
        {
            GetSongInfo(song);
            _builder.Append(String.Format("Pos: {0}\n", pos));
            _builder.Append(String.Format("Id: {0}\n", pos));
        }
    }
}
