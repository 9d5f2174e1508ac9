using System;
using System.Threading;
using FrontDisplay.MediaInformer;
using MediaPortal.Player;

namespace MediaPortalHost
{
    /// <summary>
    /// Does MediaPortal's part for the Front Display informer: starts the plug-in, plays a music file
    /// for a few seconds, stops it and stops the plug-in.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: MediaPortalHost.exe MUSICFILE [SECONDS]");
                return 1;
            }

            var plugin = new InformerPlugin();
            Console.WriteLine("{0} ({1})", plugin.PluginName(), plugin.Description());
            plugin.Start();
            if (!g_Player.Play(args[0]))
            {
                Console.WriteLine("cannot play {0}", args[0]);
                return 1;
            }

            Console.WriteLine("playing {0} ({1:0} s)", args[0], g_Player.Duration);
            Thread.Sleep(TimeSpan.FromSeconds(args.Length > 1 ? int.Parse(args[1]) : 3.5));
            g_Player.Stop();
            plugin.Stop();
            Console.WriteLine("stopped");
            return 0;
        }
    }
}
