/*
 * Tests the FrontDisplay music and weather parts. The music test copies the built program folder
 * with its plug-ins into a temporary folder and starts a second application domain there. It
 * drives MusicClientHost in that domain through a proxy while a player started by MusicFolder
 * plays test songs. The weather tests feed fixed XML to City and WeatherInfo and read back the
 * parsed values.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using FrontDisplay.Music;
using FrontDisplay.Weather;
using MPlayer.Common;
using Xunit;

namespace FrontDisplay.Tests
{
    /// <summary>
    /// Runs in an application domain based in FrontDisplay's own folder (with its Plugins/),
    /// so that MusicClientManager finds and loads the player plug-ins as in the program.
    /// </summary>
    public class MusicClientHost : MarshalByRefObject
    {
        /// <summary>
        /// Set by Start, so Current, Play and Dispose must be called only after it.
        /// </summary>
        private MusicClientManager _manager;

        public string[] Start()
        {
            _manager = new MusicClientManager();
            _manager.Connect();
            // Names are sorted ordinally, so upper-case letters come before lower-case ones and a
            // name starting in lower case ends the list.
            return _manager.Players.Select(player => player.Name).OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }

        public string Current
        {
            // Name, state and song title joined by spaces into one string, so it crosses the
            // domain boundary as a plain value the test can compare.
            get { return _manager.Name + " " + _manager.State + " " + _manager.CurrentSong.Title; }
        }

        public void Play(string playerName)
        {
            // First throws if no loaded player has this name.
            _manager.Players.First(player => player.Name == playerName).Play();
        }

        public void Dispose()
        {
            _manager.Dispose();
        }
    }

    public class FrontDisplayTests : IDisposable
    {
        /// <summary>
        /// xUnit creates an instance for each test and disposes it afterwards, so this folder and
        /// the variable cleared in Dispose belong to a single test.
        /// </summary>
        private readonly MusicFolder _folder = new MusicFolder();

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ITUNES_PLAYLIST", null);
            _folder.Dispose();
        }

        [Fact]
        public void MusicClientManagerLoadsThePlayerPluginsAndFollowsTheOneThatPlays()
        {
            // FrontDisplay's folder as it is built, with this assembly beside it for the host
            var built = Path.GetDirectoryName(new Uri(typeof(MusicClientManager).Assembly.CodeBase).LocalPath)
                .Replace(Path.Combine("tests", "bin"), Path.Combine("FrontDisplay", "bin"));
            var frontDisplay = Path.Combine(_folder.Path, "FrontDisplay");
            // The copy keeps the relative layout, including plug-in subfolders, by appending each
            // file's path below the built folder to the new one.
            foreach (var file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
            {
                var copy = frontDisplay + file.Substring(built.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // The test assembly and xUnit's assembly are copied in so that the new domain can load
            // MusicClientHost from its own base folder.
            foreach (var assembly in new[] { typeof(MusicClientHost).Assembly, typeof(FactAttribute).Assembly })
            {
                File.Copy(assembly.Location, Path.Combine(frontDisplay, Path.GetFileName(assembly.Location)));
            }
            var config = Path.Combine(frontDisplay, "FrontDisplay.exe.config");
            // Points the program's configured player port at MusicFolder.MpdPort, so the plug-in
            // connects to the player this test starts.
            File.WriteAllText(config, File.ReadAllText(config).Replace("Port=\"6600\"", "Port=\"" + MusicFolder.MpdPort + "\""));
            // The new domain takes its assemblies and configuration from the copy, as the program
            // does from its own folder.
            var domain = AppDomain.CreateDomain("FrontDisplay", null, new AppDomainSetup { ApplicationBase = frontDisplay, ConfigurationFile = config });
            using (var server = MusicFolder.StartPlayer())
            {
                // The player starts with one song, so the title seen through the host can only be
                // that song.
                server.Playlist.Clear();
                server.Playlist.Add(MusicFolder.Time);
                // Returns a proxy, so each call on host runs in the other domain.
                var host = (MusicClientHost)domain.CreateInstanceAndUnwrap(typeof(MusicClientHost).Assembly.FullName, typeof(MusicClientHost).FullName);
                try
                {
                    Assert.Equal(new[] { "MPD", "Winamp", "iTunes" }, host.Start());
                    server.Play();
                    MusicFolder.WaitFor(() => host.Current == "MPD Playing Time");

                    File.WriteAllLines("itunes.txt", new[] { Path.GetFullPath(MusicFolder.SoWhat) });
                    // Environment variables belong to the process, so the other domain sees this
                    // one; the file it names lists the song to play.
                    Environment.SetEnvironmentVariable("ITUNES_PLAYLIST", Path.GetFullPath("itunes.txt"));
                    MusicFolder.WaitFor(() => host.Current.StartsWith("MPD"));
                    System.Threading.Thread.Sleep(500);
                    host.Play("iTunes");
                    // Once the second plug-in plays, the manager's current player and song switch
                    // to it.
                    MusicFolder.WaitFor(() => host.Current == "iTunes Playing So What");
                    server.Stop();
                }
                finally
                {
                    // The host's manager is disposed before the domain unloads, whether or not the
                    // assertions passed.
                    host.Dispose();
                    AppDomain.Unload(domain);
                }
            }
        }

        [Fact]
        public void CityComesFromASearchResultAndPointsAtItsForecast()
        {
            var search = new XmlDocument();
            search.LoadXml("<search ver=\"3.0\"><loc id=\"EZXX0012\" type=\"1\">Prague, Czech Republic</loc></search>");
            var city = new City(search.DocumentElement.FirstChild);
            Assert.Equal("Prague, Czech Republic", city.ToString());
            Assert.Equal("EZXX0012", city.Code);
            // The flag picks the unit parameter, with true giving u=c and false u=f; the location
            // code goes into the address unchanged.
            Assert.Equal("http://weather.yahooapis.com/forecastrss?p=EZXX0012&u=c", city.GetXmlUrl(true).ToString());
            Assert.EndsWith("&u=f", city.GetXmlUrl(false).ToString());
        }

        [Fact]
        public void WeatherInfoReadsTheConditionAndTheForecast()
        {
            var weather = new WeatherInfo(
                "<rss version=\"2.0\" xmlns:yweather=\"http://xml.weather.yahoo.com/ns/rss/1.0\"><channel><item>" +
                "<yweather:condition text=\"Light Snow\" code=\"14\" temp=\"-3\" date=\"Mon, 10 Dec 2012 3:00 pm CET\"/>" +
                "<yweather:forecast day=\"Mon\" date=\"10 Dec 2012\" low=\"-6\" high=\"-1\" text=\"Snow\" code=\"16\"/>" +
                "<yweather:forecast day=\"Tue\" date=\"11 Dec 2012\" low=\"-2\" high=\"4\" text=\"Cloudy\" code=\"26\"/>" +
                "</item></channel></rss>");
            // The current temperature keeps its minus sign. Forecast temperatures are each day's
            // high, with a sign added to positive values: high -1 stays "-1" and high 4 becomes
            // "+4".
            Assert.Equal("-3", weather.ReadableTemperature);
            Assert.Equal("Light Snow", weather.Current.Text);
            Assert.Equal(14, weather.Current.Code);
            Assert.Equal(new[] { "-1", "+4" }, weather.WeatherItems.Select(item => item.ReadableTemperature));
            // Date is parsed from the forecast's date attribute, and Code from its numeric code
            // attribute.
            Assert.Equal(new DateTime(2012, 12, 11), weather.WeatherItems[1].Date);
            Assert.Equal(26, weather.WeatherItems[1].Code);
        }
    }
}
