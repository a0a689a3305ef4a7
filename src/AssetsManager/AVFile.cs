/*
 * Keeps the list of sub-clips cut from one audio or video file, plus one lazily created inner clip
 * that stands for the whole file. Each public add or remove changes the shared SubClipCollection
 * first and then calls ListUndoUnit with the same index. The explicit IUndoableList members change
 * the list without that call. The class also works out the length from the media stream, keeps
 * favourite data in step with IsFavorite, and copies sub-clips and the inner clip to and from
 * serialization records. SubClipCollection, at the end of the file, tells every clip about index
 * changes after adds, removes and moves.
 */
using System.Collections.Generic;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager.Serialization;

using SelleVan.Utilities.UndoRedo;
using System;
using System.Collections.Specialized;
using System.Collections.ObjectModel;

namespace SelleVan.AssetsManager
{
    public abstract class AVFile : FileAsset, IUndoableList<SubClip>, IUndoableObject
    {
        /// <summary>
        /// Backing list that every mutation path writes to; ReadOnlySubClips wraps this same
        /// instance and SubClips returns it, so changes show through both.
        /// </summary>
        protected SubClipCollection _subClips = new SubClipCollection();
        protected ReadOnlyObservableCollection<SubClip> _readonlySubClips;       
        /// <summary>
        /// Whole-file clip, kept apart from _subClips and created on first read of InnerClip.
        /// </summary>
        protected SubClip _innerClip;

        /// <summary>
        /// Length taken from the media stream by derived classes; Duration uses it only when it is
        /// positive.
        /// </summary>
        public abstract long MediaDuration { get; }

        #region Constructors
        protected AVFile(MediaTypes type, String fileName) :
            base(type, fileName)
        {
        }

        /// <summary>
        /// Copies only base state here; derived constructors such as AudioFile's rebuild the
        /// sub-clips and inner clip for the copy.
        /// </summary>
        protected AVFile(AVFile avFile)
                : base(avFile)
        {
            if (avFile == null)
            {
                throw new ArgumentNullException("avFile");
            }
        }

        #endregion

        #region Properties
        public ReadOnlyObservableCollection<SubClip> ReadOnlySubClips
        {
            get
            {
                // The wrapper is built on first read and reused, so every caller gets the same
                // instance and its change events.
                if (_readonlySubClips == null)
                {
                    _readonlySubClips = new ReadOnlyObservableCollection<SubClip>(_subClips);
                }
                return _readonlySubClips;
            }
        }
        #endregion

        #region Methods
        public void AddSubClip()
        {
            // Covers the whole file, e.g. a Duration of 5000 gives a clip from 0 to 5000.
            AddSubClip(0, Duration);
        }

        public void AddSubClip(long start, long stop)
        {
            SubClip subClip = new SubClip(this, start, stop);
            // The index is the count before the insert, so the clip goes at the end and the same
            // index is passed to ListUndoUnit.
            int index = this._subClips.Count;
            _subClips.Insert(index, subClip);
            // Runs after the insert, so the index given matches where the clip now sits.
            ListUndoUnit<SubClip>.ListInsert(this, subClip, index);
            // Gives the new clip this file's undo history, so its own edits go to the same
            // history.
            subClip.UndoHistory = this.UndoHistory;
        }

        public void AddSubClip(SubClip subClip)
        {
            int index = this._subClips.Count;
            // Rebinds a clip that belongs to another file, as MergeSubClips passes in; the clip is
            // not taken out of the other file's list.
            if (subClip.FileAsset != this)
            {
                subClip.FileAsset = this;
            }
            _subClips.Insert(index, subClip);
            ListUndoUnit<SubClip>.ListInsert(this, subClip, index);
            subClip.UndoHistory = this.UndoHistory;
        }

        public void RemoveSubClip(SubClip subClip)
        {
            if (subClip == null)
            {
                throw new ArgumentNullException("subClip");
            }

            // IndexOf gives -1 for a clip not in the list; nothing is then removed and
            // ListUndoUnit is not called.
            int index = this._subClips.IndexOf(subClip);
            if (index >= 0)
            {
                this._subClips.RemoveAt(index);
                ListUndoUnit<SubClip>.ListRemoveAt(this, subClip, index);
            }
        }

        public void RemoveSubClipAt(int index)
        {
            // The collection indexer throws ArgumentOutOfRangeException for a bad index before
            // anything changes.
            SubClip subClip = this._subClips[index];
            if (subClip != null)
            {
                this._subClips.RemoveAt(index);
                ListUndoUnit<SubClip>.ListRemoveAt(this, subClip, index);
            }
        }

        public void RemoveAllSubClips()
        {
            if(this._subClips.Count > 0)
            {
                // The copy is made before Clear so ListUndoUnit receives the clips in their old
                // order; Clear raises Reset, for which SubClipCollection sends no index
                // notifications.
                List<SubClip> originalSubClips = new List<SubClip>(this._subClips);
                this._subClips.Clear();
                ListUndoUnit<SubClip>.ListClear(this, originalSubClips);
            }
        }

        public void MergeSubClips(AVFile avFile)
        {
            // Only a file with the same checksum is merged; otherwise it returns silently. Each
            // clip goes through AddSubClip, so it is rebound to this file, appended, recorded and
            // given this file's undo history.
            if (avFile.CheckSum != this.CheckSum)
            {
                return;
            }

            foreach (SubClip subClip in avFile.SubClips)
            {
                AddSubClip(subClip);
            }
        }        
        #endregion
        #region DataMembers

        public override long Duration
        {
            get
            {
                // Example: MediaDuration 4000 gives 4000; MediaDuration 0 falls back to the stored
                // base value. The setter always writes the base value, which is visible only while
                // MediaDuration is not positive.
                long duration = this.MediaDuration;

                if (duration > 0)
                {
                    return duration;
                }

                return base.Duration;
            }
            set
            {
                base.Duration = value;
            }
        }
        internal SubClipCollection SubClips
        {
            get { return _subClips; }
        }

        public SubClip InnerClip
        {
            get
            {
                if (this._innerClip == null)
                {
                    // The clip is made once, but UndoHistory is set again on every read, so it
                    // follows any later change to the file's history.
                    this._innerClip = new SubClip(this, true);
                }
                this._innerClip.UndoHistory = this.UndoHistory;
                return this._innerClip;
            }
        }

        public override Boolean IsFavorite
        {
            get { return _isFavorite; }
            set
            {
                // Acts only on a real change, so setting the same value twice does not add or
                // remove favourite data twice.
                if (this._isFavorite != value)
                {
                    this._isFavorite = value;
                    if (this._isFavorite)
                    {
                        FavoriteHelper.AddData(this.GetDataForSave(), false);
                    }
                    else
                    {
                        // Turning the flag off first clears the flag on every favourite sub-clip,
                        // then removes the file's own record.
                        foreach (SubClip subClip in this._subClips)
                        {
                            if (subClip.IsFavorite)
                            {
                                subClip.IsFavorite = false;
                            }
                        }
                        FavoriteHelper.RemoveData(this.GetDataForSave(), 0);
                    }
                    this.NotifyPropertyChanged("IsFavorite");
                }
            }
        }
        #endregion

        #region Public methods
        internal override SelleVan.AssetsManager.Serialization.MediaFile CloneToXMLFile()
        {
            SelleVan.AssetsManager.Serialization.MediaFile newValue = new SelleVan.AssetsManager.Serialization.MediaFile();
            CloneToXMLFile(newValue);
            return newValue;
        }

        internal override void CloneToXMLFile(MediaFile xmlFile)
        {
            base.CloneToXMLFile(xmlFile);
            // Sub-clips are written only when there are some; the inner clip is always written,
            // because reading InnerClip creates it if it is missing.
            if (SubClips != null && SubClips.Count > 0)
            {
                xmlFile.SubClips = new List<Serialization.SubClip>();
                foreach (SubClip item in SubClips)
                {
                    SelleVan.AssetsManager.Serialization.SubClip newValue = item.CloneToXMLFile();
                    xmlFile.SubClips.Add(newValue);
                }
            }
            xmlFile.InnerClip = InnerClip.CloneToXMLFile();
        }

        internal override void CloneFromXMLFile(MediaFile xmlFile)
        {
            base.CloneFromXMLFile(xmlFile);
            if (xmlFile.SubClips != null && xmlFile.SubClips.Count > 0)
            {
                foreach (Serialization.SubClip item in xmlFile.SubClips)
                {
                     // Each sub-clip loads in its own try, so a failing entry is logged and
                     // skipped while the rest still load. AddSubClip also calls
                     // ListUndoUnit.ListInsert for each one.
                     try
                    {
                        SubClip subClip = new SubClip(this, item.Start, item.Stop);
                        subClip.CloneFromXMLFile(item);
                        AddSubClip(subClip);
                    }
                    catch (Exception ex)
                    {
                        NVTrace.ErrorOutput("Load sub clip failed(file name:{1}, start time:{2}, stop time:{3}), Exception:{0}", ex.Message, this.Name, item.Start, item.Stop);
                    }
                }
            }
            // When the record has no inner clip, InnerClip keeps the state it was created with.
            if (xmlFile.InnerClip != null)
            {
                InnerClip.CloneFromXMLFile(xmlFile.InnerClip);
            }
        }
        #endregion

        #region IUndoableCollection<SubClip> Members
        /// <summary>
        /// These explicit members change _subClips directly, with no ListUndoUnit call. Only single
        /// insert, batch insert, single remove and clear are supported; the other members throw
        /// NotSupportedException.
        /// </summary>
        void IUndoableList<SubClip>.Insert(int index, SubClip item)
        {
            _subClips.Insert(index, item);
        }

        void IUndoableList<SubClip>.Insert(IList<int> indexes, IList<SubClip> items)
        {
            // Inserts run in list order, so each index applies to the list as already changed by
            // earlier inserts; items needs at least as many entries as indexes.
            for (int i = 0; i < indexes.Count; i++)
            {
                _subClips.Insert(indexes[i], items[i]);
            }
        }

        void IUndoableList<SubClip>.RemoveAt(int index)
        {
            _subClips.RemoveAt(index);
        }

        void IUndoableList<SubClip>.Clear()
        {
            _subClips.Clear();
        }

        void IUndoableList<SubClip>.RemoveAt(IList<int> indexes)
        {
            throw new NotSupportedException();
        }

        void IUndoableList<SubClip>.Replace(int index, SubClip item)
        {
            throw new NotSupportedException();
        }

        void IUndoableList<SubClip>.Replace(int startIndex, IList<SubClip> items)
        {
            throw new NotSupportedException();
        }

        void IUndoableList<SubClip>.Move(int newIndex, int oldIndex)
        {
            throw new NotSupportedException();
        }

        void IUndoableList<SubClip>.Move(IList<int> newIndexes, IList<int> oldIndexes)
        {
            throw new NotSupportedException();
        }
        #endregion 
    }

    public class SubClipCollection : ObservableCollection<SubClip>
    {
        #region Methods

        /// <summary>
        /// The base call runs first, so collection listeners see the change before the clips do.
        /// Add, Remove and Move notify every clip, since positions after the changed spot shift.
        /// Replace and Reset notify none.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (SubClip subClip in this)
                        {
                            subClip.NotifyIndexChanged();
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (SubClip subClip in this)
                        {
                            subClip.NotifyIndexChanged();
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Move:
                    {
                        foreach (SubClip subClip in this)
                        {
                            subClip.NotifyIndexChanged();
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Replace:
                    {
                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    {
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        #endregion
    }
}
