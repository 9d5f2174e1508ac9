/*
 * Listens on a TCP address and serves clients speaking the MPD line protocol, passing each
 * complete line to a per-connection MpdCommandParser. The constructor subscribes to player events,
 * fills the stats, starts the listener and issues the first asynchronous accept. Each accept
 * callback queues the next accept and then serves its own client on the callback thread until the
 * client disconnects, times out or the server is disposed. A PlaylistChanged event bumps the
 * playlist version counter and a DatabaseUpdated event refreshes the stats. Dispose unsubscribes
 * and stops the listener, and the callbacks check the shared disposed flag so no further clients
 * are accepted and no further data is read.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Def.Log;
using MPlayer.Common;

namespace Mpd
{
    public sealed class MpdServer : IDisposable
    {
        private const int MaxCommandLength = 512;

        /// <summary>
        /// Uptime is measured on the local clock from construction of this server.
        /// </summary>
        private readonly DateTime _startupTime = DateTime.Now;
        private readonly MpdStats _stats = new MpdStats();
        private TcpListener _server;
        private readonly IMusicPlayer _musicPlayer;
        /// <summary>
        /// Counts PlaylistChanged events since construction; it starts at 0 and is never reset.
        /// </summary>
        private int _playlistVersion;
        /// <summary>
        /// Volatile because accept callbacks read it on thread-pool threads while Dispose may set
        /// it on another thread.
        /// </summary>
        private volatile bool _isDisposed; // To detect redundant calls

        /// <summary>
        /// Version of the MPD protocol
        /// </summary>
        private const string MpdVersion = "MPD 0.13.0";

        public int PlaylistVersion { get { return _playlistVersion; } }
        public MpdStats Stats { get { return _stats; } }
        public TimeSpan Uptime { get { return DateTime.Now - _startupTime; } }

        public MpdServer(IMusicPlayer musicPlayer, string address, int port)
        {
            _musicPlayer = musicPlayer;
            _musicPlayer.PlaylistChanged += MusicPlayerPlaylistChanged;
            _musicPlayer.Library.DatabaseUpdated += LibraryDatabaseUpdated;
            _stats.Update(_musicPlayer);
            var ip = IPAddress.Parse(address);
            if (ip == null)
            {
                throw new Exception(string.Format("Invalid IP address: '{0}'", address));
            }
            _server = new TcpListener(ip, port);
            // The listener must be started before the first accept can be queued.
            _server.Start();
            NewListenThread();
        }

        private void LibraryDatabaseUpdated(object sender, EventArgs e)
        {
            _stats.Update(_musicPlayer);
        }

        private void MusicPlayerPlaylistChanged(object sender, EventArgs e)
        {
            _playlistVersion++;
        }

        ~MpdServer()
        {
            // Dispose also detaches the player event handlers, so a server that is never disposed
            // keeps those subscriptions until finalization.
            Dispose();
        }

        public void Dispose()
        {
            // Ce code unique permet de s'assurer que Dispose ne sera exécuté qu'une seule fois
            if (_isDisposed)
            {
                return;
            }
            // Set before Stop so that the pending accept callback, which runs when the listener
            // closes, returns at its disposed check.
            _isDisposed = true;
            _musicPlayer.PlaylistChanged -= MusicPlayerPlaylistChanged;
            _musicPlayer.Library.DatabaseUpdated -= LibraryDatabaseUpdated;
            if (_server != null)
            {
                _server.Stop();
                _server = null;
            }
            GC.SuppressFinalize(this);
        }

        private void NewListenThread()
        {
            if (_isDisposed)
            {
                return;
            }
            // The listener is passed as state so the callback ends the accept on this exact
            // instance even after Dispose has set the field to null.
            _server.BeginAcceptTcpClient(DoAcceptTcpClientCallback, _server);
        }

        internal static void SendResponseToClient(string response, Stream stream)
        {
            // GetBytes writes no byte-order mark, so the client receives only the encoded text.
            var byResponse = Encoding.UTF8.GetBytes(response);
            stream.Write(byResponse, 0, byResponse.Length);
        }

        internal static void SendErrorToClient(int errorCode, string errorText, Stream stream)
        {
            // For example, code 5 with "bad" gives "ACK [5@0] bad\n"; the command-list position is
            // always written as 0.
            SendResponseToClient(string.Format("ACK [{0}@0] {1}\n", errorCode, errorText), stream);
        }

        internal static void SendErrorToClient(string errorText, Stream stream)
        {
            SendErrorToClient((int)MpdAck.ArgList, errorText, stream);
        }

        private void DoAcceptTcpClientCallback(IAsyncResult asyncResult)
        {
            if (_isDisposed)
            {
                return;
            }

            // Re-arms the accept before serving this client, because serving blocks this thread
            // for the whole connection and other clients must still be able to connect.
            NewListenThread();
            // We are arrived here when a client connect to the server

            var bytes = new Byte[256];
            var server = (TcpListener)asyncResult.AsyncState;
            var tcpClient = server.EndAcceptTcpClient(asyncResult);
            Logger.Debug("MPD client connected completed.");

            var stream = tcpClient.GetStream();
            // The greeting "OK MPD 0.13.0\n" goes out before any command is read.
            SendResponseToClient(string.Format("OK {0}\n", MpdVersion), stream);

            // Each connection gets its own parser bound to its stream.
            var mpdCommandParser = new MpdCommandParser(this, _musicPlayer, stream);

            // Holds one line across several Reads; bytes accumulate here until a newline arrives.
            var commandBytes = new byte[MaxCommandLength];
            int commandPosition = 0;
            var isTooLong = false; // the rest of a line too long is skipped

            // If no data arrives for 60 seconds, Read throws an IOException, and the catch below
            // closes the connection.
            stream.ReadTimeout = 60000;
            try
            {
                int receivedDataLength;

                // Read returns 0 when the peer closes the connection, which ends the loop
                // normally.
                while ((receivedDataLength = stream.Read(bytes, 0, bytes.Length)) != 0)
                {
                    if (this._isDisposed)
                    {
                        return;
                    }
                    for (int i = 0; i < receivedDataLength; i++)
                    {
                        if (bytes[i] == '\n') // end of line
                        {
                            // Test the command
                            var command = Encoding.UTF8.GetString(commandBytes, 0, commandPosition);
                            // After an overlong line has been flagged, the bytes up to its newline
                            // were never copied, so that remainder is dropped instead of being
                            // parsed as a command.
                            if (!isTooLong)
                            {
                                mpdCommandParser.ParseCommand(command);
                            }
                            isTooLong = false;
                            commandPosition = 0;
                        }
                        else if (bytes[i] == '\r')
                        {
                            // Ignore
                        }
                        else if (!isTooLong)
                        {
                            // Copy to the command
                            commandBytes[commandPosition] = bytes[i];
                            commandPosition++;
                            // With a 512-byte buffer, a line of 511 bytes is accepted, but the
                            // 512th byte triggers a single error reply, and the rest of the line
                            // is skipped until the next newline.
                            if (commandPosition >= MaxCommandLength)
                            {
                                // Too much bytes in this command
                                commandPosition = 0;
                                isTooLong = true;
                                SendErrorToClient(
                                    string.Format("Command exceeds max length ({0})", MaxCommandLength),
                                    stream);
                            }
                        }
                    }
                }
            }
            catch (IOException)
            {
                // Raised on a read timeout or a reset connection.
                Logger.Debug("MPD client disconnected");
            }
            catch (ObjectDisposedException)
            {
                Logger.Debug("MPD client disconnected");
            }
            finally
            {
                // Runs on every exit path, including the early return after dispose, so the client
                // socket is always closed.
                tcpClient.Close();
            }
        }
    }

    /// <summary>
    /// Member names are spelled exactly as the lowercase command words of the protocol.
    /// </summary>
    public enum MpdCommand
    {
        clearerror,
        currentsong,
        idle,
        status,
        stats,
        consume,
        crossfade,
        random,
        repeat,
        setvol,
        single,
        volume,
        next,
        pause,
        play,
        playid,
        previous,
        seek,
        seekid,
        stop,
        add,
        addid,
        clear,
        delete,
        deleteid,
        move,
        moveid,
        playlist,
        playlistfind,
        playlistid,
        playlistinfo,
        playlistsearch,
        plchanges,
        plchangesposid,
        shuffle,
        swap,
        swapid,
        listplaylist,
        listplaylistinfo,
        listplaylists,
        load,
        playlistadd,
        playlistclear,
        playlistdelete,
        playlistmove,
        rename,
        rm,
        save,
        count,
        find,
        findadd,
        list,
        listall,
        listallinfo,
        lsinfo,
        search,
        update,
        sticker,
        close,
        kill,
        password,
        ping,
        disableoutput,
        enableoutput,
        outputs,
        commands,
        notcommands,
        tagtypes,
        urlhandlers,
        command_list_begin,
        command_list_end    // Must be last
    }
}
