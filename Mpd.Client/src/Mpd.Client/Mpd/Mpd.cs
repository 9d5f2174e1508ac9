/*
 * Holds one TCP connection to an MPD server and exchanges line-based commands over it. The
 * constructor connects, checks the greeting and stores the server version. Each command is then
 * written as a line, and its reply is read until the closing OK or ACK line. A lock serializes
 * commands, so the status timer thread and callers never interleave requests on the shared stream.
 * Close releases the socket and streams and also runs when construction fails.
 */
using System;
using System.Linq;
using System.Text;

using System.IO;
using System.Net.Sockets;

namespace Mpd
{
    public class Mpd
    {
        private TcpClient _socket;
        private NetworkStream _netStream;
        private StreamWriter _streamWriter;
        private readonly object _networkStreamLock = new object();

        public string Version
        {
            get;
            private set;
        }

        public Mpd(string ipAddress, int port)
        {
            _socket = new TcpClient(ipAddress, port);
            try
            {
                _socket.NoDelay = true;
                _netStream = _socket.GetStream();
                // A read blocks for at most 5000 ms, so a silent server cannot stall a reply
                // forever.
                _netStream.ReadTimeout = 5000;
                _streamWriter = new StreamWriter(_netStream);

                // The greeting must arrive within a single read of at most 100 bytes.
                var buf = new Byte[100];
                string value = Encoding.UTF8.GetString(buf, 0, _netStream.Read(buf, 0, buf.Length));

                var response = value.TrimEnd('\n');
                var split = response.Split(' ');

                // A greeting such as "OK MPD 1.2.3" splits into three parts and sets Version to
                // "1.2.3". Fewer parts or other leading words are rejected.
                if (split.Length < 3 || split[0] != Response.Ok ||split[1] != "MPD")
                {
                    throw new MpdException("Cannot find MPD server.");
                }

                Version = split[2];
            }
            catch
            {
                Close();
                throw;
            }
        }

        public string SendShortCommand(string command)
        {
            // A response may come in several reads: it ends with its OK or ACK line.
            return SendCommandWithLongResponse(command);
        }

        public string SendCommandWithLongResponse(string command)
        {
            // Serializes the whole write-then-read exchange, so the reply read here belongs to
            // this command even when the timer thread polls concurrently.
            lock (_networkStreamLock)
            {
                _streamWriter.WriteLine(command);
                _streamWriter.Flush();

                // Each line is kept with its "\n", so the returned text includes the final OK or
                // ACK line. An ACK reply is returned as text, not thrown.
                var sr = new StreamReader(_netStream);
                var sb = new StringBuilder();
                
                try
                {
                    string response;
                    do
                    {
                        response = sr.ReadLine();
                        // ReadLine returns null at end of stream, so a dropped connection ends the
                        // loop with an exception instead of looping.
                        if (response == null)
                        {
                            throw new IOException("The MPD server closed the connection.");
                        }
                        sb.Append(response);
                        sb.Append("\n");
                    }
                    while (response != Response.Ok && !response.StartsWith(Response.Error));
                }
                catch (IOException ex)
                {
                    throw new MpdException("Cannot read the response of MPD server.", ex);
                }

                return sb.ToString();
            }

        }

        public void Close()
        {
            // The null checks let Close run from the constructor's catch, where the stream or
            // writer may not exist yet.
            if (_socket != null)
            {
                _socket.Close();
            }

            if (_netStream != null)
            {
                _netStream.Close();
            }

            if (_streamWriter != null)
            {
                _streamWriter.Close();
            }
        }
    }
}
