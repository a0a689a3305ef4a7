using SelleVan.AssetsManager.Serialization;
using SelleVan.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SelleVan.Editing.Serialization
{
    // Defines a timeline structure.
    [XmlInclude(typeof(EffectTrack))]
    [XmlInclude(typeof(AudioTrack))]
    [XmlInclude(typeof(VideoTrack))]
    [XmlInclude(typeof(SubtitleTrack))]
    public class Timeline : SerializableObject
    {
        private const int DEFINITIONVERSION = 2;

        public Timeline()
        {
            Id = Internal.IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        [XmlIgnore]
        public override int DefinitionVersion { get { return DEFINITIONVERSION; } }

        public Guid TimelineId;
        public Guid LinkTimelineId;

        public string Name;

        [DefaultValue(EditingViewMode.Timeline)]
        public EditingViewMode EditingViewMode;

        /// <summary>
        /// Determines if the timeline is currently the active workspace. ("Edit in Full" action was selected).
        /// </summary>
        [DefaultValue(false)]
        public bool IsWorkspaceEnabled;

        [DefaultValue(0)]
        public long MarkIn;

        public long MarkOut;
        public Guid AssociatedAuthoringMenu;

        public Guid AppliedMovieThemeID;

        /// <summary>
        /// Determines whether the applied theme can modify 'Music' section of the end project.
        /// </summary>
        public bool AppliedMovieThemeMusicEnabled;

        /// <summary>
        /// Determines whether the applied theme can modify 'Pan and zoom' section of the end project.
        /// </summary>
        public bool AppliedMovieThemePanZoomEnabled;

        /// <summary>
        /// Determines whether the applied theme can modify 'Scene detection' section of the end project.
        /// "Scene detection" mode detect the scenes and assigns effects based on duration of a scene.
        /// </summary>
        public bool AppliedMovieThemeSceneDetection;

        /// <summary>
        /// The "balance between theme music and source track". Value is in range [0, 1].
        /// </summary>
        public double AppliedMovieThemeMusicBalance;

        public Chapter[] Chapters;

        /// <summary>
        /// The user defined guide lines.
        /// </summary>
        public GuideLine[] GuideLines;

        /// <summary>
        /// The timeline video format.
        /// </summary>
        public TimelineVideoFormat VideoFormat;

        /// <summary>
        /// The timeline audio format.
        /// </summary>
        public TimelineAudioFormat AudioFormat;

        /// <summary>
        /// Contains the media library groups used in timeline form.
        /// </summary>
        public List<AssetsManager.Serialization.Group> MediaData;

        public Track[] Tracks;

        [DefaultValue(1.0)]
        public double ZoomRatio = 1.0;

        [DefaultValue(TrackHeight.Medium)]
        public TrackHeight Height = TrackHeight.Medium;
    }

    public class Chapter : SerializableObject
    {
        private const int DEFINITIONVERSION = 1;

        public Chapter()
        {
            Id = Internal.IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        [XmlIgnore]
        public override int DefinitionVersion { get { return DEFINITIONVERSION; } }

        public string Name;
        public Int64 Position;
    }

    /// <summary>
    /// Defines a guide line. A guide may be horizontal or vertical and appears over a timeline.
    /// </summary>
    public class GuideLine : SerializableObject
    {
        private const int DEFINITIONVERSION = 1;

        public GuideLine()
        {
            Id = Internal.IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        [XmlIgnore]
        public override int DefinitionVersion { get { return DEFINITIONVERSION; } }

        /// <summary>
        /// Determines whether the line is horizontal or vertical
        /// </summary>
        public GuideLineType Type;

        /// <summary>
        /// Stores global invariant virtual position of line:   
        ///  3 -> 3pm
        /// 18 -> 6pm
        /// 42 -> 6pm
        /// etc.
        /// Note: No linking with 'real' time. Only simple offset.
        /// </summary>
        public double Position;
    }

    [XmlInclude(typeof(SceneItem))]
    [XmlInclude(typeof(CompositeItem))]
    [XmlInclude(typeof(PlaceholderItem))]
    [XmlInclude(typeof(EffectItem))]
    [XmlInclude(typeof(TextItem))]
    [XmlInclude(typeof(ImageItem))]
    [XmlInclude(typeof(AudioItem))]
    [XmlInclude(typeof(VideoItem))]
    public abstract class Track : SerializableObject
    {
        public string Name;

        [DefaultValue(0.0)]
        public double UserDefinedHeight;

        /// <summary>
        /// Determines whether command "Lock" was applied for items on the track.
        /// </summary>
        [DefaultValue(false)]
        public bool IsItemsLocked;

        [DefaultValue(TrackHeight.Medium)]
        public TrackHeight Height = TrackHeight.Medium;

        [DefaultValue(true)]
        public bool IsVisible = true;

        [DefaultValue(true)]
        public bool IsItemsVisible = true;

        public VisualItem[] Items;
    }

    public class EffectTrack : Track
    {
        private const int DEFINITIONVERSION = 1;

        public EffectTrack()
        {
            Id = Internal.IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        [XmlIgnore]
        public override int DefinitionVersion { get { return DEFINITIONVERSION; } }
    }

    public class AudioTrack : Track
    {
        private const int DEFINITIONVERSION = 2;

        public AudioTrack()
        {
            Id = Internal.IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        [XmlIgnore]
        public override int DefinitionVersion { get { return DEFINITIONVERSION; } }

        [DefaultValue(TrackAudioViewMode.ShowNothing)]
        public TrackAudioViewMode ViewMode;
        public EffectItem AudioLevel;
    }

    public class SubtitleTrack : Track
    {
        private const int DEFINITIONVERSION = 1;

        public SubtitleTrack()
        {
            Id = Internal.IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        [XmlIgnore]
        public override int DefinitionVersion { get { return DEFINITIONVERSION; } }
    }

    public class VideoTrack : Track
    {
        private const int DEFINITIONVERSION = 1;

        public VideoTrack()
        {
            Id = Internal.IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        [XmlIgnore]
        public override int DefinitionVersion { get { return DEFINITIONVERSION; } }

        public AudioTrack AudioTrack;
        [DefaultValue(TrackVideoViewMode.ThumbnailsBegining)]
        public TrackVideoViewMode ViewMode = TrackVideoViewMode.ThumbnailsBegining;
    }

    public abstract class VisualItem : SerializableObject
    {
        public string Name;

        public long StartTime;

        public long Duration;

        public string Description;

        [DefaultValue(0)]
        public long LeftOffset;

        /// <summary>
        /// Source media item aspect ratio.
        /// </summary>
        [DefaultValue(0)]
        public double OriginalAR;

        [DefaultValue(0)]
        public long RightOffset;

        public ClipMarker[] ClipMarkers;

        [DefaultValue(ItemGroupType.None)]
        public ItemGroupType GroupType;

        public Guid GroupID;
    }
}
