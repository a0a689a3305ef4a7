/*
 * Keeps one process-wide registry of asset files to watch. It counts how often each path is
 * registered and shares one FileSystemWatcher per folder among the registered files in it. Both
 * tables ignore case and are guarded by one lock. Raw watcher events, which arrive on the
 * watcher's threads, are checked against the registered paths and re-raised as FileChanged outside
 * the lock.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Watches the files of the registered assets and tells when one is changed, created, deleted or renamed.
    /// </summary>
    public sealed class FileWatcher
    {
        private static readonly FileWatcher _instance = new FileWatcher();

        private readonly object _lockObject = new object();
        /// <summary>
        /// Registration count per full path; a path leaves the table when its count would drop to
        /// zero.
        /// </summary>
        private readonly Dictionary<string, int> _files = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// One watcher per folder; it exists only while some registered file lies directly in that
        /// folder.
        /// </summary>
        private readonly Dictionary<string, FileSystemWatcher> _watchers = new Dictionary<string, FileSystemWatcher>(StringComparer.OrdinalIgnoreCase);

        private FileWatcher()
        {
        }

        public static FileWatcher Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Raised when a registered file is changed, created, deleted or renamed.
        /// </summary>
        public event FileChangedHandler FileChanged;

        /// <summary>
        /// Starts watching the file. A file registered several times is watched until it is unregistered as often.
        /// </summary>
        public void Register(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
            {
                return;
            }

            lock (_lockObject)
            {
                int count;
                // An unknown path leaves count at zero, so the first registration stores one.
                _files.TryGetValue(fullName, out count);
                _files[fullName] = count + 1;

                string folder = Path.GetDirectoryName(fullName);
                // The count is kept even when no watcher is made, such as for a folder that does
                // not exist yet; a later Register of a file in that folder can still create the
                // watcher.
                if (string.IsNullOrEmpty(folder) || _watchers.ContainsKey(folder) || !Directory.Exists(folder))
                {
                    return;
                }

                FileSystemWatcher watcher = new FileSystemWatcher(folder);
                watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size;
                watcher.Changed += OnFileSystemChanged;
                watcher.Created += OnFileSystemChanged;
                watcher.Deleted += OnFileSystemChanged;
                watcher.Renamed += OnFileSystemRenamed;
                watcher.EnableRaisingEvents = true;
                _watchers.Add(folder, watcher);
            }
        }

        /// <summary>
        /// Stops watching the file.
        /// </summary>
        public void UnRegister(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
            {
                return;
            }

            lock (_lockObject)
            {
                int count;
                if (!_files.TryGetValue(fullName, out count))
                {
                    return;
                }

                // Example: a file registered twice goes from two to one here and keeps its
                // watcher.
                if (count > 1)
                {
                    _files[fullName] = count - 1;
                    return;
                }

                _files.Remove(fullName);

                string folder = Path.GetDirectoryName(fullName);
                FileSystemWatcher watcher;
                if (string.IsNullOrEmpty(folder) || !_watchers.TryGetValue(folder, out watcher))
                {
                    return;
                }

                // The watcher stays while any other registered file lies directly in the same
                // folder.
                foreach (string file in _files.Keys)
                {
                    if (string.Equals(Path.GetDirectoryName(file), folder, StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                }

                _watchers.Remove(folder);
                // Raising is turned off before disposal so that no further events come from this
                // watcher.
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
            }
        }

        private bool IsRegistered(string fullName)
        {
            lock (_lockObject)
            {
                return _files.ContainsKey(fullName);
            }
        }

        private void OnFileSystemChanged(object sender, FileSystemEventArgs e)
        {
            if (IsRegistered(e.FullPath))
            {
                RaiseFileChanged(new FileChangedEventArgs(e.ChangeType, e.FullPath, e.FullPath));
            }
        }

        private void OnFileSystemRenamed(object sender, RenamedEventArgs e)
        {
            // A rename counts when either the old or the new path is registered, and both paths
            // are passed on.
            if (IsRegistered(e.OldFullPath) || IsRegistered(e.FullPath))
            {
                RaiseFileChanged(new FileChangedEventArgs(e.ChangeType, e.OldFullPath, e.FullPath));
            }
        }

        private void RaiseFileChanged(FileChangedEventArgs e)
        {
            // Copying the delegate first avoids a null call if the last handler unsubscribes
            // between the check and the call.
            FileChangedHandler handler = FileChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
