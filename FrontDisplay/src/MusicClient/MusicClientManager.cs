/*
 * Loads music player plug-ins from DLLs in a Plugins folder and keeps track of which one is
 * current. The constructor creates every concrete IMusicPlayer type it finds, passes each to
 * InitializePlayer, and stores them in load order. Connect starts each player's connection on a
 * pool thread, and the first one that connects in a known state replaces the null player as
 * current. From then on, state change events move the current player to whichever one is playing
 * or fall back when it stops. Only the current player's states are passed on through
 * OnStateChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MPlayer.Common;
using System.Reflection;
using Def.Log;
using System.IO;

namespace FrontDisplay.Music
{
    public class MusicClientManager : BaseMusicPlayerManager
    {
        private readonly List<IMusicPlayer> _players = new List<IMusicPlayer>();
        private const string PluginsDir = "Plugins";

        public MusicClientManager()
        {
            // The resolver is attached only while plug-ins load, so dependencies of plug-in DLLs
            // can be found in the same folder; finally detaches it even if loading throws.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainAssemblyResolve;
            try
            {
                var pluginsPath = Utility.MapPath(PluginsDir);
                if (Directory.Exists(pluginsPath))
                {
                    foreach (var pluginFile in Directory.GetFiles(pluginsPath, "*.dll"))
                    {
                        Logger.Debug(String.Format("Searching for plugins in '{0}'.", pluginFile));
                        try
                        {
                            // Files that are not .NET assemblies throw BadImageFormatException and
                            // are skipped silently; any other failure is logged.
                            var assembly = Assembly.LoadFile(pluginFile);
                            // Each matching type needs a public parameterless constructor. If one
                            // type fails, the remaining types in that DLL are skipped, but players
                            // already added from it stay in the list.
                            var plugins = assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(IMusicPlayer).IsAssignableFrom(t));
                            foreach (var plugin in plugins)
                            {
                                Logger.Debug(String.Format("Initializing plugin '{0}'.", plugin));
                                var player = (IMusicPlayer)Activator.CreateInstance(plugin);
                                InitializePlayer(player);
                                _players.Add(player);
                            }
                        }
                        catch (BadImageFormatException)
                        {

                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    }
                }
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomainAssemblyResolve;
            }
        }

        private static Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Logger.Debug("Loading assembly '" + args.Name + "'");
            var pluginsPath = Utility.MapPath(PluginsDir);
            if (Directory.Exists(pluginsPath))
            {
                var path = pluginsPath + args.Name.Substring(0, args.Name.IndexOf(",")) + ".dll";
                if (File.Exists(path))
                {
                    var assembly = Assembly.LoadFile(path);
                    Logger.Debug("Assembly '" + args.Name + "' loaded.");
                    return assembly;
                }
            }
            // Null lets the runtime report the load failure in the usual way.
            return null;
        }

        protected override void PlayerStateChanged(object sender, PlayerStateEventArgs e)
        {
            var player = sender as IMusicPlayer;
            if (player == null) return;

            // Kept so a switch of current player can be detected after both rules below.
            var oldPlayer = _player;
            if (e.State == PlayerState.Playing)
            {
                _player = player;
            }

            // Any player stopping or going unknown triggers a new choice. For example, if A is
            // current and stops while B is playing, B becomes current.
            if (e.State == PlayerState.Stopped || e.State == PlayerState.Unknown)
            {
                _player = GetActivePlayer();
            }

            if (oldPlayer != _player)
            {
                OnCurrentPlayerChanged();
            }

            // Events from players other than the current one are dropped after the switch check.
            if (sender != _player) return;

            OnStateChanged(e.State);
        }

        /// <summary>
        /// Chooses in this order: the first playing player in load order, then the current player
        /// if its state is known, then the first player with a known state, and otherwise the
        /// current player unchanged.
        /// </summary>
        private IMusicPlayer GetActivePlayer()
        {
            foreach (var player in _players)
            {
                if (player.State == PlayerState.Playing)
                {
                    return player;
                }
            }

            if (_player.State != PlayerState.Unknown)
            {
                return _player;
            }

            foreach (var player in _players)
            {
                if (player.State != PlayerState.Unknown)
                {
                    return player;
                }
            }

            return _player;
        }

        /// <summary>
        /// Runs on a pool thread; exceptions are logged and swallowed so one failing plug-in does
        /// not stop the others.
        /// </summary>
        private void ConnectPlayer(IMusicPlayer player)
        {
            try
            {
                player.Connect();
                lock (_players) // plug-ins connect at once, on pool threads
                {
                    // Only the first player to connect in a known state replaces the null player;
                    // players that connect later leave the choice as it is.
                    if (_player == NullMusicPlayer.Instance && player.State != PlayerState.Unknown)
                    {
                        _player = player;
                        OnCurrentPlayerChanged();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public override void Connect()
        {
            foreach (var musicPlayerClient in _players)
            {
                // BeginInvoke queues the call on the thread pool and returns at once, so Connect
                // does not wait for any player.
                new Action(() => ConnectPlayer(musicPlayerClient)).BeginInvoke(null, null);
            }
        }

        public override void Disconnect()
        {
            // Unlike Connect, this runs in sequence on the caller's thread, and an exception from
            // one player stops the loop.
            foreach (var musicPlayerClient in _players)
            {
                musicPlayerClient.Disconnect();
            }
        }

        public override void Dispose()
        {
            foreach (var musicPlayerClient in _players)
            {
                musicPlayerClient.Dispose();
            }
        }

        public int Count { get { return _players.Count; } }

        public IEnumerable<IMusicPlayer> Players { get { return _players; } }
    }
}
