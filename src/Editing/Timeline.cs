/*
 * Holds the ordered track list of one editing project and derives timeline-wide values from it.
 * Duration is the maximum end over every track and each video track's paired audio track, the
 * first frame is the minimum start, and the work-area marks are derived from those until the user
 * has set both. The list runs top to bottom as master effect track, an optional subtitle track,
 * the video tracks, then music and narration as the last two entries, and several accessors find
 * tracks by those positions. TrackCollection hooks each added track's duration events into
 * OnTrackDurationChanged, which updates Duration and raises the change events. Public track and
 * mark edits record ListUndoUnit or ObjectUndoUnit entries in the editing item's history, while
 * the explicit IUndoableList members insert and remove single tracks without recording. Initialize
 * must run after construction, because the track list and chapter manager are created there.
 */
using SelleVan.Common;
using System;
using SelleVan.Utilities.UndoRedo;
using System.Collections.ObjectModel;
using System.Linq;
using SelleVan.Movie.Interface;
using System.Collections.Generic;
using SelleVan.Editing.Internal;
using SelleVan.NVResources;

namespace SelleVan.Editing
{
    /// <summary>
    /// Class of define Timeline object.
    /// </summary>
    public sealed class Timeline : DataNode, IUndoableList<Track>, IUndoableObject, IDisposable, IMovie
    {
        #region IMovie Members

        /// <summary>
        /// Gets and sets the ID of movie.
        /// </summary>
        public MovieId Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// Each timeline gets a fresh MovieId when it is constructed, and the Id setter can replace
        /// it afterwards.
        /// </summary>
        private MovieId _id = MovieId.NewID();

        #region ITimeline Members

        /// <summary>
        /// Event of TimelineMarkChangeEvent
        /// </summary>
        public event TimelineMarkChangeEventHandler MarkChanged;

        /// <summary>
        /// Event of TimelineDurationChangeEvent
        /// </summary>
        public event TimelineDurationChangeEventHandler DurationChanged;

        /// <summary>
        /// Event of CurrentTimeChanged
        /// </summary>
        public event EventHandler CurrentTimeChanged;
        /// <summary>
        /// Event of TimelineChanged
        /// </summary>
        public event TimelineChangedEventHandler TimelineChanged;

        /// <summary>
        /// Event of OutOfLimitObject
        /// </summary>
        public event EventHandler OutOfLimitationObjectsHandler;

        Guid _linkTimelineId;
        /// <summary>
        /// The guid of doc corresponded to the single timeline,this is only used In session save and load. 
        /// </summary>
        public Guid LinkTimelineId
        {
            get { return _linkTimelineId; }
            set { _linkTimelineId = value; }
        }

        long _currentTime;
        /// <summary>
        /// Gets or sets current playback time.
        /// </summary>
        public long CurrentTime
        {
            get { return _currentTime; }
            // Raises CurrentTimeChanged only on a real change. No undo unit is recorded for the
            // playback position, and the value is not checked against Duration.
            set
            {
                if (value != _currentTime)
                {
                    _currentTime = value;
                    NotifyCurrentTimeChanged();
                }
            }
        }

        /// <summary>
        /// Gets the first DecodeOutput frame of this timeline.
        /// </summary>
        public long FirstFrame
        {
            get
            {
                // Minimum FirstFrame over all top-level tracks, or 0 when there are none.
                return GetFirstFrame(false);
            }
        }

        /// <summary>
        /// Gets the first source frame of this timeline.
        /// </summary>
        public long FirstSourceFrame
        {
            get
            {
                // Takes the same minimum on FirstSourceFrame but skips the master effect track, so
                // an effect on its own does not move the start. MarkIn falls back to this value
                // while the marks are not user-defined.
                return GetFirstFrame(true);
            }
        }

        long _duration;

        /// <summary>
        /// Gets the overall duration of all tracks in this timeline.
        /// </summary>
        public long Duration
        {
            get { return _duration; }
            // Only OnTrackDurationChanged and Clear write it. The PropertyChanged raised here is
            // separate from the DurationChanged event, which NotifyDurationChanged raises.
            internal set
            {
                if (_duration != value)
                {
                    _duration = value;
                    NotifyPropertyChanged("Duration");
                }
            }
        }

        /// <summary>
        /// OnTrackDurationChanged keeps this in step with _duration by calling GetDuration(true).
        /// PropertyChanged is the only notification for it.
        /// </summary>
        long _durationWithInvisibleItems;
        /// <summary>
        /// Gets the overall duration of all tracks in this timeline, including invisible items.
        /// </summary>
        public long DurationWithInvisilbleItems
        {
            get { return _durationWithInvisibleItems; }
            private set
            {
                if (_durationWithInvisibleItems != value)
                {
                    _durationWithInvisibleItems = value;
                    NotifyPropertyChanged("DurationWithInvisilbleItems");
                }
            }
        }

        double _zoomRatio;
        /// <summary>
        /// Gets or sez zooming ratio.
        /// </summary>
        public double ZoomRatio
        {
            get { return _zoomRatio; }
            set
            {
                if (_zoomRatio != value)
                {
                    _zoomRatio = value;
                    NotifyPropertyChanged("ZoomRatio");
                }
            }
        }

        TrackHeight _height = TrackHeight.Medium;
        /// <summary>
        /// Gets or sets the height of track.
        /// </summary>
        public TrackHeight Height
        {
            get { return _height; }
            set
            {
                _height = value;
                NotifyPropertyChanged("Height");
            }
        }

        bool _disposed;

        bool _isApplyPillarBoxFiller;

        /// <summary>
        /// Starts false, so the MarkIn and MarkOut getters report 0 and Duration until the
        /// workspace is enabled.
        /// </summary>
        bool _isWorkspaceEnabled;
        /// <summary>
        /// Gets and sets workspace is enabled.
        /// </summary>
        public bool IsWorkspaceEnabled
        {
            get { return _isWorkspaceEnabled; }
            set
            {
                if (_isWorkspaceEnabled != value)
                {
                    // The undo unit captures the old flag before the field changes.
                    ObjectUndoUnit.SetProperty(
                        this,
                        "IsWorkspaceEnabled", _isWorkspaceEnabled, value);
                    _isWorkspaceEnabled = value;
                    NotifyPropertyChanged("IsWorkspaceEnabled");

                    // Enabling broadcasts the marks the getters now return, whether user-defined
                    // or derived. Disabling broadcasts 0 and -1 directly, rather than the getters'
                    // disabled values of 0 and Duration.
                    if (_isWorkspaceEnabled)
                    {
                        NotifyPropertyChanged("MarkIn");
                        NotifyPropertyChanged("MarkOut");
                        NotifyMarkChanged(TimelineMarkChangeType.MarkIn, MarkIn);
                        NotifyMarkChanged(TimelineMarkChangeType.MarkOut, MarkOut);
                    }
                    else
                    {
                        NotifyMarkChanged(TimelineMarkChangeType.MarkIn, 0);
                        NotifyMarkChanged(TimelineMarkChangeType.MarkOut, -1);
                    }
                }
            }
        }

        /// <summary>
        /// _markIn defaults to 0 and _markOut to -1. A negative value in either means not
        /// user-defined, and the marks count as user-defined only when both are non-negative.
        /// </summary>
        long _markIn;

        /// <summary>
        /// Gets and sets the MarkIn position.
        /// If _markIn less than 0, the MarkIn is the first frame.
        /// </summary>
        public long MarkIn
        {
            get
            {
                // With the workspace disabled MarkIn is always 0. Otherwise it is the stored value
                // once both marks are set, or the first source frame while they are not.
                if (!IsWorkspaceEnabled)
                {
                    return 0;
                }

                if (IsMarkUserDefined)
                {
                    return _markIn;
                }
                else
                {
                    return FirstSourceFrame;
                }
            }
            set
            {
                // Writes are ignored without error while the workspace is disabled, so the
                // workspace must be enabled before the marks can be set.
                if (!IsWorkspaceEnabled)
                {
                    return;
                }

                // The upper bound is the effective MarkOut, which may be derived from Duration.
                // For example, with Duration 900 and no user marks, MarkIn accepts values from 0
                // to 900.
                if (value < 0 || value > MarkOut)
                {
                    throw new ArgumentOutOfRangeException("MarkIn", "The range of MarkIn is between 0 and MarkOut.");
                }

                if (_markIn != value)
                {
                    // Undo records the raw field, which may still be its default of 0.
                    ObjectUndoUnit.SetProperty(
                        this,
                        "MarkIn", _markIn, value);
                    _markIn = value;
                    NotifyMarkChanged(TimelineMarkChangeType.MarkIn, _markIn);

                    // Setting MarkIn while _markOut is still -1 pins _markOut to its derived
                    // value, which makes both marks user-defined. For example, MarkIn = 100 with
                    // Duration 900 leaves the marks at 100 and 900, and MarkOut stops following
                    // later duration changes.
                    if (_markOut < 0)
                    {
                        _markOut = MarkOut;
                        NotifyMarkChanged(TimelineMarkChangeType.MarkOut, _markOut);
                    }

                    NotifyPropertyChanged("MarkIn");
                }
            }
        }

        long _markOut = -1;
        /// <summary>
        /// Gets and sets the MarkOut position.
        /// If _markOut less than 0, the MarkOut is the end frame.
        /// </summary>
        public long MarkOut
        {
            get
            {
                // A disabled workspace reports the whole Duration as MarkOut.
                if (!IsWorkspaceEnabled)
                {
                    return Duration;
                }

                if (IsMarkUserDefined)
                {
                    return _markOut;
                }
                else
                {
                    // Without user marks MarkOut follows Duration. An empty timeline falls back to
                    // DEFAULT_MARKOUT times FrameRate, for example 600 × 25 = 15000.
                    long d = Duration;
                    if (d == 0)
                    {
                        d = Convert.ToInt64(DEFAULT_MARKOUT * FrameRate);
                    }
                    return d;
                }
            }
            set
            {
                if (!IsWorkspaceEnabled)
                {
                    return;
                }

                // The lower bound is the effective MarkIn, which may be FirstSourceFrame while the
                // marks are derived.
                if (value < MarkIn)
                {
                    throw new ArgumentOutOfRangeException("MarkOut", "MarkOut must be larger than or equalo to MarkIn.");
                }

                if (_markOut != value)
                {
                    // The undo unit stores the effective previous MarkOut instead of the -1
                    // default, so the recorded old value is the position that was in effect.
                    long oldValue = _markOut;
                    if (oldValue < 0)
                    {
                        oldValue = MarkOut;
                    }

                    ObjectUndoUnit.SetProperty(this,
                        "MarkOut", oldValue, value);
                    _markOut = value;
                    NotifyPropertyChanged("MarkOut");
                    NotifyMarkChanged(TimelineMarkChangeType.MarkOut, MarkOut);

                    // Because _markIn starts at 0, after the first MarkOut write IsMarkUserDefined
                    // is normally true and MarkIn reads the stored value instead of
                    // FirstSourceFrame. Only a negative _markIn is pinned here to its derived
                    // value.
                    if (_markIn < 0)
                    {
                        _markIn = MarkIn;
                        NotifyMarkChanged(TimelineMarkChangeType.MarkIn, MarkIn);
                    }
                }
            }
        }

        /// <summary>
        /// The MarkOut getter multiplies this by FrameRate when Duration is 0.
        /// </summary>
        const long DEFAULT_MARKOUT = 600;

        /// <summary>
        /// Size of the default express-mode list: master effects, two video tracks, music and
        /// narration. RemoveTrack does nothing unless the list holds more tracks than this.
        /// BASIC_TRACK_NUM - 2, which is 3, is the offset from the end of the list to the lowest
        /// video slot, just above music and narration.
        /// </summary>
        const int BASIC_TRACK_NUM = 5;

        /// <summary>
        /// Gets a value indicating whether MarkIn and MarkOut is user defined value.
        /// </summary>
        public bool IsMarkUserDefined
        {
            get
            {
                return (_markIn >= 0) && (_markOut >= 0);
            }
        }

        ReadOnlyObservableCollection<Track> _readOnlyTracks;
        /// <summary>
        /// Gets a read only track collection.
        /// </summary>
        public ReadOnlyObservableCollection<Track> ReadOnlyTracks
        {
            get
            {
                // Created lazily over the current _tracks instance. Clear resets it because
                // CreateDefaultTracks replaces _tracks with a new collection.
                if (_readOnlyTracks == null)
                {
                    _readOnlyTracks = new ReadOnlyObservableCollection<Track>(_tracks);
                }
                return _readOnlyTracks;
            }
        }

        /// <summary>
        /// Gets a value indicating whether timeline has empty track.
        /// </summary>
        public bool HasEmptyTracks
        {
            get
            {
                // Only a list larger than the default layout can have removable tracks. The checks
                // mirror RemoveEmptyTracks. The first loop walks upward from the lowest video slot
                // (Count - 3) to index 2 and stops at the first video track whose video and audio
                // halves are both visible, which is the main track.
                if (_tracks.Count > BASIC_TRACK_NUM)
                {
                    int pos = _tracks.Count - (BASIC_TRACK_NUM - 2);
                    for (int i = _tracks.Count - (BASIC_TRACK_NUM - 2); i > 1; i--)
                    {
                        VideoTrack videoTrack = _tracks[i] as VideoTrack;
                        if (videoTrack != null)
                        {
                            // Below the main track, a partly hidden track with no audio items
                            // counts as empty.
                            if (videoTrack.IsVisible && videoTrack.AudioTrack.IsVisible)
                            {
                                pos = i;
                                break;
                            }
                            else if (videoTrack.AudioTrack.Items.Count == 0)
                            {
                                return true;
                            }
                        }
                    }

                    // Above the main track the scan starts at index 1 and stops before pos - 1, so
                    // the track directly above the main track (TextTrack) is never reported. Here
                    // a visible half with no items counts as empty. For example, with 7 tracks and
                    // the main track at index 4, indexes 1 and 2 are checked and index 3 is
                    // skipped.
                    for (int i = 1; i < pos - 1; i++)
                    {
                        VideoTrack videoTrack = _tracks[i] as VideoTrack;
                        if (videoTrack != null)
                        {
                            if ((videoTrack.IsVisible && videoTrack.Items.Count == 0) ||
                                (videoTrack.AudioTrack.IsVisible && videoTrack.AudioTrack.Items.Count == 0))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Created by CreateTimeline, so it is null until Initialize runs.
        /// </summary>
        ChapterManager _chapterManager;
        /// <summary>
        /// Gets chapter manager.
        /// </summary>
        public ChapterManager ChapterManager
        {
            get { return _chapterManager; }
        }

        ObservableCollection<GuideLine> _guideLines;
        /// <summary>
        /// Gets all the guide lines information.
        /// </summary>
        public ObservableCollection<GuideLine> GuideLines
        {
            // Created on first access and kept for the life of the timeline; Clear does not
            // replace it.
            get
            {
                if (_guideLines == null)
                {
                    _guideLines = new ObservableCollection<GuideLine>();
                }
                return _guideLines;
            }
        }
        #endregion ITimeline Members

        #region HiddenMembers

        internal ObservableCollection<Track> Tracks
        {
            // Live internal collection. Inserting or removing through it directly bypasses the
            // undo recording and the UpdateTracksIndex renumbering that the public track methods
            // perform.
            get { return _tracks; }
        }

        public bool IsExistItemsOnTrack
        {
            get
            {
                // Checks only each track's own items; audio items held on a video track's paired
                // AudioTrack are not examined.
                if (Tracks != null && Tracks.Count > 0)
                {
                    foreach (var track in Tracks)
                    {
                        if (track.Items.Count > 0)
                            return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Get master effect track
        /// </summary>
        public EffectTrack EffectTrack
        {
            get
            {
                // Index 0 holds the master effect track that CreateDefaultTracks creates first.
                // The cast gives null if some other track type sits there.
                return Tracks[0] as EffectTrack;
            }
        }

        /// <summary>
        /// Get Text Track.
        /// </summary>
        public VideoTrack TextTrack
        {
            get
            {
                // The text track is the entry immediately above MainVideoTrack in the list. In the
                // express layout the main track is at index 2 and the text track at index 1; in
                // advanced mode they are at 3 and 2.
                int index = _tracks.IndexOf(MainVideoTrack);

                return _tracks[index - 1] as VideoTrack;
            }
        }

        /// <summary>
        /// Get Subtitle Track
        /// </summary>
        public SubtitleTrack SubtitleTrack
        {
            get
            {
                // Returns the first SubtitleTrack in the list. CreateDefaultTracks adds one only
                // in AdvancedMode, so express timelines return null.
                foreach (var track in _tracks.OfType<SubtitleTrack>())
                {
                    return track;
                }
                return null;
            }
        }

        /// <summary>
        /// Get all timeline tracks
        /// </summary>
        public List<Track> AllTimelineTracks
        {
            get
            {
                List<Track> allTracks = new List<Track>();

                // Builds a new list on each call in reverse order, from narration at the bottom up
                // to the master effect track. Paired audio tracks are not included.
                for (int i = Tracks.Count - 1; i >= 0; i--)
                {
                    allTracks.Add(_tracks[i]);

                }

                return allTracks;
            }
        }

        /// <summary>
        /// Get main video track.
        /// </summary>
        public VideoTrack MainVideoTrack
        {
            get
            {
                // Scans upward from the lowest video slot (Count - 3) to index 1 and returns the
                // lowest track whose video and audio halves are both visible. For example, after
                // AddTrack(false, true) in express mode the list is Effect, V, V, A, Music,
                // Narration; the scan skips the audio-only track at index 3 and returns index 2.
                for (int i = (_tracks.Count - (BASIC_TRACK_NUM - 2)); i > 0; i--)
                {
                    VideoTrack vt = _tracks[i] as VideoTrack;
                    if (vt != null && vt.IsVisible && vt.AudioTrack.IsVisible)
                    {
                        return vt;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Get Music track.
        /// </summary>
        public AudioTrack MusicTrack
        {
            get
            {
                // Relies on music being the second-to-last entry, which AddTrack preserves by
                // inserting audio-only tracks at Count - 2. Returns null when that entry is hidden
                // or is not an AudioTrack.
                if (_tracks.Count > 1)
                {
                    AudioTrack at = _tracks[_tracks.Count - 2] as AudioTrack;
                    if (at != null && at.IsVisible)
                    {
                        return at;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Get Voice track
        /// </summary>
        public AudioTrack NarrationTrack
        {
            get
            {
                if (_tracks.Count > 1)
                {
                    // Narration is the last entry in the list, because CreateDefaultTracks appends
                    // it after music and no insert goes past Count - 2.
                    AudioTrack at = _tracks[_tracks.Count - 1] as AudioTrack;
                    if (at != null && at.IsVisible)
                    {
                        return at;
                    }
                }
                return null;
            }
        }

        MovieMode _movieMode = MovieMode.ExpressMode;
        /// <summary>
        /// Gets and sets the movie mode, which shoule be expression or advanced now
        /// </summary>
        public MovieMode MovieMode
        {
            get { return _movieMode; }
            set
            {
                // Changing the mode later only raises PropertyChanged. Whether a subtitle track
                // exists depends on the mode in effect when CreateDefaultTracks last ran.
                if (_movieMode != value)
                {
                    _movieMode = value;
                    NotifyPropertyChanged("MovieMode");
                }
            }
        }

        /// <summary>
        /// Combined with the undo history by IsChanged, which resets it when asked to clear.
        /// </summary>
        public bool IsModified { get; set; }

        public bool IsSlideshow
        {
            get
            {
                bool isAddedPics = false;
                // When the configuration enables encoding slideshows as movies, the loop is
                // skipped and the result is always false. Otherwise the timeline counts as a
                // slideshow only if at least one video track has items, none of those items is a
                // VideoItem or TextItem, and no more than one video track is populated.
                if (!EditingSolution.Configuration.Projects.IsEncodeSlideshowAsMovieEnable)
                {
                    int trackNum = 0;
                    foreach (Track track in _tracks)
                    {
                        // The count is checked at the top of the next iteration. A second
                        // populated video track raises trackNum to 2, and the check on the
                        // following track then returns false.
                        if (trackNum > 1)
                        {
                            return false;
                        }

                        VideoTrack videoTrack = track as VideoTrack;
                        if (videoTrack != null && videoTrack.Items.Count > 0)
                        {
                            trackNum++;
                            isAddedPics = true;
                            foreach (VisualItem item in videoTrack.Items)
                            {
                                // A single VideoItem or TextItem on any populated video track
                                // disqualifies the timeline at once.
                                if (item is VideoItem || item is TextItem)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }

                return isAddedPics;
            }
        }

        Guid _associatedAuthoringMenu = Guid.Empty;
        public Guid AssociatedAuthoringMenu
        {
            get { return _associatedAuthoringMenu; }
            set { _associatedAuthoringMenu = value; }
        }

        internal int InsertedSourceCount { get; set; }
        internal bool IsAllowedToInsert
        {
            get
            {
                // DisableLimitationObjectsCheck bypasses the limit entirely. Otherwise the count
                // is compared strictly with the configured ObjectLimitation; for example, with a
                // limit of 300, inserting is allowed at 299 and refused at 300.
                return DisableLimitationObjectsCheck || InsertedSourceCount < EditingSolution.Configuration.Timeline.ObjectLimitation;
            }
        }

        internal bool DisableLimitationObjectsCheck { get; set; }

        Guid _appliedMovieThemeID = Guid.Empty;
        public Guid AppliedMovieThemeID
        {
            get { return _appliedMovieThemeID; }
            set
            {
                // An undo unit is recorded on every write, even when the value is the same. The
                // new ID is also pushed to EditingSolution.ConfigurationThemeGuid, so the
                // configuration tracks the timeline.
                ObjectUndoUnit.SetProperty(
                    this,
                    "AppliedMovieThemeID",
                    _appliedMovieThemeID,
                    value);
                _appliedMovieThemeID = value;
                EditingSolution.ConfigurationThemeGuid = value;
            }
        }

        bool _appliedMovieThemeMusicEnabled = true;
        public bool AppliedMovieThemeMusicEnabled
        {
            get { return _appliedMovieThemeMusicEnabled; }
            set
            {
                // Records the old flag for undo, then mirrors the new one into the movie wizard
                // configuration before storing it.
                ObjectUndoUnit.SetProperty(
                    this,
                    "AppliedMovieThemeMusicEnabled",
                    _appliedMovieThemeMusicEnabled,
                    value);
                EditingSolution.Configuration.MovieWizard.IsThemeMusicEnabled = value;
                _appliedMovieThemeMusicEnabled = value;
            }
        }

        bool _appliedMovieThemePanZoomEnabled = true;
        public bool AppliedMovieThemePanZoomEnabled
        {
            get { return _appliedMovieThemePanZoomEnabled; }
            set
            {
                // Same pattern as the music flag: undo unit first, then the movie wizard
                // configuration, then the field.
                ObjectUndoUnit.SetProperty(
                    this,
                    "AppliedMovieThemePanZoomEnabled",
                    _appliedMovieThemePanZoomEnabled,
                    value);
                EditingSolution.Configuration.MovieWizard.IsPanZoomEnabled = value;
                _appliedMovieThemePanZoomEnabled = value;
            }
        }


        bool _appliedSceneDetection = false;
        /// <summary>
        /// Apply Scene Detection
        /// </summary>
        public bool AppliedSceneDetection
        {
            get { return _appliedSceneDetection; }
            set
            {
                // Recorded for undo on every write and mirrored into the movie wizard's
                // ApplySceneDetection setting.
                ObjectUndoUnit.SetProperty(
                    this,
                    nameof(AppliedSceneDetection),
                    _appliedSceneDetection,
                    value);
                EditingSolution.Configuration.MovieWizard.ApplySceneDetection = value;
                _appliedSceneDetection = value;
            }
        }

        double _appliedMovieThemeMusicBalance = 40;
        public double AppliedMovieThemeMusicBalance
        {
            get { return _appliedMovieThemeMusicBalance; }
            set
            {
                // The balance starts at 40 and is mirrored into the movie wizard's MusicBalance
                // after the undo unit is recorded.
                ObjectUndoUnit.SetProperty(
                    this,
                    "AppliedMovieThemeMusicBalance",
                    _appliedMovieThemeMusicBalance,
                    value);
                EditingSolution.Configuration.MovieWizard.MusicBalance = value;
                _appliedMovieThemeMusicBalance = value;
            }
        }
		
		

        /// <summary>
        /// Indicate if any items from movie theme has been added to timeline
        /// </summary>
        public bool HasMovieThemeItem
        {
            get
            {
                // Examines only top-level track items, not the items on a video track's paired
                // AudioTrack.
                foreach (Track t in this.Tracks)
                {
                    foreach (VisualItem item in t.Items)
                    {
                        if (item.GroupType == ItemGroupType.MovieWizard)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        internal double FrameRate
        {
            // Read through MySetting on every access. TrackCollection assigns the value to each
            // track at the moment the track is added.
            get { return MySetting.FrameRate.DoubleValue; }
        }

        internal SelleVan.Assets.Interface.ILibrary MyLibrary
        {
            get
            {
                // Looked up from EditingSolution by _editId on every access; nothing is cached on
                // the timeline.
                return EditingSolution.GetEditingItem(_editId).Library;
            }
        }

        internal SelleVan.MovieOption.Interface.IMovieSetting MySetting
        {
            get
            {
                // Same per-access lookup as MyLibrary, here returning the editing item's movie
                // settings.
                return EditingSolution.GetEditingItem(_editId).Setting;
            }
        }

        /// <summary>
        /// Key into EditingSolution for the library, settings and undo history. It is set once by
        /// the constructor.
        /// </summary>
        int _editId;
        internal IEnumerable<Track> AllTracks
        {
            get
            {
                // Yields each top-level track, followed immediately by its paired AudioTrack when
                // it is a VideoTrack, so the two halves come out adjacent.
                foreach (Track track in Tracks)
                {
                    yield return track;

                    VideoTrack videoTrack = track as VideoTrack;
                    if (videoTrack != null)
                    {
                        yield return (videoTrack as VideoTrack).AudioTrack;
                    }
                }
            }
        }

        internal IEnumerable<VisualItem> AllMainVideoTrackItems
        {
            get
            {
                // Yields only ungrouped VideoItems (GroupID equal to Guid.Empty) from the video
                // half of the main track, and nothing when there is no main track.
                VideoTrack vt = MainVideoTrack;
                if (vt != null)
                {
                    foreach (VisualItem item in vt.Items)
                    {
                        if (item is VideoItem)
                        {
                            if ((item as SourceItem).GroupID == Guid.Empty)
                                yield return item;
                        }
                    }
                }
            }
        }

        internal IEnumerable<VisualItem> AllTrackOtherItems
        {
            get
            {
                // Yields what AllMainVideoTrackItems leaves out. That means all items of other
                // video tracks and non-video tracks, and every main-track item except ungrouped
                // VideoItems.
                foreach (Track track in Tracks)
                {
                    VideoTrack videoTrack = track as VideoTrack;
                    if (videoTrack != null)
                    {
                        if (videoTrack != MainVideoTrack)
                        {
                            foreach (VisualItem item in videoTrack.Items)
                            {
                                yield return item;
                            }
                        }
                        else
                        {
                            foreach (VisualItem item in videoTrack.Items)
                            {
                                if (item is VideoItem)
                                {
                                    if ((item as SourceItem).GroupID == Guid.Empty)
                                        continue;
                                }
                                yield return item;
                            }
                        }

                        // Audio on any video track's paired AudioTrack is skipped only when it is
                        // linked to an item on the main track. Unlinked audio, audio linked
                        // elsewhere and non-source items are all yielded.
                        foreach (VisualItem item in videoTrack.AudioTrack.Items)
                        {
                            if (item is SourceItem)
                            {
                                SourceItem sitem = item as SourceItem;
                                if (sitem.LinkedItem != null)
                                {
                                    if (sitem.LinkedItem.FindParent<Track>() != MainVideoTrack)
                                        yield return item;
                                }
                                else
                                {
                                    yield return item;
                                }
                            }
                            else
                                yield return item;
                        }
                    }
                    else
                    {
                        foreach (VisualItem item in track.Items)
                        {
                            yield return item;
                        }
                    }
                }
            }
        }

        internal IEnumerable<VisualItem> AllTrackItems
        {
            get
            {
                // Covers every item. For each track that is its own items, and for a video track
                // it adds the items of its paired AudioTrack right after the video items.
                foreach (Track track in Tracks)
                {
                    VideoTrack videoTrack = track as VideoTrack;
                    if (videoTrack != null)
                    {
                        foreach (VisualItem item in videoTrack.Items)
                        {
                            yield return item;
                        }

                        foreach (VisualItem item in videoTrack.AudioTrack.Items)
                        {
                            yield return item;
                        }
                    }
                    else
                    {
                        foreach (VisualItem item in track.Items)
                        {
                            yield return item;
                        }
                    }
                }
            }
        }

        public IEnumerable<VisualItem> AllVideoAndImageItems
        {
            get
            {
                // Scans only the video halves of video tracks and yields only ImageItem and
                // VideoItem instances.
                foreach (Track track in Tracks)
                {
                    VideoTrack videoTrack = track as VideoTrack;
                    if (videoTrack != null)
                    {
                        foreach (VisualItem item in videoTrack.Items)
                        {
                            if (item is ImageItem || item is VideoItem)
                                yield return item;
                        }
                    }
                }
            }
        }

        internal int ObjectsNumberInTimeline
        {
            get
            {
                // An AudioItem linked to another item is not counted on its own. Every SourceItem
                // also adds its CustomEffects count and one for each fade transition present. For
                // example, a video item with two custom effects and a fade-in counts 1 + 2 + 1 =
                // 4.
                int count = 0;
                foreach (VisualItem item in AllTrackItems)
                {
                    if ((item is AudioItem) && ((item as AudioItem).LinkedItem != null))
                    {
                        //no count to reduce performance 
                    }
                    else
                    {
                        count++;
                    }

                    if (item is SourceItem)
                    {
                        SourceItem sitem = item as SourceItem;
                        count += sitem.CustomEffects.Count;

                        if (sitem.FadeInTransition != null)
                        {
                            count++;

                        }

                        if (sitem.FadeOutTransition != null)
                        {
                            count++;

                        }
                    }
                }
                return count;
            }
        }

        #endregion HiddenMembers

        #endregion IMovie Members

        #region Track Operations

        /// <summary>
        /// Track list that wires each inserted track into the timeline. It connects the duration
        /// and linkage events and sets the undo history, parent and frame rate. It does the same
        /// for a video track's paired AudioTrack, whose parent is the video track rather than the
        /// timeline.
        /// </summary>
        private class TrackCollection : ObservableCollection<Track>
        {
            public TrackCollection(Timeline timeline)
            {
                Timeline = timeline;
            }

            private Timeline Timeline { get; set; }

            /// <summary>
            /// Adds the tracks one by one, so each raises its own Add notification and its own
            /// TimelineChanged.
            /// </summary>
            public void Add(IList<Track> tracks)
            {
                foreach (Track track in tracks)
                {
                    Add(track);
                }
            }

            protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        foreach (Track track in e.NewItems)
                        {
                            // This subscription keeps Timeline.Duration current: whenever any
                            // track's duration changes, OnTrackDurationChanged rescans all tracks.
                            track.DurationChanged += new DurationChangedEventHandler(Timeline.OnTrackDurationChanged);
                            track.LinkageItemChanged += new LinkageItemChangedEventHandler(ItemHelper.OnLinkageItemChanged);
                            track.UndoHistory = Timeline.UndoHistory;
                            track.Parent = Timeline;
                            track.FrameRate = Timeline.FrameRate;

                            VideoTrack vt = track as VideoTrack;
                            if (vt != null)
                            {
                                vt.AudioTrack.DurationChanged += new DurationChangedEventHandler(Timeline.OnTrackDurationChanged);
                                vt.AudioTrack.LinkageItemChanged += new LinkageItemChangedEventHandler(ItemHelper.OnLinkageItemChanged);
                                vt.AudioTrack.UndoHistory = Timeline.UndoHistory;
                                vt.AudioTrack.Parent = vt;
                                vt.AudioTrack.FrameRate = Timeline.FrameRate;
                            }
                        }


                        // Raised for each Add notification, before base.OnCollectionChanged
                        // notifies collection observers such as the read-only wrapper.
                        Timeline.NotifyTimelineChanged(new TimelineChangedEventArgs(TimelineChangeAction.AddTrack));

                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        foreach (Track track in e.OldItems)
                        {
                            // Delegates compare equal by target and method, so removing a newly
                            // created delegate detaches the handler that was added earlier.
                            track.DurationChanged -= new DurationChangedEventHandler(Timeline.OnTrackDurationChanged);
                            track.LinkageItemChanged -= new LinkageItemChangedEventHandler(ItemHelper.OnLinkageItemChanged);

                            VideoTrack vt = track as VideoTrack;
                            if (vt != null)
                            {
                                vt.AudioTrack.DurationChanged -= new DurationChangedEventHandler(Timeline.OnTrackDurationChanged);
                                vt.AudioTrack.LinkageItemChanged -= new LinkageItemChangedEventHandler(ItemHelper.OnLinkageItemChanged);
                            }
                        }

                        Timeline.NotifyTimelineChanged(new TimelineChangedEventArgs(TimelineChangeAction.RemoveTrack));
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                        // Reordering tracks is not supported, and moving a track through the
                        // collection throws NotSupportedException.
                        throw new NotSupportedException();
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                        // The old tracks are detached and the new ones are wired to the timeline's
                        // events and undo history. TimelineChanged then reports the replacement
                        // with the AddTrack action.
                        foreach (Track track in e.OldItems)
                        {
                            track.DurationChanged -= new DurationChangedEventHandler(Timeline.OnTrackDurationChanged);
                            track.LinkageItemChanged -= new LinkageItemChangedEventHandler(ItemHelper.OnLinkageItemChanged);

                            VideoTrack vt = track as VideoTrack;
                            if (vt != null)
                            {
                                vt.AudioTrack.DurationChanged -= new DurationChangedEventHandler(Timeline.OnTrackDurationChanged);
                                vt.AudioTrack.LinkageItemChanged -= new LinkageItemChangedEventHandler(ItemHelper.OnLinkageItemChanged);
                            }
                        }

                        foreach (Track track in e.NewItems)
                        {
                            track.DurationChanged += new DurationChangedEventHandler(Timeline.OnTrackDurationChanged);
                            track.LinkageItemChanged += new LinkageItemChangedEventHandler(ItemHelper.OnLinkageItemChanged);
                            track.UndoHistory = Timeline.UndoHistory;

                            VideoTrack vt = track as VideoTrack;
                            if (vt != null)
                            {
                                vt.AudioTrack.DurationChanged += new DurationChangedEventHandler(Timeline.OnTrackDurationChanged);
                                vt.AudioTrack.LinkageItemChanged += new LinkageItemChangedEventHandler(ItemHelper.OnLinkageItemChanged);
                                vt.AudioTrack.UndoHistory = Timeline.UndoHistory;
                            }
                        }

                        Timeline.NotifyTimelineChanged(new TimelineChangedEventArgs(TimelineChangeAction.AddTrack));
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                        // A Reset is handled only when the event carries OldItems.
                        if (e.OldItems != null)
                        {
                            foreach (Track track in e.OldItems)
                            {
                                track.DurationChanged -= new DurationChangedEventHandler(Timeline.OnTrackDurationChanged);
                                track.LinkageItemChanged -= new LinkageItemChangedEventHandler(ItemHelper.OnLinkageItemChanged);

                                VideoTrack vt = track as VideoTrack;
                                if (vt != null)
                                {
                                    vt.AudioTrack.DurationChanged -= new DurationChangedEventHandler(Timeline.OnTrackDurationChanged);
                                    vt.AudioTrack.LinkageItemChanged -= new LinkageItemChangedEventHandler(ItemHelper.OnLinkageItemChanged);
                                }
                            }
                            Timeline.NotifyTimelineChanged(new TimelineChangedEventArgs(TimelineChangeAction.RemoveTrack));
                        }
                        break;
                }
                // Collection observers are notified last, after the tracks have been wired and
                // TimelineChanged has fired.
                base.OnCollectionChanged(e);
            }
        }

        /// <summary>
        /// Try get Track Item from a specified ID
        /// </summary>
        public IMovieItem GetMovieItem(ItemId id)
        {
            // Linear search over every item, including those on paired audio tracks. Returns null
            // when no item has the given ItemID.
            foreach (VisualItem item in AllTrackItems)
            {
                if (((IMovieItem)item).ItemID == id)
                    return item;
            }

            return null;
        }

        #endregion Track Operations

        /// <summary>
        /// Ordered top to bottom: master effects at 0, an optional subtitle track, the video
        /// tracks, then music and narration as the last two. It is null until Initialize, and
        /// CreateDefaultTracks replaces it.
        /// </summary>
        TrackCollection _tracks;

        /// <summary>
        /// Initializes a new instance of the Timeline class.
        /// </summary>
        public Timeline(MovieMode mode, int editId)
        {
            // Only records the mode and the editing item key; no tracks or chapter manager exist
            // until Initialize runs.
            _movieMode = mode;

            _editId = editId;
        }

        /// <summary>
        /// A override of destructor which called when the object's finalization is requested.
        /// </summary>
        ~Timeline()
        {
            // The finalizer path calls Dispose(false), and Dispose() suppresses it.
            Dispose(false);
        }

        /// <summary>
        /// Initializes a timeline with its components.
        /// </summary>
        public void Initialize()
        {
            // Must run once after construction. It reads FrameRate, so the editing item for
            // _editId must already be able to supply its settings.
            CreateTimeline();
        }

        /// <summary>
        /// Adds a video track.
        /// </summary>
        /// <param name="hasVideo">Specifies whether track has video.</param>
        /// <param name="hasAudio">Specifies whether track has audio.</param>
        public void AddTrack(bool hasVideo, bool hasAudio)
        {
            // With this overload a track with video goes to the top of the video stack, just below
            // the subtitle track or the master effect track.
            AddTrack(hasVideo, hasAudio, GetTopVideoTrackIndex());
        }

        internal int GetTopVideoTrackIndex()
        {
            // The top video slot is the index after the first SubtitleTrack, or 1 (right after the
            // master effect track) when there is none. That gives 2 in advanced mode and 1 in
            // express mode.
            for (int i = 0; i < _tracks.Count; i++)
            {
                if (_tracks[i] is SubtitleTrack)
                {
                    return (i + 1);
                }
            }

            return 1;
        }

        /// <summary>
        /// Get Top Video Track
        /// </summary>
        public VideoTrack TopVideoTrack
        {
            get
            {
                // Returns the first VideoTrack from the top of the list, whichever halves are
                // visible, or null if there are none.
                foreach (Track track in _tracks)
                {
                    VideoTrack result = track as VideoTrack;
                    if (result != null)
                    {
                        return result;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Adds a video track.
        /// </summary>
        /// <param name="hasVideo">Specifies whether track has video.</param>
        /// <param name="hasAudio">Specifies whether track has audio.</param>
        /// <param name="index">Specifies the index of track.</param>
        public void AddTrack(bool hasVideo, bool hasAudio, int index)
        {
            // At least one half must be visible; a request with both halves hidden is rejected.
            if (!hasVideo && !hasAudio)
            {
                throw new ArgumentException("One visible track is required.");
            }

            // Every new track is a VideoTrack with a paired AudioTrack; the two flags only hide
            // one half or the other.
            VideoTrack vt = new VideoTrack(null, this);
            vt.IsVisible = hasVideo;
            vt.AudioTrack.IsVisible = hasAudio;

            if (hasVideo)
            {
                // The track is inserted at the requested index and recorded as an undo unit at
                // that same index.
                _tracks.Insert(index, vt);
                ListUndoUnit<Track>.ListInsert(this, vt, index);
            }
            else
            {
                // Audio-only tracks ignore index and go just above music and narration, below
                // every video track, so MusicTrack and NarrationTrack keep their positions at the
                // end. In the five-track express layout this is index 3.
                int trackIndex = _tracks.Count - 2;
                _tracks.Insert(trackIndex, vt);
                ListUndoUnit<Track>.ListInsert(this, vt, trackIndex);
            }
			

            // The video tracks are renumbered from the bottom after every insert.
            UpdateTracksIndex();
        }

        /// <summary>
        /// Adds a video track.
        /// </summary>
        /// <param name="hasVideo">Specifies whether track has video.</param>
        /// <param name="hasAudio">Specifies whether track has audio.</param>
        /// <param name="items">Video items to be added.</param>
        /// <param name="startTime">Video items start time.</param>
        public void AddTrack(bool hasVideo, bool hasAudio, IList<VisualItem> items, long startTime)
        {
            // The track is added first. The items are then inserted at startTime with
            // TrackOperateMode.Normal, or skipped when the list is null or empty.
            AddTrack(hasVideo, hasAudio);

            if (items != null && items.Count > 0)
            {
                // The track at this index is the one just inserted.
                int trackIndex = hasVideo ? GetTopVideoTrackIndex() : _tracks.Count - (BASIC_TRACK_NUM - 2);
                _tracks[trackIndex].Insert(items, startTime, TrackOperateMode.Normal);
            }

        }

        /// <summary>
        /// Adds specified track to timeline.
        /// </summary>
        /// <param name="track">Specifies the track to be added.</param>
        public void AddTrack(VideoTrack track)
        {
            if (track == null)
            {
                throw new ArgumentException("Added VideoTrack can not be null.");
            }

            // An existing track always goes to the top of the video stack, whichever of its halves
            // are visible.
            int index = GetTopVideoTrackIndex();
            _tracks.Insert(index, track);
            ListUndoUnit<Track>.ListInsert(this, track, index);
            
            UpdateTracksIndex();

            // A track that already holds items changes the timeline duration, so the duration is
            // recomputed here. The event arguments carry zeros because OnTrackDurationChanged
            // ignores them and rescans every track.
            if (track.Items.Count > 0 || track.AudioTrack.Items.Count > 0)
            {
                OnTrackDurationChanged(this, new DurationChangedEventArgs(DurationChangedAction.Add, 0, 0));
            }
        }

        /// <summary>
        /// Removes specified track.
        /// </summary>
        /// <param name="track">Specifies the track to be removed.</param>
        public void RemoveTrack(Track track)
        {
            if (track == null)
            {
                throw new ArgumentNullException("track");
            }
            // Besides null, only VideoTrack and AudioTrack are accepted, so the master effect and
            // subtitle tracks cannot be removed here.
            if (!(track is VideoTrack) && !(track is AudioTrack))
            {
                throw new ArgumentException("Only video/audio track can be removed.", "track");
            }

            int index = _tracks.IndexOf(track);
            // Nothing happens for a track that is not in the list or is not a video track (music,
            // narration), or when the list holds BASIC_TRACK_NUM tracks or fewer, so the default
            // layout cannot be reduced.
            if (index >= 0 && _tracks.Count > BASIC_TRACK_NUM && track is VideoTrack)
            {
                // Removing from the collection first detaches the track's DurationChanged
                // handlers, so clearing its items afterwards no longer reaches
                // OnTrackDurationChanged.
                _tracks.RemoveAt(index);
                track.RemoveAll();
                (track as VideoTrack).AudioTrack.RemoveAll();
                // The undo unit records the index the track was taken from.
                ListUndoUnit<Track>.ListRemoveAt(this, track, index);

                UpdateTracksIndex();
            }
        }

        /// <summary>
        /// Removes the track at the specified index.
        /// </summary>
        /// <param name="index">Specifies the index of track.</param>
        public void RemoveTrack(int index)
        {
            // Out-of-range indexes, and a list at or below the default size, are ignored without
            // error.
            if (index >= 0 && index < _tracks.Count)
            {
                VideoTrack vt = _tracks[index] as VideoTrack;
                if (_tracks.Count > BASIC_TRACK_NUM && vt != null)
                {
                    _tracks.RemoveAt(index);
                    vt.RemoveAll();
                    vt.AudioTrack.RemoveAll();

                    ListUndoUnit<Track>.ListRemoveAt(this, vt, index);

                    UpdateTracksIndex();
                }
            }
        }

        /// <summary>
        /// Notify lock enabled.
        /// </summary>
        public void NotifyLockEnabled()
        {
            // Walks from the bottom of the list upward, notifying each track and, for a video
            // track, its paired AudioTrack as well.
            for (int i = (_tracks.Count - 1); i >= 0; i--)
            {
                Track track = _tracks[i];
                VideoTrack videoTrack = track as VideoTrack;
                if (videoTrack != null)
                {
                    videoTrack.NotifyLockEnabled();
                    if (videoTrack.AudioTrack != null)
                    {
                        videoTrack.AudioTrack.NotifyLockEnabled();
                    }
                }
                else
                {
                    track.NotifyLockEnabled();
                }
            }
        }

        public void LockTrackForMultiExport(bool locked)
        {
            for (int i = (_tracks.Count - 1); i >= 0; i--)
            {
                Track track = _tracks[i];
                VideoTrack videoTrack = track as VideoTrack;
                if (videoTrack != null)
                {
                    // The main video track and its audio stay unlocked whatever the flag is. Every
                    // other track, including the effect, subtitle, music and narration tracks,
                    // gets IsItemsLocked set to locked.
                    if (videoTrack == MainVideoTrack)
                    {
                        videoTrack.IsItemsLocked = false;
                        videoTrack.AudioTrack.IsItemsLocked = false;
                    }
                    else
                    {
                        videoTrack.IsItemsLocked = locked;
                        if (videoTrack.AudioTrack != null)
                        {
                            videoTrack.AudioTrack.IsItemsLocked = locked;
                        }
                    }

                }
                else
                {
                    track.IsItemsLocked = locked;
                }
            }
        }

        /// <summary>
        /// Removes unnecessary empty tracks.
        /// </summary>
        public void RemoveEmptyTracks()
        {
            // Works in two passes. pos starts at the lowest video slot (Count - 3) and ends as the
            // main track's index. currentCount starts at the default size and grows by one for
            // every partly hidden track kept below the main track, so the second pass stops
            // removing once the list is back to that size.
            int pos = _tracks.Count - (BASIC_TRACK_NUM - 2);
            int currentCount = BASIC_TRACK_NUM;
            VideoTrack tempVT = null;
            for (int i = _tracks.Count - (BASIC_TRACK_NUM - 2); i > 1; i--)
            {
                VideoTrack vt = _tracks[i] as VideoTrack;
                if (vt != null)
                {
                    // The lowest fully visible video track is the main track. It is remembered so
                    // that the upper pass never touches it.
                    if (vt.IsVisible && vt.AudioTrack.IsVisible)
                    {
                        tempVT = vt;
                        pos = i;
                        break;
                    }
                    else if (vt.AudioTrack.Items.Count == 0)
                    {
                        // A partly hidden track below the main track whose audio half is empty is
                        // removed and recorded for undo. The loop's decrement then moves to the
                        // track above, which the removal did not shift.
                        _tracks.RemoveAt(i);
                        ListUndoUnit<Track>.ListRemoveAt(this, vt, i);

                        pos--;
                        vt = null;
                    }
                    else
                    {
                        // A partly hidden track that still has audio items is kept and counted.
                        currentCount++;
                        pos++;
                    }
                }
            }

            // The upper pass runs from index 1 up to, but not including, pos - 1, so the track
            // directly above the main track is left alone. It continues only while the list is
            // larger than currentCount. For example, with Effect, V1, V2, V3, Music, Narration, V3
            // as the main track and V1 empty, only index 1 is checked: V1 is removed and five
            // tracks remain.
            for (int i = 1; _tracks.Count > currentCount && i < pos - 1; i++)
            {
                VideoTrack vt = _tracks[i] as VideoTrack;
                if (vt != null && tempVT != vt)
                {
                    // A track with no items in either half is removed. The i-- revisits the index
                    // the next track has shifted into, and pos-- follows the main track, which has
                    // moved up by one.
                    if (vt.Items.Count == 0 && vt.AudioTrack.Items.Count == 0)
                    {
                        _tracks.RemoveAt(i);
                        ListUndoUnit<Track>.ListRemoveAt(this, vt, i);

                        i--;
                        pos--;
                        vt = null;
                    }
                    else
                    {
                        // A track with items in only one half keeps that half and hides the empty
                        // one.
                        if (vt.AudioTrack.Items.Count == 0)
                        {
                            vt.AudioTrack.IsVisible = false;
                        }
                        else if (vt.Items.Count == 0)
                        {
                            vt.IsVisible = false;
                        }
                    }
                }
            }

            // The remaining video tracks are renumbered from the bottom.
            UpdateTracksIndex();
        }

        /// <summary>
        /// Gets a value indicating whether Timeline has changed.
        /// </summary>
        /// <param name="bClear">Specifies whether or not to clear the state of timeline.</param>
        /// <returns>True if timeline has changed; false, otherwise.</returns>
        public bool IsChanged(bool bClear)
        {
            // UndoHistory.IsChanged(bClear) is always called, whatever IsModified holds.
            // IsModified itself is reset whenever bClear is true.
            bool historyChanged = UndoHistory.IsChanged(bClear);
            bool isChanged = IsModified || historyChanged;
            if (bClear)
            {
                IsModified = false;
            }
            return isChanged;
        }

        /// <summary>
        /// Disposes the Timeline.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes the entire tracks of this timeline and resets owned properties.
        /// </summary>
        public void Clear()
        {
            // Playback and workspace state are reset before the tracks. Disabling the workspace
            // records an undo unit and broadcasts the cleared marks.
            Duration = 0;
            CurrentTime = 0;
            ChapterManager.RemoveAll();
            _markIn = 0;
            _markOut = DEFAULT_MARKOUT;
            IsWorkspaceEnabled = false;
            ZoomRatio = 0;
            // The old collection is emptied and then discarded, because CreateDefaultTracks builds
            // a new TrackCollection; that is why the read-only wrapper is dropped as well.
            _tracks.Clear();
            _readOnlyTracks = null;
            // UndoHistory comes from the editing item and is checked for null before it is
            // flushed.
            if (UndoHistory != null)
            {
                UndoHistory.Flush();
            }

            // Rebuilds the default layout for the current MovieMode.
            CreateDefaultTracks();
        }

        public void AfterMovieLoaded()
        {
            // Runs only in express mode. For each text item on TextTrack whose IsNeeVisible is
            // false, it finds the main-track item that VisualItemRangeCompare matches to it. When
            // that item is a CompositeItem holding text, the composite's first text item
            // subscribes to the loaded text item's TextEffectProperty changes.
            if (MovieMode == MovieMode.ExpressMode)
            {
                foreach (VisualItem item in TextTrack.Items)
                {
                    TextItem textItem = item as TextItem;
                    if (textItem != null && !textItem.IsNeeVisible)
                    {
                        IList<VisualItem> singleItem = new List<VisualItem>(1);
                        singleItem.Add(item);
                        // Intersect with the range comparer yields the main-track items the
                        // comparer treats as equal to the single text item. FirstOrDefault gives
                        // null when none match, and the type check below rejects null.
                        VisualItem mainVisualItem = MainVideoTrack.Items.Intersect(singleItem, new VisualItemRangeCompare()).ToList().FirstOrDefault();
                        if (mainVisualItem is CompositeItem)
                        {
                            CompositeItem comp = mainVisualItem as CompositeItem;
                            if (comp.TextItems.Count > 0)
                            {
                                TextItem ti = comp.TextItems[0] as TextItem;
                                if (ti != null)
                                {
                                    // Each run adds a new subscription for the same pair of items.
                                    textItem.TextEffectProperty.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ti.OnSyncTextEffectPropertyChanged);
                                }
                            }
                        }
                    }
                }
            }
        }

        void CreateTimeline()
        {
            // The chapter manager receives the frame rate rounded up to a whole number, so 29.97
            // becomes 30.
            _chapterManager = new ChapterManager(this, (int)Math.Ceiling(FrameRate));
            CreateDefaultTracks();
        }

        /// <summary>
        /// Create Tracks
        /// </summary>
        void CreateDefaultTracks()
        {
            // The collection exists before any insert, so every default track passes through the
            // Add wiring in TrackCollection.
            _tracks = new TrackCollection(this);

            EffectTrack ef = new EffectTrack(Strings.EditingMasterEffects);
            // Master effects go first, at index 0, where the EffectTrack property reads them.
            _tracks.Insert(_tracks.Count, ef);

            // Both AddTrack calls insert at GetTopVideoTrackIndex, which is 1 here because no
            // subtitle track exists yet, so the second video track lands above the first.
            AddTrack(true, true);
            AddTrack(true, true);

            if (MovieMode == MovieMode.AdvancedMode)
            {
                SubtitleTrack subtitleTrack = new SubtitleTrack(Strings.EditingSubtitle);
                // In advanced mode the subtitle track is placed at index 1, pushing the video
                // tracks to 2 and 3. The result is Effect, Subtitle, V, V, Music, Narration.
                _tracks.Insert(1, subtitleTrack);
            }

            AudioTrack mt = new AudioTrack(Strings.EditingMusic, this);
            // Music and then narration are appended last, where MusicTrack and NarrationTrack read
            // them at Count - 2 and Count - 1.
            _tracks.Insert(_tracks.Count, mt);

            AudioTrack vt = new AudioTrack(Strings.EditingNarration, this);
            _tracks.Insert(_tracks.Count, vt);
        }

        /// <summary>
        /// Updates an index of all its tracks.
        /// </summary>
        internal void UpdateTracksIndex()
        {
            // Numbers video tracks from the bottom of the list upward, starting at 1 and skipping
            // index 0 and any non-video tracks. Audio-only tracks are VideoTrack instances too, so
            // they are numbered. For example, Effect, V_a, V_b, Music, Narration gives V_b an
            // Index of 1 and V_a an Index of 2.
            int index = 1;
            for (int i = (_tracks.Count - 1); i > 0; i--)
            {
                VideoTrack vt = _tracks[i] as VideoTrack;
                if (vt != null)
                {
                    vt.Index = index;
                    index++;
                }
            }
        }

        internal void OnTrackDurationChanged(object sender, DurationChangedEventArgs e)
        {
            // The event arguments are ignored and every track is rescanned, so any call simply
            // refreshes both durations.
            long duration = GetDuration(false);
            if (Duration != duration)
            {
                Duration = duration;
                NotifyDurationChanged(duration);

                // With the workspace on and the marks not user-defined, MarkOut is derived from
                // Duration and has changed as well, so observers are told.
                if (IsWorkspaceEnabled && (!IsMarkUserDefined))
                {
                    NotifyPropertyChanged("MarkOut");
                    NotifyMarkChanged(TimelineMarkChangeType.MarkOut, MarkOut);
                }
            }

            // The duration including invisible items is refreshed on its own, even when Duration
            // itself did not change.
            long durationWithInvisibleItems = GetDuration(true);
            if (DurationWithInvisilbleItems != durationWithInvisibleItems)
            {
                DurationWithInvisilbleItems = durationWithInvisibleItems;
            }
        }

        long GetFirstFrame(bool isSourceOnly)
        {
            // Int64.MaxValue stands for no track seen and is turned into 0. Tracks starting at 120
            // and 45 give 45.
            long result = Int64.MaxValue;

            foreach (Track track in Tracks)
            {
                if (isSourceOnly)
                {
                    if (!(track is EffectTrack))
                    {
                        result = Math.Min(result, track.FirstSourceFrame);
                    }
                }
                else
                {
                    result = Math.Min(result, track.FirstFrame);
                }
            }

            return ((result != Int64.MaxValue) ? result : 0);
        }

        internal long GetDuration(bool withInvisibleItems)
        {
            // Takes the maximum end over every top-level track and each video track's paired
            // AudioTrack. A video half of 300, its audio at 450 and music at 500 give 500; an
            // empty list gives 0.
            long duration = 0;

            foreach (Track track in Tracks)
            {
                if (withInvisibleItems)
                {
                    VideoTrack videoTrack = track as VideoTrack;
                    if (videoTrack != null)
                    {
                        duration = Math.Max(duration, videoTrack.AudioTrack.DurationWithInvisibleItems);
                    }

                    duration = Math.Max(duration, track.DurationWithInvisibleItems);
                }
                else
                {
                    VideoTrack videoTrack = track as VideoTrack;
                    if (videoTrack != null)
                    {
                        duration = Math.Max(duration, videoTrack.AudioTrack.Duration);
                    }

                    duration = Math.Max(duration, track.Duration);
                }
            }

            return duration;
        }

        internal void NotifyMarkChanged(TimelineMarkChangeType type, long value)
        {
            if (MarkChanged != null)
            {
                MarkChanged(this, new TimelineMarkChangeEventArgs(type, value));
            }
        }

        internal void NotifyDurationChanged(long value)
        {
            if (DurationChanged != null)
            {
                DurationChanged(this, new TimelineDurationChangeEventArgs(value));
            }
            // TimelineChanged with TimelineDuration is raised even when no DurationChanged handler
            // is attached.
            NotifyTimelineChanged(new TimelineChangedEventArgs(TimelineChangeAction.TimelineDuration));
        }

        void NotifyCurrentTimeChanged()
        {
            if (CurrentTimeChanged != null)
            {
                CurrentTimeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Notifies the object to fire the event with the specified parameters.
        /// </summary>
        internal void NotifyTimelineChanged(TimelineChangedEventArgs e)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // instance if a handler unsubscribes in between.
            TimelineChangedEventHandler handler = TimelineChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Notify Limitation of objects
        /// </summary>
        internal void NotifyLimitationObjects()
        {
            // Same local-copy pattern as NotifyTimelineChanged, for the object-limit event.
            EventHandler handler = OutOfLimitationObjectsHandler;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        void Dispose(bool disposing)
        {
            // Only marks the instance as disposed; repeated calls do nothing further.
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        #region IUndoableList Members

        void IUndoableList<Track>.Insert(int index, Track track)
        {
            // Inserts without recording a ListUndoUnit, unlike the public AddTrack methods, then
            // renumbers the video tracks. If the inserted video track holds items in either half,
            // the duration is recomputed.
            VideoTrack vt = track as VideoTrack;
            _tracks.Insert(index, track);
            UpdateTracksIndex();

            if (vt.Items.Count > 0 || vt.AudioTrack.Items.Count > 0)
            {
                OnTrackDurationChanged(this, new DurationChangedEventArgs(DurationChangedAction.Add, 0, 0));
            }
        }

        void IUndoableList<Track>.Insert(IList<int> indexes, IList<Track> items)
        {
            // Of the IUndoableList members, only single-track Insert and RemoveAt are implemented;
            // batch, replace, move and clear throw NotSupportedException.
            throw new NotSupportedException();
        }

        void IUndoableList<Track>.RemoveAt(int index)
        {
            // Removes the track without recording undo and without clearing its items, then
            // renumbers.
            _tracks.RemoveAt(index);

            UpdateTracksIndex();
        }

        void IUndoableList<Track>.RemoveAt(IList<int> indexes)
        {
            throw new NotSupportedException();
        }

        void IUndoableList<Track>.Replace(int index, Track item)
        {
            throw new NotSupportedException();
        }

        void IUndoableList<Track>.Replace(int startIndex, IList<Track> items)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Swap two elements' position with oldIndex and newIndex
        /// </summary>
        /// <param name="newIndex">the new index </param>
        /// <param name="oldIndex">the old index </param>
        void IUndoableList<Track>.Move(int newIndex, int oldIndex)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Swap two serials of elements' position with oldIndexes and newIndexes
        /// </summary>
        /// <param name="newIndexes">all the new indexes </param>
        /// <param name="oldIndexes">all the old indexes </param>
        void IUndoableList<Track>.Move(IList<int> newIndexes, IList<int> oldIndexes)
        {
            throw new NotSupportedException();
        }

        void IUndoableList<Track>.Clear()
        {
            throw new NotSupportedException();
        }

        #endregion IUndoableList Members

        /// <summary>
        /// Gets the user undo operation.
        /// </summary>
        public History UndoHistory
        {
            get
            {
                // Resolved from the editing item on every access. TrackCollection hands this same
                // History to every track it wires.
                return EditingSolution.GetEditingItem(_editId).History;
            }
        }
    }
}
