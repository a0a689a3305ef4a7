/*
 * Carries one file-system change to event handlers: the kind of change plus its old and new paths,
 * set once by the constructor and read-only afterwards.
 */
using System;
using System.IO;

namespace SelleVan.AssetsManager
{
    public class FileChangedEventArgs : System.EventArgs
    {
        public FileChangedEventArgs(WatcherChangeTypes changeType, string oldFilePath, string newFilePath)
        {
            ChangeType = changeType;
            OldFilePath = oldFilePath;
            NewFilePath = newFilePath;
        }

        public WatcherChangeTypes ChangeType { get; private set; }

        public string OldFilePath { get; private set; }

        public string NewFilePath { get; private set; }
    }
}
