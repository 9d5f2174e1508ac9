/*
 * Plays songs through MediaPortal's g_Player while an InformerPlugin runs, then reads back the
 * lines the stub window appended to a per-test file named by FRONT_DISPLAY_OUT. The constructor
 * points the variable into a fresh MusicFolder before starting the plugin, and Dispose stops the
 * plugin and the player, clears the variable and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using FrontDisplay.MediaInformer;
using MediaPortal.Player;
using Xunit;

namespace FrontDisplay.Tests
{
    /// <summary>The informer as MediaPortal runs it, telling stubs/user32's "Front Display" window (which writes to a file).</summary>
    public class InformerPluginTests : IDisposable
    {
        private readonly MusicFolder _folder = new MusicFolder();
        private readonly string _window;
        private readonly InformerPlugin _plugin = new InformerPlugin();

        public InformerPluginTests()
        {
            _window = Path.Combine(_folder.Path, "window.txt");
            Environment.SetEnvironmentVariable("FRONT_DISPLAY_OUT", _window);
            _plugin.Start();
        }

        public void Dispose()
        {
            _plugin.Stop();
            g_Player.Stop();
            Environment.SetEnvironmentVariable("FRONT_DISPLAY_OUT", null);
            _folder.Dispose();
        }

        private string[] Received()
        {
            // Returns no lines until the first message creates the file, so polling predicates can
            // run before anything arrives.
            return File.Exists(_window) ? File.ReadAllLines(_window) : new string[0];
        }

        [Fact]
        public void TellsTheFileItsPositionEachSecondAndZeroAtStop()
        {
            var file = Path.GetFullPath(MusicFolder.Time);
            Assert.True(g_Player.Play(file));
            // The wait is for a line with 2 as the first number, which the test name reads as the
            // position after two seconds of playback.
            MusicFolder.WaitFor(() => Received().Contains("WM_USER 2 59"));
            g_Player.Stop();
            _plugin.Stop();
            var received = Received();
            // The first two lines are sorted ordinally because the test does not depend on which
            // of the two messages is written first.
            Assert.Equal(new[] { "WM_COPYDATA " + file, "WM_USER 0 59" }, received.Take(2).OrderBy(line => line, StringComparer.Ordinal));
            Assert.Contains("WM_USER 1 59", received);
            // After both stops, the file must end with the song's name followed by two zero lines.
            Assert.Equal(new[] { "WM_COPYDATA " + file, "WM_USER 0 0", "WM_USER 0 0" }, received.Skip(received.Length - 3));
            // Waiting past one second and then finding no new lines shows that the once-a-second
            // messages ended with the stop.
            Thread.Sleep(1200);
            Assert.Equal(received.Length, Received().Length);
        }

        [Fact]
        public void TellsZeroDurationWhenTheSongEnds()
        {
            g_Player.Play(Path.GetFullPath(MusicFolder.Money));
            // Money is written only about two seconds long, so playback ends by itself; the wait
            // is for the second WM_COPYDATA line.
            MusicFolder.WaitFor(() => Received().Count(line => line.StartsWith("WM_COPYDATA")) == 2);
            Assert.Equal("WM_USER 0 0", Received().Last());
        }

        [Fact]
        public void SendsNothingWithoutTheFrontDisplayWindow()
        {
            // With the variable cleared before playback, the test expects no file at all, even
            // after more than a second of play.
            Environment.SetEnvironmentVariable("FRONT_DISPLAY_OUT", null);
            g_Player.Play(Path.GetFullPath(MusicFolder.Time));
            Thread.Sleep(1200);
            g_Player.Stop();
            Assert.Empty(Received());
        }
    }
}
