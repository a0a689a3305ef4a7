/*
 * Models a video track that owns a paired audio track created with the same name and keeps that
 * track's index in step with its own. When no name has been set, the display name is built from a
 * localized label and the index. Index changes raise a Name notification so that default name
 * stays current. The view mode raises its own change notification.
 */
using SelleVan.Assets.Interface;
using SelleVan.Common;
using SelleVan.Utilities.UndoRedo;
using System;
using System.Globalization;

namespace SelleVan.Editing
{
    /// <summary>
    /// Video track
    /// </summary>
    public class VideoTrack : Track, IUndoableList<VisualItem>, IUndoableObject
    {
        int _index;
        AudioTrack _audioTrack;

        TrackVideoViewMode _viewMode = TrackVideoViewMode.ThumbnailsBegining;

        public override string Name
        {
            get
            {
                if (string.IsNullOrEmpty(base.Name))
                {
                    // Example: index 2 gives the label, a space and "2", formatted with the
                    // invariant culture.
                    return NVResources.Strings.EditingVideo+ " " + this.Index.ToString(CultureInfo.InvariantCulture);
                }
                return base.Name;
            }

            set
            {
                // Compares against the displayed name, so assigning the generated default to an
                // unnamed track leaves the stored name empty and it keeps following the index.
                if (this.Name != value)
                {
                    base.Name = value;
                }
            }
        }

        internal int Index
        {
            get { return _index; }
            set
            {
                if (_index != value)
                {
                    _index = value;
                    // The paired audio track receives the same index.
                    _audioTrack.Index = value;
                    this.NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is first track.
        /// </summary>
        public bool IsFirstTrack
        {
            get
            {
                // The first track has index 1; a new track holds 0 until Index is set.
                return _index == 1;
            }
        }

        public override TrackType Type
        {
            get { return TrackType.Video; }
        }
        
        public AudioTrack AudioTrack
        {
            get { return _audioTrack; }
        }
         
        public TrackVideoViewMode ViewMode
        {
            get
            {
                return _viewMode;
            }
            set
            {
                if (_viewMode != value)
                {
                    _viewMode = value;
                    this.NotifyPropertyChanged("ViewMode");
                }
            }
        }

        public override AssetType SupportedItemAssetTypes
        {
            get
            {
                return AssetType.Video | AssetType.Image | AssetType.Graphics | AssetType.Text | AssetType.Scene | AssetType.Placeholder | AssetType.CompositeObject;
            }
        }

        public VideoTrack(string name) : base(name)
        {
            _audioTrack = new AudioTrack(name);
        }

        internal VideoTrack(string name, DataNode parent) : this(name)
        {
            // Only this constructor sets the parents; the audio track's parent becomes this video
            // track.
            this.Parent = parent;
            _audioTrack.Parent = this;
        }

    }
}
