// Stand-in for the NEE editing engine's timeline interfaces, value types and enums (COM interop NEE; also reached as NeeLib).
using System;
using System.Runtime.InteropServices.ComTypes;

namespace NEE
{
    public struct REFERENCE_TIME_SPAN
    {
        public long StartTime;
        public long StopTime;
    }

    public enum TimelineObjectType
    {
        LOT_TIMELINE,
        LOT_GROUP,
        LOT_COMPOSITION,
        LOT_TRACK,
        LOT_SOURCE,
        LOT_EFFECT,
        LOT_TRANSITION
    }

    /// <summary>
    /// Group type; the other spellings of the callers name the same two values.
    /// </summary>
    public enum TLGroupType
    {
        TLGroupVideo = 0,
        TLGroupAudio = 1,
        VIDEO = TLGroupVideo,
        AUDIO = TLGroupAudio,
        Video = TLGroupVideo,
        TLG_VIDEO = TLGroupVideo,
        GROUP_TYPE_VIDEO_ONLY = TLGroupVideo,
        GROUP_TYPE_AUDIO_ONLY = TLGroupAudio
    }

    public enum TLAspectRatio
    {
        TLAspectRatio4x3,
        TLAspectRatio4x3_OverScan,
        TLAspectRatio16x9,
        TLAspectRatio16x9_0verScan,
        TLAspectRatio9x16,
        TLAspectRatio2x1,
        TLAspectRatioCustom,
        TLA_16x9 = TLAspectRatio16x9,
        ASPECT_RATIO_4_3 = TLAspectRatio4x3
    }

    public enum TLColorSpace
    {
        TLColorSpace_YCbrCb_PAL,
        TLColorSpace_YCrCb_VGA,
        COLOR_SPACE_YV12 = TLColorSpace_YCbrCb_PAL
    }

    public enum TLPreviewQuality
    {
        Low,
        Medium,
        High
    }

    /// <summary>
    /// Channel layouts; the value is the number of channels (callers read it back as a count).
    /// </summary>
    public enum TLAudioChannels
    {
        Mono_1_0 = 1,
        Stereo_2_0 = 2,
        Surround_5_1 = 6,
        Surround_6_1 = 7,
        AUDIO_CHANNEL_STEREO = Stereo_2_0
    }

    public struct TLVideoFormat
    {
        public int Width;
        public int Height;
        public TLAspectRatio AspectRatio;
        public TLColorSpace Color;
        public long FrameDuration;
        public TLPreviewQuality PreviewQuality;
    }

    public struct TLAudioFormat
    {
        public TLAudioChannels Channels;
        public int BitsPerSample;
        public int SamplesPerSecond;
    }

    public struct TLOutputFormat
    {
        public TLGroupType Type;
        public TLVideoFormat VideoFormat;
        public TLAudioFormat AudioFormat;
    }

    public interface INeTimelineObject
    {
        long Duration { get; }
        void RemoveSelf();
    }

    public interface INeCustomData
    {
        bool HasData(Guid id);
        object GetData(Guid id);
        void SetData(Guid id, object data);
    }

    public interface INeEffectable
    {
        int EffectsCount { get; }
        NeTimelineEffect GetEffect(int index);
        void AddEffect(NeTimelineEffect effect);
        void RemoveAllEffects();
    }

    public interface INeTransitionable
    {
        int TransitionsCount { get; }
        NeTimelineTransition GetTransition(int index);
        void AddTransition(NeTimelineTransition transition);
        void RemoveAllTransitions();
    }

    public interface INeTimeline : INeTimelineObject
    {
        int GroupsCount { get; }
        NeTimelineGroup GetGroup(int index);
        void AddGroup(NeTimelineGroup group);
        void RemoveAllGroups();
    }

    public interface INeTimelineVTrack : INeTimelineObject
    {
        bool IsVisible { get; set; }
    }

    public interface INeTimelineComposition : INeTimelineVTrack
    {
        int VTracksCount { get; }
        INeTimelineVTrack GetVTrack(int index);
        /// <summary>Inserts before the given index; -1 appends.</summary>
        void AddVTrackBefore(INeTimelineVTrack track, int index);
        void RemoveAllVTracks();
    }

    public interface INeTimelineGroup : INeTimelineComposition
    {
        TLGroupType Type { get; set; }
        TLOutputFormat OutputFormat { get; set; }
    }

    public interface INeTimelineTrack : INeTimelineVTrack
    {
        int SourcesCount { get; }
        NeTimelineSource GetSource(int index);
        void AddSource(NeTimelineSource source);
        void RemoveAllSources();
        bool IsMixable { get; set; }
    }

    public interface INeTimelineSource : INeTimelineObject
    {
        string MediaName { get; set; }
        int StreamIndex { get; set; }
        REFERENCE_TIME_SPAN TimelineTime { get; set; }
        REFERENCE_TIME_SPAN MediaTime { get; set; }
    }

    public interface INeTimelineSourceEx : INeTimelineSource
    {
        INeContent Content { get; set; }
    }

    public interface INeTimelineEffectBase : INeTimelineObject
    {
        Guid GUID { get; set; }
        REFERENCE_TIME_SPAN TimelineTime { get; set; }
        NFX.IFXPropertyConfig PropertyConfig { get; set; }
    }

    public interface INeTimelineEffect : INeTimelineEffectBase
    {
        int Priority { get; set; }
    }

    public interface INeTimelineTransition : INeTimelineEffectBase
    {
        bool IsReverted { get; set; }
    }

    public interface INeContent
    {
    }

    public interface INeTextContent : INeContent
    {
        Guid TextEffectGUID { get; set; }
        NFX.IFXPropertyConfig TextPropertyConfig { get; set; }
        string Description { get; set; }
        string Background { get; set; }
    }

    public interface INeSceneContent : INeContent
    {
        string Description { get; set; }
        string SceneTemplate { get; set; }
        REFERENCE_TIME_SPAN MediaTime { get; set; }
        Guid EmbeddedAssetsEffectGUID { get; set; }
        NFX.IFXPropertyConfig EmbeddedAssetsEffectPropertyConfig { get; set; }
    }

    /// <summary>
    /// Picture content held by the engine; the callers only read its file path.
    /// </summary>
    public interface INeBMPHandleContent : INeContent
    {
        string Path { get; }
    }

    public interface INeTimelineGroupContent : INeContent
    {
        NeTimelineGroup TimelineGroup { get; set; }
        REFERENCE_TIME_SPAN MediaTime { get; set; }
    }

    public interface INeTimelineFactory
    {
        INeTimelineObject CreateTimelineNode(TimelineObjectType type);
    }

    public interface INeTLParser
    {
        void Timeline2XMLFile(NeTimeline timeline, string fileName);
        string Timeline2XMLString(NeTimeline timeline);
        void XMLFile2Timeline(NeTimeline timeline, string fileName);
        void XMLString2Timeline(NeTimeline timeline, string xml);
        void XMLStream2Timeline(NeTimeline timeline, IStream stream);
        void Timeline2MovieThemeFile(NeTimeline timeline, string folder, string themeName, string categoryName,
            string description, double introDuration, double outroDuration, uint packageId);
    }

    // The engine's coclass interfaces: each names every interface its class answers to.
    public interface NeTimeline : INeTimeline, INeCustomData { }
    public interface NeTimelineComposition : INeTimelineComposition, INeEffectable, INeCustomData { }
    public interface NeTimelineGroup : INeTimelineGroup, INeEffectable, INeCustomData { }
    public interface NeTimelineTrack : INeTimelineTrack, INeEffectable, INeTransitionable, INeCustomData { }
    public interface NeTimelineSource : INeTimelineSourceEx, INeEffectable, INeTransitionable, INeCustomData { }
    public interface NeTimelineEffect : INeTimelineEffect, INeCustomData { }
    public interface NeTimelineTransition : INeTimelineTransition, INeCustomData { }
    public interface NeTimelineGroupContent : INeTimelineGroupContent { }
    public interface NeTextContent : INeTextContent { }
}
