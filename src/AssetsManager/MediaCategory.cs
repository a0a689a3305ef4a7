/*
 * Keeps a library's media in four editable groups (video, image, audio with music, and a combined
 * group holding every type), all sharing the undo history of the editing item selected by the edit
 * id. Assets arrive on several paths: add requests passed to MediaAssetManager, whose progress
 * callbacks insert new assets on the UI dispatcher; a BackgroundWorker that drains queued
 * deserialization tasks built from saved group lists; and sample music plus favorites added once
 * the library has loaded. Favorites are matched against FavoriteHelper's records, and favorite
 * files not yet present are looked up on the asset dispatcher, then added on the UI dispatcher.
 * Dispose removes the subscriptions made by the constructor.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Windows.Threading;
using System.ComponentModel;

using SelleVan.Common;
using SelleVan.NVResources;
using SelleVan.Editing;
using SelleVan.Editing.Interface;
using SelleVan.Assets;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager.Serialization;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// MediaCategory. Contains Media Groups (Video, Image, Audio).
    /// </summary>
    public class MediaCategory : Category, IDisposable
    {
        /// <summary>
        /// One worker serves every DeserializeMediaFilesAsync call. It is started only when idle,
        /// and its DoWork loops until the task manager has no task left, so requests queued while
        /// it runs are picked up by the same run.
        /// </summary>
        private BackgroundWorker _deserializeMediaFiles;
        private bool _isSampleFileLoaded;
        /// <summary>
        /// Set by the constructor and compared against the template movie library in
        /// HandleContentLoaded; also passed to the task notifier so each notification names the
        /// library it came from.
        /// </summary>
        private LibraryId _libraryId = null;
        /// <summary>
        /// Key for EditingSolution.GetEditingItem; UndoHistory and AddSampleFiles resolve the
        /// editing item through it on every access.
        /// </summary>
        private int _editId = 0;

        /// <summary>
        /// Queue of pending deserialization tasks shared by DeserializeMediaFilesAsync, the
        /// worker's DoWork loop and the ProgressChanged handler, which marks the current task done.
        /// </summary>
        private DeserializeMediaTaskManager _deserializeManager;
        /// <summary>
        /// Receives progress and completion notifications for add requests made by this category,
        /// tagged with the library id and the request id.
        /// </summary>
        private AddMediaTaskNotifier _addMediaTaskNotifier;

        public SelleVan.Utilities.UndoRedo.History UndoHistory
        {
            get
            {
                // Looked up on every access rather than stored, so the result follows whatever
                // editing item the id currently maps to.
                return EditingSolution.GetEditingItem(_editId).History;
            }
        }

        internal AssetFormat AssetFormat { get; set; }

        #region Sample File Loading States

        public bool IsSampleFileLoaded
        {
            get { return _isSampleFileLoaded; }
            set { _isSampleFileLoaded = value; }
        }

        #endregion

        string _localPlaceholderPath = "";
        /// <summary>
        /// Search order used by the per-type lookups: video, then image, then audio. The audio
        /// entry is the single combined Audio|Music value used by the audio group, and the combined
        /// "all" group is left out, so these lookups skip movie wizard assets.
        /// </summary>
        MediaTypes[] _mediaTypes = new MediaTypes[] { MediaTypes.Video, MediaTypes.Image, MediaTypes.Audio | MediaTypes.Music };
        /// <summary>
        /// Paths whose favorite lookup is in progress. Comparison ignores case, so two paths
        /// differing only in letter case count as one. IDs are added on the calling thread and
        /// removed on the UI dispatcher, so every access is under a lock on the set.
        /// </summary>
        private readonly HashSet<string> _detectingFavorites = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public MediaCategory(LibraryId libraryId, int editId)
            : base(Strings.AssetsManagerMediaFileCategoryName, CategoryType.MediaFile)
        {
            _editId = editId;

            EditableGroup videoGroup = null;
            // The next three lines keep the executable's folder including its trailing backslash:
            // for a module at X:\Dir\app.exe, the last backslash is found and the result is
            // "X:\Dir\Effect\Placeholders\". With no backslash, index is -1, Substring(0, 0) is
            // empty and the path becomes relative.
            string modulefile = Process.GetCurrentProcess().MainModule.FileName;
            int index = modulefile.LastIndexOf(@"\");
            modulefile = modulefile.Substring(0, index + 1);
            _localPlaceholderPath = modulefile + @"Effect\Placeholders\";

            videoGroup = new EditableGroup(Strings.AssetsManagerVideoGroupName, MediaTypes.Video);
            // Each group receives the history reference once, here; it does not follow later
            // changes of the editing item.
            videoGroup.UndoHistory = this.UndoHistory;
            this.Groups.Add(videoGroup);

            EditableGroup imageGroup = new EditableGroup(Strings.AssetsManagerPictureGroupName, MediaTypes.Image);
            imageGroup.UndoHistory = this.UndoHistory;
            this.Groups.Add(imageGroup);

            EditableGroup audioGroup = new EditableGroup(Strings.AssetsManagerAudioGroupName, MediaTypes.Audio | MediaTypes.Music);
            audioGroup.UndoHistory = this.UndoHistory;
            this.Groups.Add(audioGroup);

            // The type of this group is the union of all four flags. GetMediaByID, CopyAssets and
            // AddMovieWizardAsset find it by that union, and DoWork recognizes movie wizard groups
            // in saved data by the same value.
            EditableGroup visibleAllGroup = new EditableGroup(Strings.AssetsManagerGroupAll, MediaTypes.Video | MediaTypes.Image | MediaTypes.Audio | MediaTypes.Music);
            visibleAllGroup.UndoHistory = this.UndoHistory;
            this.Groups.Add(visibleAllGroup);


            _libraryId = libraryId;
            _deserializeManager = new DeserializeMediaTaskManager();
            _addMediaTaskNotifier = new AddMediaTaskNotifier();
            // Both helpers start with one loaded flag, taken from CategoryManager's initialization
            // state; HandleContentLoaded later calls NotifyContentLoaded on each.
            _deserializeManager.ContentLoaded = _addMediaTaskNotifier.ContentLoaded = CategoryManager.Instance.IsInitialized;

            #region deserializeMediaFiles

            _deserializeMediaFiles = new BackgroundWorker();
            _deserializeMediaFiles.RunWorkerCompleted += deserializeMediaFiles_RunWorkerCompleted;
            _deserializeMediaFiles.DoWork += deserializeMediaFiles_DoWork;
            _deserializeMediaFiles.ProgressChanged += deserializeMediaFiles_ProgressChanged;
            // BackgroundWorker.ReportProgress throws InvalidOperationException unless this is
            // true, and DoWork reports progress for every restored asset.
            _deserializeMediaFiles.WorkerReportsProgress = true;

            #endregion

            // These three subscriptions are removed in Dispose. Until then the event sources hold
            // references to this category through the handlers.
            EditingSolution.GetEvent<Assets.Interface.LibraryLoadedEvent>().Subscribe(HandleContentLoaded);
            EditingSolution.GetEvent<Assets.Interface.MusicLoadedEvent>().Subscribe(HandleMusicLoaded);
            FileWatcher.Instance.FileChanged += OnMediaFileChanged;
        }

        /// <summary>
        /// Add one media asset, may be can undo.
        /// </summary>
        /// <param name="asset">FileAsset.</param>
        /// <param name="canUndo">Can undo or not.</param>
        private void AddMediaAsset(FileAsset asset, bool canUndo)
        {
            // With canUndo set and a history present, the add is bracketed by Start and Commit of
            // the history under one name; otherwise the asset is added with no bracket.
            if (canUndo && UndoHistory != null)
            {
                UndoHistory.Start("Add Asset");
                AddMediaAsset(asset);
                UndoHistory.Commit();
            }
            else
            {
                AddMediaAsset(asset);
            }
        }

        private void AddMediaFiles(Guid id, IDictionary<string, AddAVInfo> filesToAdd, bool canUndo, ProgressChangedEventHandler progressChanged, RunWorkerCompletedEventHandler progressCompleted)
        {
            // RequestSource lets the handlers below ignore callbacks for units that another
            // category created. They compare it by reference.
            var addingUint = new MediaFilesAddingUnit()
            {
                ID = id,
                FilesToAdd = filesToAdd,
                RequestCompleted = false,
                CanUndo = canUndo,
                RequestSource = this
            };

            // Caller handlers are attached before this category's own handlers, so for each event
            // they are invoked first.
            if (progressChanged != null) addingUint.OnProgressChanged += progressChanged;
            if (progressCompleted != null) addingUint.OnAddCompleted += progressCompleted;

            addingUint.OnProgressChanged += AddMediaFiles_OnProgressChanged;
            addingUint.OnAddCompleted += AddMediaFiles_OnAddCompleted;

            MediaAssetManager.Instant.AddMediaFilesAsync(addingUint);
        }

        /// <summary>
        /// Converts a plain path list into the dictionary form with no add info per path. A path
        /// listed twice makes Dictionary.Add throw ArgumentException before any request is made.
        /// </summary>
        private void AddMediaFiles(Guid id, IList<string> fileList, bool canUndo, ProgressChangedEventHandler progressChanged, RunWorkerCompletedEventHandler progressCompleted)
        {
            var dicFilesToAdd = new Dictionary<string, AddAVInfo>();

            foreach (var item in fileList)
            {
                dicFilesToAdd.Add(item, null);
            }

            AddMediaFiles(id, dicFilesToAdd, canUndo, progressChanged, progressCompleted);
        }

        /// <summary>
        /// Maps an asset's type to the type of the group that holds it. Video and Image map to
        /// themselves; Audio and Music both map to the combined Audio|Music value of the audio
        /// group. For example, Music becomes Audio|Music. Any other value is returned unchanged and
        /// usually matches no group.
        /// </summary>
        private MediaTypes AssetTypeToGroupType(MediaTypes type)
        {
            switch (type)
            {
                case MediaTypes.Video:
                case MediaTypes.Image:
                    return type;
                case MediaTypes.Audio:
                case MediaTypes.Music:
                    return MediaTypes.Audio | MediaTypes.Music;
            }

            return type;
        }

        #region Hander Loaded Event

        /// <summary>
        /// Runs on the library loaded event. When the current title's template movie uses this same
        /// library, it returns before adding anything and before notifying either helper.
        /// </summary>
        private void HandleContentLoaded(Assets.Interface.LibraryLoadedEventArgs args)
        {
            //In the template situation, when open app, then add all sample files.
            //If begin new movie style, the media also contain sample files, so won't add sample files again.
            //but that maybe input the library folder to program, so it must do an iteration.
            try
            {
                // Any exception while reading the title and template chain is caught and ignored,
                // and execution then falls through to add samples and favorites.
                if ((EditingSolution.Manager.CurrentTitle.TemplateMovie.Library != null) && (EditingSolution.Manager.CurrentTitle.TemplateMovie.Library.ID.Equals(_libraryId)))
                {
                    return;
                }
            }
            catch (Exception)
            {
            }

            AddSampleFiles();
            AddFavoriteFiles();
            // The helpers are told content has loaded only after sample and favorite adds have
            // been started; both of those adds queue work on the dispatcher and may not have run
            // yet.
            _deserializeManager.NotifyContentLoaded();
            _addMediaTaskNotifier.NotifyContentLoaded();
        }

        private void HandleMusicLoaded(Assets.Interface.MusicLoadedEventArgs args)
        {
            AddSampleMusics();
        }

        /// <summary>
        /// Each sample is cloned, so the audio group holds its own instances rather than the
        /// provider's. The adds are queued on the UI dispatcher, and false is passed to AddAsset. A
        /// null or empty list adds nothing.
        /// </summary>
        private void AddSampleMusics()
        {
            var musics = CategoryManager.Instance.SampleMusicProvider.MusicList;
            if (musics != null && musics.Count > 0)
            {
                var audioGroup = GetMediaGroupByType(MediaTypes.Audio | MediaTypes.Music) as EditableGroup;

                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        foreach (var music in musics)
                        {
                            audioGroup.AddAsset(music.Clone() as Asset, false);
                        }
                    }));
            }
        }

        /// <summary>
        /// Applies the editing item's movie settings to this category through the video format
        /// adapter when the item exists, then adds the sample music. The music is added even when
        /// no item is found.
        /// </summary>
        private void AddSampleFiles()
        {
            var item = EditingSolution.GetEditingItem(_editId);
            if (item != null)
                CategoryManager.Instance.VideoFormatAdapter.ApplyMovieSettingToCategory(this, item.Setting);

            AddSampleMusics();
        }

        #endregion

        #region Get Media Assets.

        /// <summary>
        /// Checks each top-level asset first, then, for AVFile entries, the inner clip and each sub
        /// clip in order. It returns the first match, skips null entries, and returns null when
        /// nothing matches.
        /// </summary>
        private Asset GetAssetFromGroup(StaticGroup group, AssetId assetId)
        {
            foreach (var asset in group.Assets)
            {
                if (asset == null) continue;

                if (asset.AssetID == assetId) return asset;

                var avFile = asset as AVFile;
                if (avFile != null)
                {
                    if (avFile.InnerClip.AssetID == assetId)
                        return avFile.InnerClip;

                    foreach (var clip in avFile.SubClips)
                    {
                        if (clip.AssetID == assetId) return clip;
                    }
                }
            }

            return null;
        }

        #endregion

        #region Operate Media Asset

        /// <summary>
        /// Does anything only if CategoryManager is already initialized. Otherwise the same two
        /// calls happen later, when HandleContentLoaded runs.
        /// </summary>
        public void Initialize()
        {
            //if sample files have been loaded, then append sample files.
            if (CategoryManager.Instance.IsInitialized)
            {
                AddSampleFiles();
                AddFavoriteFiles();
            }
        }


        /// <summary>
        /// Add favorite files from FavoriteFilesXML.
        /// </summary>
        public void AddFavoriteFiles()
        {
            // Queued at ApplicationIdle priority, so it runs after pending dispatcher work of
            // higher priority; the video, audio and picture groups are reconciled in that order.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    AddFavoriteVideoGroupFiles();
                    AddFavoriteAudioGroupFiles();
                    AddFavoritePictureGroupFiles();
                }));
        }


        /// <summary>
        /// Add a list of media files.
        /// </summary>
        /// <param name="filesToAdd">Media file list.</param>
        /// <param name="canUndo">Have to add to undo or not.</param>
        public void AddMediaFiles(Guid id, IDictionary<string, AddAVInfo> filesToAdd, bool canUndo)
        {
            // A null or empty dictionary returns without making any request.
            if (filesToAdd == null || filesToAdd.Count == 0) return;

            AddMediaFiles(id, filesToAdd, canUndo, null, null);
        }

        public bool IsSameLibraryID(LibraryId id)
        {
            return this._libraryId.Equals(id);
        }

        public void AddMediaFiles(IList<string> fileList, ProgressChangedEventHandler progressChanged, RunWorkerCompletedEventHandler progressCompleted, bool canUndo)
        {
            // Sends Guid.Empty as the request id. This overload has no null or empty check, so a
            // null list fails in the foreach of the private overload.
            AddMediaFiles(Guid.Empty, fileList, canUndo, progressChanged, progressCompleted);
        }

        public void AddMediaFiles(Guid id, IList<string> fileList, bool canUndo)
        {
            if (fileList == null || fileList.Count == 0) return;

            AddMediaFiles(id, fileList, canUndo, null, null);
        }

        /// <summary>
        /// Routes the asset to the group for its type. An asset whose type maps to no editable
        /// group is dropped, and so is any asset whose full name contains "Placeholder-".
        /// </summary>
        public void AddMediaAsset(FileAsset asset)
        {
            if (asset != null)
            {
                EditableGroup group = GetMediaGroupByType(AssetTypeToGroupType(asset.MediaType)) as EditableGroup;
                if (group != null && !asset.FullName.Contains("Placeholder-"))
                    group.AddAsset(asset, true);
            }
        }

        /// <summary>
        /// Adds only to the combined group, never to a per-type group. A null asset, or a missing
        /// combined group, is ignored.
        /// </summary>
        public void AddMovieWizardAsset(FileAsset asset)
        {
            if (asset == null)
                return;
            EditableGroup groupVisible = GetMediaGroupByType(MediaTypes.Video | MediaTypes.Image | MediaTypes.Audio | MediaTypes.Music) as EditableGroup;
            if (groupVisible != null)
                groupVisible.AddAsset(asset, true);

        }

        /// <summary>
        /// Judge whether file is existed.
        /// </summary>
        /// <param name="fullName">Full name.</param>
        /// <param name="isIncludeMovieWizard">Search include movie wizard or not.</param>
        /// <returns>True is existed, otherwise is false.</returns>
        public bool IsAssetExisted(string fullName, bool isIncludeMovieWizard)
        {
            // With isIncludeMovieWizard set, every editable group is searched, including the
            // combined one; otherwise only the three per-type groups are searched.
            if (string.IsNullOrEmpty(fullName)) return false;

            if (isIncludeMovieWizard)
            {
                return GetMediaFileAssetSearchAll(fullName) != null;
            }
            else
            {
                return GetMediaFileAssetSearchVisible(fullName) != null;
            }
        }

        public void ClearMediaFiles()
        {
            // Empties every group, the combined group included, through the dispatcher's
            // TryInvoke. CopyAssets and the deserialization worker both call this before
            // refilling.
            Application.Current.Dispatcher.TryInvoke(DispatcherPriority.Normal, new Action(() =>
              {
                  foreach (var item in this.Groups)
                  {
                      item.Assets.Clear();
                  }
              }));
        }

        /// <summary>
        /// Tries each per-type group in _mediaTypes order and returns the first asset with this
        /// full name, or null.
        /// </summary>
        public FileAsset GetMediaFileAssetSearchVisible(string fullName)
        {
            if (string.IsNullOrEmpty(fullName)) return null;

            foreach (var type in _mediaTypes)
            {
                var asset = GetMediaFileAssetSearchVisible(fullName, type);

                if (null != asset) return asset;
            }

            return null;
        }

        /// <summary>
        /// Walks Groups in insertion order (video, image, audio, combined), skips any group that is
        /// not an EditableGroup, and returns the first match.
        /// </summary>
        public FileAsset GetMediaFileAssetSearchAll(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
                return null;

            foreach (var sg in Groups)
            {
                var vg = sg as EditableGroup;
                if (vg != null)
                {
                    var asset = vg.GetFileAsset(fullName);
                    if (asset != null) return asset;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds one serialization group per non-empty group, keeping the group type. Assets that
        /// PackageManager marks for removal from the media library are left out, so a group whose
        /// assets are all removed is still written with an empty list.
        /// </summary>
        public List<Serialization.Group> SerializeMediaFiles()
        {
            var media = new List<Serialization.Group>();

            foreach (var group in this.Groups)
            {
                if (group != null && group.Assets != null && group.Assets.Count > 0)
                {
                    Serialization.Group mediaFileGroup = new Serialization.Group();

                    mediaFileGroup.Type = group.Type;
                    mediaFileGroup.Assets = new List<MediaFile>();
                    media.Add(mediaFileGroup);

                    foreach (var asset in group.Assets)
                    {
                        if (!SingletonObject<PackageManager>.Instance.IsNeedRemoveFromMediaLibrary(asset.AssetID.MediaAsset.FullName))
                        {
                            var mediaFile = (asset as FileAsset).CloneToXMLFile();

                            mediaFileGroup.Assets.Add(mediaFile);
                        }
                    }
                }
            }

            return media;
        }

        /// <summary>
        /// Queues the task, then starts the worker if it is idle. If the worker is busy, its
        /// running DoWork loop fetches the new task from the manager.
        /// </summary>
        public void DeserializeMediaFilesAsync(Guid id, IList<Serialization.Group> mediaFileGroups)
        {
            _deserializeManager.AddTask(new DeserializeMediaTask(id, _libraryId, mediaFileGroups));

            if (!_deserializeMediaFiles.IsBusy)
            {
                _deserializeMediaFiles.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Copy files from one media to another.
        /// </summary>
        /// <param name="category">Copy Asset from this category.</param>
        public void CopyAssets(MediaCategory category)
        {
            // Replaces this category's contents with clones of another category's assets. Per-type
            // assets go through AddMediaAsset, which drops placeholders; assets of the combined
            // group go through AddMovieWizardAsset. A null source does nothing, and does not
            // clear.
            if (category == null) return;

            ClearMediaFiles();

            foreach (MediaTypes type in _mediaTypes)
            {
                var group = category.GetMediaGroupByType(type);
                if (group != null)
                {
                    foreach (var asset in group.Assets)
                    {
                        var fileAsset = (asset as FileAsset).Clone() as FileAsset;

                        if (fileAsset != null)
                        {
                            // A clone without a thumbnail loads one before it is added.
                            if (fileAsset.ThumbnailSource == null)
                            {
                                fileAsset.LoadThumbnail();
                            }

                            AddMediaAsset(fileAsset);
                        }
                    }
                }
            }

            //add all items -> copy assets from all group but used or media wizard
            var groupAll = category.GetMediaGroupByType(MediaTypes.Video | MediaTypes.Image | MediaTypes.Audio | MediaTypes.Music) as EditableGroup;
            if (groupAll != null)
            {
                foreach (var asset in groupAll.Assets)
                {
                    var fileAsset = (asset as FileAsset).Clone() as FileAsset;

                    if (fileAsset != null)
                    {
                        AddMovieWizardAsset(fileAsset);
                    }
                }
            }

        }

        /// <summary>
        /// When app loaded,FavoriteAsset XML loaded too,maybe has update files,then sync asset's status to favorite.
        /// </summary>
        public void SyncFavorites()
        {
            // Brings each asset's favorite flag in line with the favorites database, and changes a
            // flag only when it differs from the stored state.
            foreach (MediaTypes type in _mediaTypes)
            {
                var group = GetMediaGroupByType(type);
                if (group == null || group.Assets.Count == 0) continue;

                // True for every type except Image, so audio files are also checked for sub clips.
                bool isVideo = (type == MediaTypes.Image) ? false : true;

                bool isFavoriteInDb = false;
                foreach (FileAsset fileAsset in group.Assets)
                {
                    if (isVideo)
                    {
                        AVFile avFile = fileAsset as AVFile;
                        if (avFile != null && avFile.SubClips != null)
                        {
                            // Sub clips are synced before the parent file, and each one is checked
                            // against its own saved data.
                            foreach (SubClip clip in avFile.SubClips )
                            {
                                //check whether in database.
                                isFavoriteInDb = FavoriteHelper.IsExistInDatabase(clip.GetDataForSave());
                                //sync state from DB
                                if (clip.IsFavorite != isFavoriteInDb)
                                {
                                    clip.SetFavoriteInternal(isFavoriteInDb);
                                }
                            }
                        }
                    }

                    //check whether in database.
                    isFavoriteInDb = FavoriteHelper.IsExistInDatabase(fileAsset.GetDataForSave());
                    //sync state from DB
                    if (fileAsset.IsFavorite != isFavoriteInDb)
                    {
                        fileAsset.SetFavoriteInternal(isFavoriteInDb);
                    }
                }
            }
        }

        /// <summary>
        /// Get media file by given AssetId.
        /// </summary>
        /// <param name="assetId">Asset Id</param>
        /// <returns>Asset</returns>
        public Asset GetMediaByID(AssetId assetId)
        {
            // Converts the numeric asset type to MediaTypes to pick the per-type group. If no
            // group matches, null is returned at once and the combined group is not searched.
            var assetType = (MediaTypes)assetId.Type;
            var group = GetMediaGroupByType(AssetTypeToGroupType(assetType));

            if (group == null) return null;

            var asset = GetAssetFromGroup(group, assetId);
            if (asset != null) return asset;

            //also search the all group
            assetType = MediaTypes.Video | MediaTypes.Image | MediaTypes.Audio | MediaTypes.Music;
            group = GetMediaGroupByType(assetType);
            asset = GetAssetFromGroup(group, assetId);
            if (asset != null) return asset;

            // Last pass, for video ids only: slideshow videos in the combined group are checked
            // for a slide picture with this id.
            if (assetId.Type == AssetType.Video)
            {
                foreach (var videoAsset in group.Assets)
                {
                    var videoFile = (videoAsset as FileAsset) as VideoFile;

                    if (videoFile != null && videoFile.IsSlideShow)
                    {
                        foreach (var picAsset in videoFile.SlidePictureFileList)
                        {
                            if (picAsset.AssetID == assetId)
                                return picAsset;
                        }
                    }
                }
            }

            return null;
        }

        #endregion // Operate Media Asset

        #region Throw Favorite To Media Category

        /// <summary>
        /// Make sure category has no any content.
        /// </summary>
        private bool IsEmptyCategory()
        {
            // Counts assets across all groups, the combined group included. Null groups and null
            // asset collections count as zero.
            int countTotal = 0;
            foreach (var g in Groups)
            {
                if (g == null || g.Assets == null)
                {
                    continue;
                }
                countTotal += g.Assets.Count;
            }
            return (countTotal == 0);
        }
        private bool CheckFavorite(MediaTypes mediaType, Asset asset)
        {
            return false;
        }

        /// <summary>
        /// Matches the stored favorites of one kind against the group's assets and marks the
        /// matches. Favorites that match nothing, and whose file still exists on disk, are handed
        /// to DetectFavoriteFilesAsync for lookup.
        /// </summary>
        private void AddFavoriteGroupFiles(MediaTypes mediaType, FavoriteType favoriteType)
        {
            var notInCategoryFavoriteFiles = new List<FavoriteData>();
            bool isCategoryEmpty = false;

            // Pictures have no sub clips. Each picture favorite only marks a matching image that
            // is not already a favorite, and an image already marked does not count as a match.
            if (mediaType == MediaTypes.Image && favoriteType == FavoriteType.Picture)
            {
                //picture not distinguish favorite or not, just take all as favorite picture to insert.
                var favoriteFilesByType = FavoriteHelper.GetFavoriteFiles(FavoriteType.Picture);
                if (favoriteFilesByType != null)
                {
                    var imageGroup = this.GetMediaGroupByType(MediaTypes.Image);
                    foreach (var favorite in favoriteFilesByType)
                    {
                        bool existed = false;
                        //just check whether existed in category but not favorite, the remainer is the favorite has been deleted from category
                        foreach (var asset in imageGroup.Assets)
                        {
                            if (!favorite.IsSubClip && !asset.IsFavorite && asset.GetDataForSave().ID == favorite.ID)
                            {
                                asset.SetFavoriteInternal(true);
                                existed = true;
                                break;
                            }
                        }
                        //the remainer should be detected firstly
                        if (!existed && System.IO.File.Exists(favorite.ID))
                        {
                            notInCategoryFavoriteFiles.Add(favorite);
                        }
                    }
                }
            }
            else
            {
                // Taken before any favorite is applied. AddDetectedFavoriteAsset uses it to clear
                // sub clips of files added to a category that held nothing.
                isCategoryEmpty = IsEmptyCategory();
     
                var group = this.GetMediaGroupByType(mediaType);
                //reset sub clip favorites
                foreach (AVFile asset in group.Assets)
                {
                    if (asset.SubClips != null)
                    {
                        foreach (var clip in asset.SubClips)
                        {
                            clip.SetFavoriteInternal(false);
                        }
                    }
                }

                var favoriteFilesByType = FavoriteHelper.GetFavoriteFiles(favoriteType);
                if (favoriteFilesByType != null)
                {
                    foreach (var favorite in favoriteFilesByType)
                    {
                        bool existed = false;
                        foreach (AVFile asset in group.Assets)
                        {
                            // A whole-file favorite marks the first file with that ID that is not
                            // yet a favorite, and copies the stored marks onto its inner clip.
                            if (!favorite.IsSubClip)
                            {
                                //Not sub clip
                                if (!asset.IsFavorite && asset.GetDataForSave().ID == favorite.ID)
                                {
                                    asset.SetFavoriteInternal(true);
                                    SetMarkInMarkOut(asset, favorite.MarkIn, favorite.MarkOut);
                                    existed = true;
                                    break;
                                }
                            }
                            else
                            {
                                //sub clip
                                if (asset.SubClips != null)
                                {
                                    foreach (var clip in asset.SubClips)
                                    {
                                        var data = clip.GetDataForSave();
                                        if (data.ID == favorite.ID && data.MarkIn == favorite.MarkIn && data.MarkOut == favorite.MarkOut)
                                        {
                                            clip.SetFavoriteInternal(true);
                                            // A favorite sub clip also sets the parent file as a
                                            // favorite, through the public IsFavorite setter
                                            // rather than SetFavoriteInternal.
                                            if (!asset.IsFavorite) asset.IsFavorite = true;
                                            existed = true;
                                            break;
                                        }
                                    }
                                    if (!existed && asset.GetDataForSave().ID == favorite.ID)
                                    {
                                        asset.AddSubClip(favorite.MarkIn, favorite.MarkOut);
                                        asset.SubClips[asset.SubClips.Count - 1].SetFavoriteInternal(true);
                                        existed = true;
                                        break;
                                    }

                                }
                            }

                            if (existed)
                                break;
                        }
                        //the remainer should be detected firstly
                        if (!existed && System.IO.File.Exists(favorite.ID))
                        {
                            notInCategoryFavoriteFiles.Add(favorite);
                        }
                    }//foreach
                }//if

            }

            DetectFavoriteFilesAsync(favoriteType, notInCategoryFavoriteFiles, isCategoryEmpty);
        }

        /// <summary>
        /// Reserves each favorite's ID in _detectingFavorites before the lookup, so a second call
        /// made while the first is running skips IDs already in progress. Null entries and entries
        /// with an empty ID are dropped.
        /// </summary>
        private void DetectFavoriteFilesAsync(FavoriteType favoriteType, IList<FavoriteData> favorites, bool isEmptyCategory)
        {
            if (favorites == null || favorites.Count == 0)
            {
                return;
            }

            var pendingFavorites = new List<FavoriteData>();
            foreach (var favoriteItem in favorites)
            {
                if (favoriteItem == null || string.IsNullOrEmpty(favoriteItem.ID))
                {
                    continue;
                }

                lock (_detectingFavorites)
                {
                    if (_detectingFavorites.Contains(favoriteItem.ID))
                    {
                        continue;
                    }
                    _detectingFavorites.Add(favoriteItem.ID);
                }

                pendingFavorites.Add(favoriteItem);
            }

            if (pendingFavorites.Count == 0)
            {
                return;
            }

            // Lookups run on the asset dispatcher. An exception is logged and leaves the asset
            // null, and each result is then passed back to the UI dispatcher.
            AssetHelper.AssetDispathcer.BeginInvoke(new Action(() =>
            {
                foreach (var favoriteData in pendingFavorites)
                {
                    FileAsset favoriteAsset = null;
                    try
                    {
                        favoriteAsset = MediaAssetManager.Instant.TryGetMediaAsset(favoriteData.ID);
                    }
                    catch (Exception nex)
                    {
                        NVTrace.ExceptionOutput(nex);
                    }

                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        try
                        {
                            AddDetectedFavoriteAsset(favoriteType, favoriteAsset, favoriteData, isEmptyCategory);
                        }
                        finally
                        {
                            lock (_detectingFavorites)
                            {
                                _detectingFavorites.Remove(favoriteData.ID);
                            }
                        }
                    }));
                }
            }));
        }

        /// <summary>
        /// Adds a looked-up favorite. Pictures are marked and added directly. Other kinds must be
        /// AVFile, or nothing is added. If the category was empty when reconciliation began, the
        /// file's sub clips are cleared first; the stored marks are then set on its inner clip.
        /// </summary>
        private void AddDetectedFavoriteAsset(FavoriteType favoriteType, FileAsset asset, FavoriteData data, bool isEmptyCategory)
        {
            if (asset == null) return;

            if (favoriteType == FavoriteType.Picture)
            {
                asset.SetFavoriteInternal(true);
                AddMediaAsset(asset);
                return;
            }

            var avFile = asset as AVFile;
            if (avFile == null) return;

            if (isEmptyCategory)
            {
                avFile.SubClips.Clear();
            }

            avFile.SetFavoriteInternal(true);
            SetMarkInMarkOut(avFile, data.MarkIn, data.MarkOut);
            AddMediaAsset(avFile);
        }
        private void AddFavoriteVideoGroupFiles()
        {
            AddFavoriteGroupFiles(MediaTypes.Video, FavoriteType.Video);
        }

        private void AddFavoriteAudioGroupFiles()
        {
            AddFavoriteGroupFiles(MediaTypes.Audio | MediaTypes.Music, FavoriteType.Audio);
        }

        private void AddFavoritePictureGroupFiles()
        {
            AddFavoriteGroupFiles(MediaTypes.Image, FavoriteType.Picture);
        }

        /// <summary>
        /// Writes the marks to the inner clip of an AVFile. Any other asset is left unchanged.
        /// </summary>
        private void SetMarkInMarkOut(Asset asset, long markIn, long markOut)
        {
            var avFile = asset as AVFile;
            if (avFile != null)
            {
                avFile.InnerClip.MarkIn = markIn;
                avFile.InnerClip.MarkOut = markOut;
            }
        }

        #endregion

        #region Operate Media Asset

        /// <summary>
        /// Looks in the one group for the given type. A type with no editable group returns null.
        /// </summary>
        private FileAsset GetMediaFileAssetSearchVisible(string fullName, MediaTypes type)
        {
            if (string.IsNullOrEmpty(fullName)) return null;

            EditableGroup vg = GetMediaGroupByType(type) as EditableGroup;
            if (vg != null)
            {
                var asset = vg.GetFileAsset(fullName);
                if (asset != null) return asset;
            }

            return null;
        }

        private void AddMediaFiles_OnAddCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var requestUnit = sender as MediaFilesAddingUnit;

            // Only requests made by this category are passed on to the notifier.
            if (!ReferenceEquals(requestUnit.RequestSource, this)) return;

            _addMediaTaskNotifier.NofityCompleted(_libraryId, requestUnit.ID);
        }

        private void AddMediaFiles_OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var originalRequest = sender as MediaFilesAddingUnit;

            // Ignores other categories' requests, and ignores all progress while the editing
            // status is IsOutEditing.
            if (!ReferenceEquals(originalRequest.RequestSource, this) || EditingSolution.CurrentStatus == EditingStatus.IsOutEditing) return;

            var argEx = e.UserState as AssetAdderProgressChangedArgs;
            var asset = argEx.FileAsset;

            if (asset != null)
            {
                // If a visible asset with the same name and type already exists, the notification
                // carries the existing asset's id, and no second copy is added.
                var existAsset = GetMediaFileAssetSearchVisible(asset.FullName, asset.MediaType);
                if (existAsset != null)
                {
                    asset = existAsset;
                }

                _addMediaTaskNotifier.NofityProgressChanged(asset.FullName, argEx.ErrCode, asset.AssetID, _libraryId, originalRequest.ID);

                if (existAsset == null)
                {
                    // New assets are added on the UI dispatcher, using the request's undo choice.
                    Application.Current.Dispatcher.TryBeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        AddMediaAsset(asset, originalRequest.CanUndo);
                    }));
                }

            }
            else
            {
                // With no asset, the notification carries only the file name and error code, with
                // a null asset id.
                _addMediaTaskNotifier.NofityProgressChanged(argEx.FileName, argEx.ErrCode, null, _libraryId, originalRequest.ID);
            }
        }

        /// <summary>
        /// Each restored asset is added on the UI dispatcher. A report of 100 marks the end of the
        /// current task, and when it carries an asset, the task is marked done only after that
        /// asset has been added.
        /// </summary>
        private void deserializeMediaFiles_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var asset = e.UserState as FileAsset;
            if (asset != null)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    AddMediaAsset(asset);

                    if (e.ProgressPercentage == 100)
                    {
                        _deserializeManager.NotifyCurrentTaskDone();
                    }
                }));
            }
            else if (e.ProgressPercentage == 100)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    _deserializeManager.NotifyCurrentTaskDone();
                }));
            }
        }

        /// <summary>
        /// Runs on the worker thread. For each queued task it clears the category, counts the saved
        /// assets, restores each one from its XML data, and reports progress so the handlers can
        /// add assets and close the task. Tasks with no groups, or with no assets, are marked done
        /// at once.
        /// </summary>
        private void deserializeMediaFiles_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = false;
            var backworker = sender as BackgroundWorker;
            if (backworker == null) return;

            DeserializeMediaTask task = null;
            while ((task = _deserializeManager.GetFirstTask()) != null)
            {
                var mediaFileGroups = task.MediaFileGroups;
                if (mediaFileGroups == null)
                {
                    _deserializeManager.NotifyCurrentTaskDone();
                    continue;
                }

                ClearMediaFiles();

                int totalCount = 0;
                int count = 0;
                foreach (var group in mediaFileGroups)
                {
                    if (group == null) continue;
                    totalCount += group.Assets.Count;
                }

                // With no assets there is no report of 100 to close the task, so it is marked done
                // here.
                if (totalCount == 0)
                {
                    e.Result = true;
                    _deserializeManager.NotifyCurrentTaskDone();
                    continue;
                }

                //if media wizard, use AddMovieWizardAsset instead of AddMediaAsset
                foreach (var group in mediaFileGroups)
                {
                    if (group == null) continue;

                    // Saved groups whose type is the combined value hold movie wizard assets.
                    // These are queued straight to the dispatcher for AddMovieWizardAsset rather
                    // than reported.
                    if (group.Type == (MediaTypes.Video | MediaTypes.Image | MediaTypes.Audio | MediaTypes.Music))
                    {
                        foreach (var mediaFile in group.Assets)
                        {
                            count++;
                            var fileAsset = MediaAssetManager.Instant.TryGetMediaAsset(mediaFile.FullName) as FileAsset;
                            if (fileAsset == null)
                                continue;
                            fileAsset.CloneFromXMLFile(mediaFile);
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                AddMovieWizardAsset(fileAsset);
                            }));
                        }
                        // Reports 100 only when this group held the task's last asset, so
                        // ProgressChanged can close the task.
                        if (count == totalCount)
                            backworker.ReportProgress(100);

                        continue;
                    }

                    foreach (var mediaFile in group.Assets)
                    {
                        count++;
                        var fileAsset = MediaAssetManager.Instant.TryGetMediaAsset(mediaFile.FullName) as FileAsset;
                        if (fileAsset != null)
                        {
                            fileAsset.CloneFromXMLFile(mediaFile);
                            // count is cumulative across groups. For 3 assets the reports are 33,
                            // 66 and 100, and the last one both adds the asset and closes the
                            // task.
                            backworker.ReportProgress(count * 100 / totalCount, fileAsset);
                        }
                        else if (count == totalCount)
                        {
                            backworker.ReportProgress(100);
                        }
                    }//end of foreach
                }//end of foreach
            }

            e.Result = true;
        }

        /// <summary>
        /// Runs once the worker has emptied the queue, so favorites are matched again against the
        /// restored assets.
        /// </summary>
        private void deserializeMediaFiles_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            AddFavoriteFiles();
        }
        #endregion // Operate Media Asset

        #region File Watcher

        /// <summary>
        /// FileWatcher may raise this from any thread. Groups are updated directly when already on
        /// the model dispatcher's thread, and are queued there otherwise.
        /// </summary>
        private void OnMediaFileChanged(object sender, FileChangedEventArgs e)
        {
            if (ModelDispatcher.CheckAccess())
            {
                NotifyFileChanged(e);
                return;
            }
            ModelDispatcher.BeginInvoke(DispatcherPriority.Normal, new NotifyFileChangedDelegate(NotifyFileChanged), e);
        }

        /// <summary>
        /// Passes the change to every group, the combined group included.
        /// </summary>
        private void NotifyFileChanged(FileChangedEventArgs e)
        {
            foreach (StaticGroup group in Groups)
            {
                group.OnFileChanged(e);
            }
        }
        #endregion // File Watcher

        #region IDisposable Members
        /// <summary>
        /// With disposing set, removes the worker handlers and the three subscriptions made by the
        /// constructor, then disposes the worker. With disposing false it does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _deserializeMediaFiles.RunWorkerCompleted -= deserializeMediaFiles_RunWorkerCompleted;
                _deserializeMediaFiles.DoWork -= deserializeMediaFiles_DoWork;
                _deserializeMediaFiles.ProgressChanged -= deserializeMediaFiles_ProgressChanged;

                EditingSolution.GetEvent<Assets.Interface.LibraryLoadedEvent>().Unsubscribe(HandleContentLoaded);
                EditingSolution.GetEvent<Assets.Interface.MusicLoadedEvent>().Unsubscribe(HandleMusicLoaded);
                FileWatcher.Instance.FileChanged -= OnMediaFileChanged;

                _deserializeMediaFiles.Dispose();
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);

            // Standard dispose pattern; all cleanup happens in Dispose(true) above.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
