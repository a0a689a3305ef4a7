/*
 * Holds a group of assets that can be changed, optionally recording each add and remove for undo
 * and keeping each file asset's path registered with FileWatcher. Changes to _assets take lockObj;
 * loops that unregister every file also take assetEnumerLocker. The favorite methods and
 * ModifyGroup change the list without touching history, and the favorite methods also persist the
 * change through FavoriteHelper. The explicit IUndoableList members change _assets and the watcher
 * registrations without recording history, and the multi-index remove, replace and move forms
 * throw.
 */
using System;
using System.Collections.Generic;
using SelleVan.Assets.Interface;
using SelleVan.NVResources;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.AssetsManager
{
    public class EditableGroup : StaticGroup, IUndoableObject, IUndoableList<Asset>
    {
        /// <summary>
        /// Guards changes to and lookups in _assets.
        /// </summary>
        private object lockObj = new object();
        private object assetEnumerLocker = new object();
        /// <summary>
        /// Held weakly, so the group does not keep a history alive; UndoHistory returns null once
        /// the history is collected.
        /// </summary>
        private WeakReference _undoHistory;

        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                // Records the old and new names for undo only when the name actually changes, and
                // before assigning the new one.
                if (_name != value)
                {
                    ObjectUndoUnit.SetProperty(this, "Name", _name, value);
                    _name = value;
                    base.NotifyPropertyChanged("Name");
                }
            }
        }

        public EditableGroup(string name, MediaTypes type)
            : base(name, type)
        {
        }

        /// <summary>
        /// add asset into Group,the new item added to end
        /// </summary>
        /// <param name="item">the item to add into the group</param>
        public void AddAsset(Asset asset, bool needInsertToHistory = true)
        {
            FileAsset file = asset as FileAsset;
            if (file == null)
                throw new ArgumentException("The asset could not cast to file.", "asset");
            // The asset's media type flags must share at least one bit with the group's Type;
            // otherwise the add is refused.
            if ((asset.MediaType & this.Type) == 0)
                throw new ArgumentException("This type of asset can't add to current group", "asset");
            lock (lockObj)
            {
                // Duplicates are found by ordinal, case-sensitive full path. GetFileAsset takes
                // lockObj again, which works because Monitor locks are reentrant on the same
                // thread.
                if (!IsFileAssetExisted(file.FullName))
                {
                    // Appends at index count, and that index is recorded so that undo removes from
                    // the same position.
                    int count = _assets.Count;
                    _assets.Insert(count, asset);
                    FileWatcher.Instance.Register(file.FullName);
                    if (needInsertToHistory)
                    {
                        ListUndoUnit<Asset>.ListInsert(this, asset, count);
                    }
                    // The asset and each of its sub-clips share the group's history.
                    asset.UndoHistory = this.UndoHistory;
                    AVFile avFile = asset as AVFile;
                    if (avFile != null)
                    {
                        foreach (SubClip sc in avFile.SubClips)
                        {
                            sc.UndoHistory = asset.UndoHistory;
                        }
                    }
                }
                else
                {
                    //We should merge the sub-clips while they already existed,
                    //Otherwise we will lost them.                    
                    AVFile avFile = asset as AVFile;
                    if (avFile != null && avFile.SubClips.Count > 0)
                    {
                        // An existing file keeps its own object and gains the incoming sub-clips;
                        // the new asset is not added.
                        AVFile oldFile = GetFileAsset(file.FullName) as AVFile;
                        if (oldFile != null)
                        {
                            oldFile.MergeSubClips(avFile);
                        }
                    }
                }
            }
        }

        public void RemoveAsset(Asset asset, bool needInsertToHistory = true)
        {
            if (asset == null)
                throw new ArgumentNullException("asset");
            lock (lockObj)
            {
                // An asset not in the group is ignored. A non-file asset would fail the FileAsset
                // cast below.
                int index = _assets.IndexOf(asset);

                if (index >= 0)
                {
                    FileWatcher.Instance.UnRegister(((FileAsset)asset).FullName);

                    _assets.RemoveAt(index);
                    if (needInsertToHistory)
                    {
                        ListUndoUnit<Asset>.ListRemoveAt(this, asset, index);
                    }
                }
            }
        }

        /// <summary>
        /// Always records the removal in history, unlike RemoveAsset, which lets the caller choose.
        /// </summary>
        public void RemoveAssetAt(int index)
        {
            lock (lockObj)
            {
                Asset asset = _assets[index];
                if (asset != null)
                {
                    FileWatcher.Instance.UnRegister(((FileAsset)asset).FullName);

                    _assets.RemoveAt(index);
                    ListUndoUnit<Asset>.ListRemoveAt(this, asset, index);
                }
            }
        }

        public void RemoveAllAsset(bool needInsertToHistory = true)
        {
            lock (lockObj)
            {
                if (_assets.Count > 0)
                {
                    // Copied before Clear so the history entry can restore the removed assets.
                    List<Asset> tmpAssets = new List<Asset>(_assets);
                    lock (assetEnumerLocker)
                    {
                        foreach (Asset asset in _assets)
                        {
                            FileWatcher.Instance.UnRegister(((FileAsset)asset).FullName);
                        }
                    }
                    _assets.Clear();
                    if (needInsertToHistory)
                    {
                        ListUndoUnit<Asset>.ListClear(this, tmpAssets);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the asset from the list and from persisted favorites, but neither unregisters
        /// its file nor records history.
        /// </summary>
        public void RemoveAssetFromFavorite(Asset asset)
        {
            if (asset == null)
                throw new ArgumentNullException("Asset");
            lock (lockObj)
            {
                int index = _assets.IndexOf(asset);
                if (index >= 0)
                {
                    lock (lockObj)
                    {
                        _assets.RemoveAt(index);
                        FavoriteHelper.RemoveData(asset.GetDataForSave(), 0);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the asset once, gives it the group's history and persists it as a favorite; no file
        /// registration or history record.
        /// </summary>
        public void AddAssetToFavorite(Asset asset)
        {
            if (asset == null)
                throw new ArgumentNullException("Asset");
            lock (lockObj)
            {
                if (!_assets.Contains(asset))
                {
                    _assets.Add(asset);
                    asset.UndoHistory = UndoHistory;
                    FavoriteHelper.AddData(asset.GetDataForSave(), false);
                }
            }
        }

        public bool IsFavoritesGroup
        {
            get
            {
                // Detected by comparing the current Name with the resource string, so renaming the
                // group changes the result.
                return Name.Equals(Strings.AssetsManagerGroupFavorites);
            }
        }

        public bool IsAllGroup
        {
            get
            {
                return Name.Equals(Strings.AssetsManagerGroupAll);
            }
        }

        public bool IsMyEffectGroup
        {
            get
            {
                return CustomEffectManager.Instance.IsMyGroup(Type, Name);
            }
        }

        /// <summary>
        /// Adding appends even if the asset is already present; removing deletes only the first
        /// occurrence. No history or file registration is involved.
        /// </summary>
        public void ModifyGroup(Asset asset, bool bAdd)
        {
            if (asset == null)
                throw new ArgumentNullException("Asset");
            lock (lockObj)
            {
                if (bAdd)
                {
                    _assets.Add(asset);
                }
                else
                {
                    int index = _assets.IndexOf(asset);
                    if (index >= 0)
                    {
                        _assets.RemoveAt(index);
                    }
                }
            }
        }

        public bool IsFileAssetExisted(string fileFullName)
        {
            return GetFileAsset(fileFullName) != null;
        }

        public FileAsset GetFileAsset(string fileFullName)
        {
            // The empty check runs before taking the lock; the loop below returns the first asset
            // whose path matches ordinally.
            if (_assets == null || _assets.Count == 0)
                return null;
            lock (lockObj)
            {
                foreach (Asset asset in _assets)
                {
                    FileAsset fileAsset = asset as FileAsset;
                    if (fileAsset != null && string.Compare(fileAsset.FullName, fileFullName, StringComparison.Ordinal) == 0)
                        return fileAsset;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks the asset up by its old path, so a renamed file is still found under the name it
        /// was registered with.
        /// </summary>
        internal override void OnFileChanged(FileChangedEventArgs e)
        {
            base.OnFileChanged(e);

            FileAsset fileAsset = GetFileAsset(e.OldFilePath);
            if (fileAsset != null)
            {
                fileAsset.OnFileChanged();
            }
        }

        public History UndoHistory
        {
            get 
            {
                if (_undoHistory == null || !_undoHistory.IsAlive)
                    return null;
                return _undoHistory.Target as History;
            }
            set
            {
                _undoHistory = new WeakReference(value);
            }
        }

        /// <summary>
        /// Registers the path again on re-insert; a non-file item fails the cast.
        /// </summary>
        void IUndoableList<Asset>.Insert(int index, Asset item)
        {
            lock (this.lockObj)
            {
                this._assets.Insert(index, item);
                FileWatcher.Instance.Register(((FileAsset)item).FullName);
            }
        }

        /// <summary>
        /// Inserts run in order, so each index applies to the list as changed by the earlier
        /// inserts. For example, indexes {0, 2} with items {A, B} on [X, Y] give [A, X, Y] and then
        /// [A, X, B, Y].
        /// </summary>
        void IUndoableList<Asset>.Insert(IList<int> indexes, IList<Asset> items)
        {
            lock (this.lockObj)
            {
                for (int i = 0; i < indexes.Count; ++i)
                {
                    this._assets.Insert(indexes[i], items[i]);
                    FileWatcher.Instance.Register(((FileAsset)items[i]).FullName);
                }
            }
        }

        void IUndoableList<Asset>.RemoveAt(int index)
        {
            lock (this.lockObj)
            {
                FileWatcher.Instance.UnRegister(((FileAsset)this._assets[index]).FullName);
                this._assets.RemoveAt(index);
            }
        }

        /// <summary>
        /// Unregisters every path first, then clears under lockObj, taking the two locks one after
        /// the other.
        /// </summary>
        void IUndoableList<Asset>.Clear()
        {
            lock (this.assetEnumerLocker)
            {
                foreach (var item in this._assets)
                {
                    FileWatcher.Instance.UnRegister(((FileAsset)item).FullName);
                }
            }
            lock (this.lockObj)
            {
                this._assets.Clear();
            }
        }

        /// <summary>
        /// This form and the replace and move operations below are not supported and throw
        /// NotSupportedException.
        /// </summary>
        void IUndoableList<Asset>.RemoveAt(IList<int> indexes)
        {
            throw new NotSupportedException();
        }

        void IUndoableList<Asset>.Replace(int index, Asset item)
        {
            throw new NotSupportedException();
        }

        void IUndoableList<Asset>.Replace(int startIndex, IList<Asset> items)
        {
            throw new NotSupportedException();
        }

        void IUndoableList<Asset>.Move(int newIndex, int oldIndex)
        {
            throw new NotSupportedException();
        }

        void IUndoableList<Asset>.Move(IList<int> newIndexes, IList<int> oldIndexes)
        {
            throw new NotSupportedException();
        }
    }
}
