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
            _socket.NoDelay = true;
            _netStream = _socket.GetStream();
            _netStream.ReadTimeout = 5000;
            _streamWriter = new StreamWriter(_netStream);

            var buf = new Byte[100];
            string value = Encoding.UTF8.GetString(buf, 0, _netStream.Read(buf, 0, buf.Length));

            var response = value.TrimEnd('\n');
            var split = response.Split(' ');

            if (split.Length < 3 || split[0] != Response.Ok ||split[1] != "MPD")
            {
                throw new MpdException("Cannot find MPD server.");
            }

            Version = split[2];
        }

        public string SendShortCommand(string command)
        {
            lock (_networkStreamLock)
            {
                _streamWriter.WriteLine(command);
                _streamWriter.Flush();

                var buf = new Byte[4096 * 2];
                var len = _netStream.Read(buf, 0, buf.Length);
                return Encoding.UTF8.GetString(buf, 0, len);
            }
        }

        public string SendCommandWithLongResponse(string command)
        {
            lock (_networkStreamLock)
            {
                _streamWriter.WriteLine(command);
                _streamWriter.Flush();

                var sr = new StreamReader(_netStream);
                var sb = new StringBuilder();
                
                try
                {
                    string response;
                    do
                    {
                        response = sr.ReadLine();
                        sb.Append(response);
                        sb.Append("\n");
                    }
                    while (response != Response.Ok && !response.StartsWith(Response.Error));
                }
                catch (IOException)
                {
                    return string.Empty;
                }

                return sb.ToString();
            }

        }

        public void Close()
        {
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
