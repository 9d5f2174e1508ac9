/*
 * Console host: logs to the console and to a debug-level file listener, starts and connects the
 * player, and disposes it when Enter is pressed so its state is saved.
 */
using System;

namespace MPlayer.Core
{
    using Def.Log;

    public static class Program
    {
        public static void Main()
        {
            Logger.Listeners.Add(new ConsoleLogListener());
            Logger.Listeners.Add(new FileLogListener(LogLevel.Debug, "Logs", FileLogListener.FileNaming.ClassName));

            MusicPlayer player = new MusicPlayer();
            player.Connect();

            Logger.Debug("Started");
            Console.ReadLine();
            
            player.Dispose();
        }
    }
}
