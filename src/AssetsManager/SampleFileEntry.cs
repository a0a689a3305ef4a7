/*
 * Holds the data for one sample file: its path, format, sample name, a predefined duration and an
 * associated FileAsset, with no logic beyond getting and setting. The three-argument constructor
 * fills the path, format and name. The duration then stays 0 and the FileAsset stays null until
 * they are set.
 */
namespace SelleVan.AssetsManager
{
    using System;

    using SelleVan.Common;

    internal sealed class SampleFileEntry
    {
        public String FilePath
        {
            get { return this._filePath; }
            set { this._filePath = value; }
        }

        public AssetFormat Format
        {
            get { return this._format; }
            set { this._format = value; }
        }

        public String SampleName
        {
            get { return this._sampleName; }
            set { this._sampleName = value; }
        }

        public long PredefinedDuration
        {
            get { return this._duration; }
            set { this._duration = value; }
        }

        /// <summary>
        /// Unlike the other properties, this one is internal, so it is only visible inside this
        /// assembly.
        /// </summary>
        internal FileAsset fileAsset
        {
            get { return this._fileAsset; }
            set { this._fileAsset = value; }
        }

        public SampleFileEntry(string filePath, AssetFormat format, string sampleName)
        {
            this._filePath = filePath;
            this._format = format;
            this._sampleName = sampleName;
        }

        public SampleFileEntry()
        {
        }

        private String _filePath;
        private AssetFormat _format;
        private String _sampleName;
        private FileAsset _fileAsset;
        private long _duration;
    }
}
