using SelleVan.Assets.Interface;
using SelleVan.AssetsManager.Frame;
using SelleVan.AssetsManager.Serialization;
using SelleVan.Common;
using SelleVan.Utilities.Logging;
using SelleVan.Utilities.UndoRedo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SelleVan.AssetsManager
{
    public abstract class FileAsset : Asset
    {
        #region public member

        /// <summary>
        /// full file name of asset
        /// </summary>
        public string FullName
        {
            get { return _fullname; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    FileInfo info = new FileInfo(value);
                    _fullname = value;
                    this._name = info.Name;
                    this._size = info.Exists ? info.Length : 0;
                    this._creationTime = info.CreationTimeUtc;
                    this._lastWriteTime = info.LastWriteTimeUtc;
                    this.NotifyPropertyChanged(nameof(FullName));
                    OnFileChanged();
                }
            }
        }

        /// <summary>
        /// file size of asset source file
        /// </summary>
        public long Size
        {
            get { return _size; }
            internal set
            {
                if (_size != value)
                {
                    _size = value;
                    NotifyPropertyChanged(nameof(Size));
                }
            }
        }

        public DateTime CreationTime
        {
            get { return _creationTime; }
            internal set
            {
                if (_creationTime != value)
                {
                    _creationTime = value;
                    NotifyPropertyChanged(nameof(CreationTime));
                }
            }
        }

        public DateTime LastWriteTime
        {
            get { return _lastWriteTime; }
            internal set
            {
                if (_lastWriteTime != value)
                {
                    _lastWriteTime = value;
                    NotifyPropertyChanged(nameof(LastWriteTime));
                }
            }
        }

        public DateTime ImportTime
        {
            get { return _importTime; }
            internal set
            {
                if (_importTime != value)
                {
                    _importTime = value;
                    NotifyPropertyChanged(nameof(ImportTime));
                }
            }
        }

        public LabelType Label2
        {
            get { return _label2; }
            set
            {
                if (_label2 != value)
                {
                    ObjectUndoUnit.SetProperty(this, nameof(Label2), _label2, value);
                    _label2 = value;
                    NotifyPropertyChanged(nameof(Label2));
                }
            }
        }

        /// <summary>
        /// asset duration
        /// </summary>
        public virtual long Duration
        {
            get { return _duration; }
            set
            {
                if (_duration != value)
                {
                    _duration = value;
                    NotifyPropertyChanged(nameof(Duration));
                }
            }
        }

        /// <summary>
        /// indicate weather this asset file is sample asset
        /// </summary>
        public bool IsSampleFile
        {
            get { return _isSampleFile; }
            internal set
            {
                if (_isSampleFile != value)
                {
                    _isSampleFile = value;
                }
            }
        }

        /// <summary>
        /// indicate whether the file existes.
        /// </summary>
        public bool IsSourceFileExist
        {
            get { return _isSourceFileExist; }
            private set
            {
                if (_isSourceFileExist != value)
                {
                    _isSourceFileExist = value;
                    NotifyPropertyChanged(nameof(IsSourceFileExist));
                }
            }
        }

        public VMDMimeType MimeType
        {
            get { return _mimeType == null ? VMDMimeType.FromString(string.Empty) : _mimeType; }
            set { _mimeType = value; }
        }

        #endregion

        public const int ThumbnailWidth = 160;
        public const int ThumbnailHeight = 120;

        #region constructor
        protected FileAsset(MediaTypes type, string fileName)
            : base(type)
        {
            FullName = fileName;
            _importTime = DateTime.Now;
        }

        /// <summary>
        /// internal constructor for clone method
        /// </summary>
        /// <param name="fileAsset">file asset need to be cloned</param>
        protected FileAsset(FileAsset fileAsset)
            : base(fileAsset)
        {
            if (fileAsset == null)
            {
                throw new ArgumentNullException(nameof(fileAsset));
            }

            _creationTime = fileAsset._creationTime;
            _duration = fileAsset._duration;
            _fullname = fileAsset._fullname;
            _isSampleFile = fileAsset._isSampleFile;
            _isSourceFileExist = fileAsset._isSourceFileExist;
            _size = fileAsset._size;
            _label = fileAsset._label;
            _label2 = fileAsset._label2;
            _lastWriteTime = fileAsset._lastWriteTime;
            _mimeType = fileAsset._mimeType;
            if (fileAsset._importTime == DateTime.MinValue)
            {
                _importTime = DateTime.Now;
            }
            else
            {
                _importTime = fileAsset._importTime;
            }
        }
        #endregion

        #region internal methods
        /// <summary>
        /// Fill XMLFile with asset's info
        /// </summary>
        internal virtual MediaFile CloneToXMLFile()
        {
            MediaFile xmlFile = new MediaFile();
            CloneToXMLFile(xmlFile);
            return xmlFile;
        }

        /// <summary>
        /// Fill XMLFile with asset's info
        /// </summary>
        internal virtual void CloneToXMLFile(MediaFile xmlFile)
        {
            xmlFile.Name = Name;
            xmlFile.Label2 = Label2;
            xmlFile.FullName = SingletonObject<PackageManager>.Instance.GetPackageFullName(FullName);

            string checksum = CheckSum; //use lazy load calculation

            //only refresh checksum if this is not in a package
            if (xmlFile.FullName != null && !xmlFile.FullName.Equals(FullName))
            {
                // If xmlFile.FullName is null, it means current asset is part of a theme that isn't in use anymore. Don't create checksum for it.

                // Otherwise, we calculated checksum now when saving. NOTE, if the file is changed, or the checksum is empty in last save (and may remain empty now). we will create checksum now to speedup startup as well as before. 
                checksum = AssetHelper.GetFileAssetCheckSum(xmlFile.FullName);
            }
            xmlFile.CheckSum = checksum;
            xmlFile.IsSampleFile = IsSampleFile;
            xmlFile.ImportTime = ImportTime;
        }

        /// <summary>
        /// use xmlfile to initialize asset's property
        /// </summary>
        /// <param name="xmlFile">temple media file where asset's info can retrived from</param>
        internal virtual void CloneFromXMLFile(MediaFile xmlFile)
        {
            Name = xmlFile.Name;
            Label2 = xmlFile.Label2;
            IsSampleFile = xmlFile.IsSampleFile;
            if (xmlFile.ImportTime == DateTime.MinValue)
            {
                ImportTime = DateTime.Now;
            }
            else
            {
                ImportTime = xmlFile.ImportTime;
            }
        }

        /// <summary>
        /// update information of this asset if CurrentFileName changed
        /// </summary>
        public virtual void OnFileChanged()
        {
            if (string.IsNullOrEmpty(_fullname))
            {
                IsSourceFileExist = false;
                return;
            }

            IsSourceFileExist = File.Exists(_fullname);
        }

        /// <summary>
        /// relink source file path of asset. Only operate to source file.
        /// </summary>
        /// <param name="newPath">New file path of source file.</param>
        public virtual void ReLinkSourceFile(string newPath)
        {
            FileWatcher.Instance.UnRegister(FullName);
            FullName = newPath;
            OnFileChanged();
            FileWatcher.Instance.Register(FullName);
        }

        #endregion

        #region Methods for tag

        /// <summary>
        /// get tags associated to this file
        /// if no tag assocaited, create tags from file type and register to ini.
        /// </summary>
        /// <returns></returns>
        public virtual IList<string> RetriveTags()
        {
            // Vision needs to check the sample file changes. This is a weird place to do it, but since
            // the tags are already parsed in the user asset file we can reuse this method.
            if (IsSampleFile)
            {
                CategoryManager.Instance.SampleFileProvider.RetriveTags(_fullname, MediaType);
            }
            return TagManager.GetTagsForFile(_fullname);
        }

        /// <summary>
        /// add tags for current file asset.
        /// </summary>
        /// <param name="tags"></param>
        /// <returns></returns>
        public virtual bool AddTags(IList<string> tags)
        {
            return TagManager.AddTagsToFile(_fullname, tags);
        }

        /// <summary>
        /// remove tags for current file asset.
        /// </summary>
        /// <param name="tags"></param>
        /// <returns></returns>
        public virtual bool RemoveTags(IList<string> tags)
        {
            return TagManager.RemoveTagsFromFile(_fullname, tags);
        }
        #endregion

        #region thumbnail
        internal virtual void LoadThumbnail()
        {

        }
        protected virtual void OnRetrieveCompleted(object sender, EventArgs e)
        {
            AssetFrame frame = sender as AssetFrame;

            if (frame != null)
            {
                frame.RetrieveCompleted -= OnRetrieveCompleted;
                frame.RetrieveFailed -= OnRetrieveFailed;
            }

            // set thumbnail source
            if (frame != null && frame.FrameSource != null && Application.Current != null)
            {
                Application.Current.Dispatcher.TryBeginInvoke(new Action(() =>
                {
                    if (AssetID.MediaAsset != null)
                    {
                        int rotationDegrees = (int)AssetID.MediaAsset.Rotation;
                        if (rotationDegrees == 90)
                        {
                            frame.FrameSource.ImageRotation = Rotation.Rotate90;
                        }
                        else if (rotationDegrees == 180)
                        {
                            frame.FrameSource.ImageRotation = Rotation.Rotate180;
                        }
                        else if (rotationDegrees == 270)
                        {
                            frame.FrameSource.ImageRotation = Rotation.Rotate270;
                        }
                    }

                    ThumbnailSource = frame.FrameSource;
                }));
            }
        }

        protected virtual void OnRetrieveFailed(object sender, EventArgs e)
        {
            AssetFrame frame = sender as AssetFrame;
            if (frame != null)
            {
                frame.RetrieveCompleted -= OnRetrieveCompleted;
                frame.RetrieveFailed -= OnRetrieveFailed;
            }
        }
        #endregion

        #region private member

        protected string _fullname;
        protected long _size;
        protected DateTime _creationTime;
        protected DateTime _lastWriteTime;
        protected Color _label;
        protected LabelType _label2;
        protected bool _isSampleFile;
        // Import time of this file.
        protected DateTime _importTime;

        protected long _duration = -1;
        private bool _isSourceFileExist = true;

        protected VMDMimeType _mimeType;
        #endregion
    }

}
