/*
 * Keeps the song list, the active playlist, the named playlists and the list of scanned folders
 * for one music root, and persists them together by serialization. UpdateSongInfo runs
 * DoReadSongInfo on a background thread. That thread refreshes the folder list, adds every file
 * under the root, reads tags through FmodTagReader for new or changed songs, drops files that are
 * gone or unreadable, saves, and raises DatabaseUpdated. Song and folder access is locked because
 * that thread writes while other callers read. Create either reloads a stored database for the
 * same root or starts an empty one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;

using Def.Log;

namespace MPlayer.Core.Database
{
    using Common;

    /// <summary>
    /// Members marked NonSerialized are not written out, so a reloaded database has no scan thread,
    /// a cleared change flag and no DatabaseUpdated subscribers.
    /// </summary>
    [Serializable]
    public class MusicDatabase
    {
        /// <summary>
        /// Create compares this against the requested root to decide whether a stored database can
        /// be reused.
        /// </summary>
        private readonly string _rootDirectory;
        private SongCollection _songs;
        private IPlaylist _playlist;
        private PlaylistCollection _playlists;

        private DirectoryCollection _directories;

        [NonSerialized]
        private Thread _readSongInfoThread;

        [NonSerialized]
        private bool _isChanged;

        [NonSerialized]
        public EventHandler DatabaseUpdated;

        public MusicDatabase()
        {
            Initialize();
        }

        public MusicDatabase(string rootDirectory)
        {
            _rootDirectory = rootDirectory;
            Initialize();
        }

        /// <summary>
        /// Each collection receives this database as its owner; the parameterless constructor
        /// reaches here with _rootDirectory still null.
        /// </summary>
        private void Initialize()
        {
            _songs = new SongCollection(this);
            _playlist = new Playlist(this);
            _playlists = new PlaylistCollection(this);

            _directories = new DirectoryCollection();
        }

        /// <summary>
        /// Unknown names return without change; otherwise the song is taken out of the active
        /// playlist and every named playlist before it leaves the collection.
        /// </summary>
        public void Remove(string fileName)
        {
            if (!_songs.Contains(fileName))
                return;

            ISong song = _songs[fileName];
            _playlist.Remove(song);
            _playlists.RemoveSong(song);

            lock (_songs)
                _songs.Remove(fileName);
        }

        public ICollection<ISong> Songs
        {
            // Returns a copy taken under the lock, so a caller can enumerate it while the scan
            // thread adds or removes songs; DoReadSongInfo relies on this when it calls Remove
            // inside its loop.
            get { lock (_songs) return _songs.ToList().AsReadOnly(); }
        }

        public IPlaylist Playlist
        {
            get { return _playlist; }
        }

        internal IPlaylistCollection Playlists
        {
            get { return _playlists; }
        }

        public string RootDirectory
        {
            get { return _rootDirectory; }
        }

        public ICollection<string> Directories
        {
            get { lock (_directories) return _directories.ToArray(); }
        }

        public int GetSongId(ISong song)
        {
            lock (_songs)
                return _songs.GetSongId(song);
        }

        /// <summary>
        /// Unknown file names give NullSong.Instance rather than null.
        /// </summary>
        public ISong GetSong(string fileName)
        {
            lock (_songs)
                if (_songs.Contains(fileName))
                    return _songs[fileName];

            return NullSong.Instance;
        }

        public void Add(string fileName)
        {
            // the scan adds songs while the player and its MPD clients read them
            lock (_songs)
                _songs.Add(fileName);
        }

        #region Song Info process

        /// <summary>
        /// Only one scan runs at a time: a call while the thread is alive returns at once.
        /// </summary>
        public void UpdateSongInfo()
        {
            if (_readSongInfoThread != null && _readSongInfoThread.IsAlive)
                return;

            _readSongInfoThread = new Thread(DoReadSongInfo);
            _readSongInfoThread.Start();
        }

        private void DoReadSongInfo()
        {
            Logger.Debug(string.Format("Searching directory '{0}' for changes.", this.RootDirectory));
            lock (_directories)
                _directories.Update();
            // Files are added before tags are read, so the snapshot taken by Songs below already
            // includes newly found files.
            InitializeDirs(_rootDirectory);

            Logger.Debug("Reading of song info started");
            using (var reader = new FmodTagReader())
            {
                foreach (Song song in Songs)
                {
                    if (!File.Exists(song.FileName))
                    {
                        Remove(song.FileName);
                        continue;
                    }

                    // A song is re-read when it was never initialized or its file was written
                    // after DateModified. DateModified is set to the read time, so a file written
                    // at 10:00 and read at 10:05 is skipped by later scans until it is written
                    // again.
                    if (!song.Initialized || File.GetLastWriteTime(song.FileName) > song.DateModified)
                    {
                        _isChanged = true;

                        try
                        {
                            Logger.Debug(song.FileName);

                            reader.OpenFile(song.FileName);
                            song.Initialize(reader.Sound.SongInfo);
                            song.DateModified = DateTime.Now;
                        }
                        catch (FmodException ex)
                        {
                            // Only FmodException is caught here; a file FMOD cannot open is
                            // dropped from the database and its playlists.
                            Logger.Error(ex);

                            Remove(song.FileName);
                        }
                    }
                }
            }
            // Saves after every scan, whether or not any song changed.
            Save();

            // Clearing the field lets the next UpdateSongInfo start a fresh thread.
            _readSongInfoThread = null;

            DatabaseUpdated.Fire(this);

            Logger.Debug("Reading of song info completed");
        }

        /// <summary>
        /// Добавляет в базу все файлы из заданной директории
        /// и всех её поддиректорий.
        /// </summary>
        /// <param name="directory">Путь к папке.</param>
        private void InitializeDirs(string directory)
        {
            // Depth-first walk: a folder's own files are added before its subfolders are visited,
            // and each visited folder is recorded in _directories.
            string[] files = System.IO.Directory.GetFiles(directory);
            lock (_directories)
                _directories.Add(directory);

            foreach (var file in files)
                Add(file.NormalizePath());

            string[] subDirs = System.IO.Directory.GetDirectories(directory);
            
            foreach (string subDir in subDirs)
                InitializeDirs(subDir);
        }

        #endregion

        #region Serialize methods
        public void Save()
        {
            // Writes to the configured DatabaseFile; the databaseFile argument of Create is only
            // used for reading.
            Def.IOFile.Serialize(this, Configuration.GetConfig().DatabaseFile);
            _isChanged = false;
        }

        /// <summary>
        /// A missing file, unreadable data or a bad path argument all fall back silently to a new
        /// empty database, as does a stored database whose RootDirectory differs from rootDirectory
        /// as passed.
        /// </summary>
        public static MusicDatabase Create(string rootDirectory, string databaseFile)
        {
            MusicDatabase database = null;

            try
            {
                database = Def.IOFile.Deserialize<MusicDatabase>(databaseFile);
            }
            catch (FileNotFoundException)
            { }
            catch (SerializationException)
            { }
            catch (ArgumentException)
            { }

            if (database == null || database.RootDirectory != rootDirectory)
            {
                database = new MusicDatabase(rootDirectory.NormalizePath());
            }

            return database;
        }

        #endregion

        public void StopReadSongInfoProcess()
        {
            if (_readSongInfoThread != null)
            {
                _readSongInfoThread.Abort();
                _readSongInfoThread = null;
            }
        }

        ~MusicDatabase()
        {
            StopReadSongInfoProcess();
        }

        private string GetPlaylistFileName(string playlistName)
        {
            // For root C:\Music and name rock this gives C:\Music\rock.m3u.
            return Path.Combine(_rootDirectory, playlistName + ".m3u");
        }

        public void LoadPlaylist(string playlistName)
        {
            // The active playlist becomes the stored object itself, so later edits change the
            // named playlist; a name that yields null gives NullPlaylist.Instance.
            _playlist = _playlists[playlistName] ?? NullPlaylist.Instance;
        }

        public void SavePlaylist(string playlistName)
        {
            // An unknown name stores the active playlist object itself under that name; a known
            // one keeps its own object and has its contents replaced by the active list's songs.
            IPlaylist playlist = _playlists[playlistName];

            if (playlist == null)
                _playlists.Add(playlistName, _playlist);
            else
            {
                playlist.Clear();
                playlist.AddRange(_playlist);
            }
        }

        public void DeletePlaylist(string playlistName)
        {
            _playlists.Remove(playlistName);
        }

        public void SetActivePlaylist(string playlistName)
        {
            // Copies contents into the existing active playlist object instead of swapping it, so
            // handlers attached to that object stay attached; an unknown name changes nothing.
            IPlaylist playlist = _playlists[playlistName];

            if (playlist != null)
            {
                _playlist.Clear();
                _playlist.AddRange(playlist);
            }
        }
    }
}
