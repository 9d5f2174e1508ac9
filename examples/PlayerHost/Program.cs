/*
 * Loads one music-player plug-in assembly from the path given as the only argument, creates the
 * first concrete IMusicPlayer class it finds and drives that player from the console. Every player
 * event is subscribed to before Connect is called, so events raised while connecting are printed
 * too. Each input line is then split into a command word and an optional integer and mapped onto
 * the player's methods and properties. This repeats until input ends or "quit" is typed, after
 * which the player is disconnected and disposed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MPlayer.Common;

namespace PlayerHost
{
    /// <summary>
    /// Does Front Display's part for a music-player plug-in: loads the plug-in DLL as MusicClientManager does,
    /// creates its player with the default constructor, connects it, prints its events and applies typed commands.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: PlayerHost.exe PLUGIN.dll");
                return 1;
            }

            var pluginFile = Path.GetFullPath(args[0]);
            // When the runtime cannot find a dependency of the plug-in, it is looked up by simple
            // name in the plug-in's own folder, so a reference to Foo resolves to Foo.dll beside
            // the plug-in. Returning null lets that load fail as it normally would.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                var path = Path.Combine(Path.GetDirectoryName(pluginFile), new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFile(path) : null;
            };
            // First throws InvalidOperationException if no concrete class implements IMusicPlayer,
            // and GetTypes throws ReflectionTypeLoadException if some types of the assembly cannot
            // be loaded.
            var type = Assembly.LoadFile(pluginFile).GetTypes()
                .First(t => t.IsClass && !t.IsAbstract && typeof(IMusicPlayer).IsAssignableFrom(t));
            // CreateInstance needs a public parameterless constructor, and the using block
            // disposes the player even when a command throws.
            using (var player = (IMusicPlayer)Activator.CreateInstance(type))
            {
                player.StateChanged += (s, e) => Console.WriteLine("state: {0}", e.State);
                player.SongChanged += (s, e) => Console.WriteLine("song: {0} {1}", e.Position, e.Song.FullName());
                player.TimeChanged += (s, e) => Console.WriteLine("time: {0}", e.Time.Formatted());
                player.VolumeChanged += (s, e) => Console.WriteLine("volume: {0}", e.Value);
                player.RandomChanged += (s, e) => Console.WriteLine("random: {0}", e.Value);
                player.RepeatChanged += (s, e) => Console.WriteLine("repeat: {0}", e.Value);
                player.PlaylistChanged += (s, e) => Console.WriteLine("playlist changed");
                player.ErrorRaised += (s, e) => Console.WriteLine("error: {0}", e.Error.Message);
                player.Connect();
                Console.WriteLine("{0} connected. Commands: play, pause, stop, next, prev, seek N, vol N, random 0|1, repeat 0|1, list, quit", player.Name);

                string line;
                // A null line means console input has ended, for example when redirected input
                // runs out, and it ends the loop just like quit.
                while ((line = Console.ReadLine()) != null && line != "quit")
                {
                    var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var number = 0;
                    // A second word must be an integer or the whole line is rejected. Without a
                    // second word, number stays 0, so "seek" alone seeks to 0 and "random" alone
                    // turns random off. Any words after the second are ignored.
                    if (words.Length > 1 && !int.TryParse(words[1], out number))
                    {
                        Console.WriteLine("unknown command: {0}", line);
                        continue;
                    }
                    switch (words.FirstOrDefault())
                    {
                        case "play": player.Play(); break;
                        case "pause": player.Pause(); break;
                        case "stop": player.Stop(); break;
                        case "next": player.Next(); break;
                        case "prev": player.Previous(); break;
                        case "seek": player.Seek(number); break;
                        case "vol": player.Volume = number; break;
                        // Only 1 turns the flag on, so "random 2" turns it off.
                        case "random": player.Random = number == 1; break;
                        case "repeat": player.Repeat = number == 1; break;
                        case "list":
                            var position = 0;
                            // A null Playlist is swapped for NullPlaylist.Instance rather than
                            // enumerated, which would throw.
                            foreach (var song in player.Playlist ?? NullPlaylist.Instance)
                            {
                                // The comparison reads position before the increment, so the star
                                // marks the zero-based index equal to CurrentSongPos. With
                                // CurrentSongPos 1, the second line starts "*1.".
                                Console.WriteLine("{0}{1}. {2} ({3})", position == player.CurrentSongPos ? "*" : " ", position++, song.FullName(), song.Time.Formatted());
                            }
                            break;
                        // A blank or all-space line yields no words, so FirstOrDefault gives null
                        // and the line is ignored.
                        case null: break;
                        default: Console.WriteLine("unknown command: {0}", line); break;
                    }
                }

                // This line is reached only when the loop ends normally; if a command throws, the
                // player is disposed without being disconnected.
                player.Disconnect();
            }

            return 0;
        }
    }
}
