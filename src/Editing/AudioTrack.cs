/*
 * The timeline track that holds audio and music items. It lazily owns a track-wide audio level
 * effect whose length follows the track's duration through the DurationChanged event. Unnamed
 * tracks display a localized "Audio" label with their Index, and clearing the name of the music or
 * narration track substitutes that role's label. FitThemeMusicToProject rebuilds the track from
 * its first item, repeated end to end up to a target length.
 */
using System;
using System.Collections.Generic;

using SelleVan.AssetsManager;
using SelleVan.Assets.Interface;
using SelleVan.Common;
using SelleVan.Editing.Interface;
using SelleVan.Editing.Serialization;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.Editing
{
    public class AudioTrack : Track, IUndoableList<VisualItem>, IUndoableObject
    {
        private int _index;
        private TrackAudioViewMode _viewMode;
        private EffectItem _audioLevel; 

        /// <summary>
        /// The effect and the DurationChanged subscription are created together on first access, so
        /// the handler is attached only once.
        /// </summary>
        public EffectItem AudioLevel
        {
            get
            {               
                    if (_audioLevel == null)
                    {
                        AssetId effectAssetID = LibraryHelper.GetEffectAssetId(EffectGuids.AudioLevelEffect,-1);
                        // The length is at least 1 frame even when the track is empty.
                        _audioLevel = new EffectItem(effectAssetID, EffectGuids.AudioLevelEffect, 0, Math.Max(1, this.Duration), FrameRate);
                        _audioLevel.Parent = this;
                        this.DurationChanged += new DurationChangedEventHandler(AudioTrack_DurationChanged);
                    }

                return _audioLevel;
            }
        }

        void AudioTrack_DurationChanged(object sender, DurationChangedEventArgs e)
        {
            if (_audioLevel != null)
            {
                // The length is floored at 1 frame, as when the effect was created.
                _audioLevel.NativeMediaDuration = Math.Max(1, this.Duration);
            }
        }


        public override string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(base.Name))
                {
                    return base.Name;
                }
                else
                {
                    // The default name depends on Index, which is why the Index setter raises a
                    // Name change.
                    return NVResources.Strings.EditingAudio + " " + Index;
                }
            }
            set
            {
                // The comparison is against the displayed name, so assigning the current default
                // text stores nothing.
                if (this.Name != value)
                {
                    // An empty value becomes the music or narration label when this track holds
                    // that role in its timeline; otherwise the empty value is stored and the
                    // default name shows.
                    if (string.IsNullOrEmpty(value))
                    {
                        Timeline timeline = FindParent<Timeline>();
                        if (timeline.MusicTrack == this)
                        {
                            value = NVResources.Strings.EditingMusic;
                        }
                        else if (timeline.NarrationTrack == this)
                        {
                            value = NVResources.Strings.EditingNarration;

                        }
                    }
                    base.Name = value;
                }
            }
        }


        public override TrackType Type
        {
            get { return TrackType.Audio; }
        }

        public TrackAudioViewMode ViewMode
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
                return AssetType.Audio | AssetType.Music;
            }
        }

        internal int Index 
        {
            get { return _index; }
            set
            {
                // A Name notification is raised because the default name embeds this number.
                if (_index != value)
                {
                    _index = value;
                    NotifyPropertyChanged("Name");
                }

            }
        }

        public AudioTrack(string name) : base(name)
        {
            
        }



        internal AudioTrack(string name, DataNode parent)
            : base(name)
        {
            this.Parent = parent;
        }

        /// <summary>
        /// Lays the movie theme music of the track's first item end to end until the track lasts the
        /// given duration, or as long as the main video track when the duration is 0; the last piece
        /// is cut there.
        /// </summary>
        internal void FitThemeMusicToProject(Timeline timeline, long duration)
        {
            if (timeline == null || this.Items.Count == 0)
            {
                return;
            }

            // A duration of 0 or less means "as long as the main video track".
            if (duration <= 0 && timeline.MainVideoTrack != null)
            {
                duration = timeline.MainVideoTrack.Duration;
            }

            VisualItem music = this.Items[0];
            long endTime = duration;
            // If the target end is at or before the first item's start, nothing is changed.
            if (endTime <= music.StartTime)
            {
                return;
            }

            // All items except the first are removed in Overlap mode, so the track is rebuilt from
            // the first item alone.
            if (this.Items.Count > 1)
            {
                List<VisualItem> pieces = new List<VisualItem>(this.Items);
                pieces.RemoveAt(0);
                this.Remove(pieces, TrackOperateMode.Overlap, true);
            }

            VisualItem last = music;
            // Example: first item at 0 lasting 100, end 250. Clones go at 100 and 200, and the
            // last one ends at 300.
            while (last.StartTime + last.Duration < endTime)
            {
                VisualItem next = music.Clone() as VisualItem;
                next.StartTime = last.StartTime + last.Duration;
                // Each clone starts exactly where the previous piece ends and is inserted in
                // Overwrite mode.
                this.Insert(next, TrackOperateMode.Overwrite);
                last = next;
            }

            if (last.StartTime + last.Duration > endTime)
            {
                // The last piece is trimmed from the right by the negative overhang, -50 in the
                // example, so it ends at endTime.
                last.Trim(false, endTime - (last.StartTime + last.Duration));
            }
        }
    }
}
