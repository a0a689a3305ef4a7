// Stand-in for the engine's DirectShow playback filters and pins (Ellemex.EditingEngine): declarations and plain classes; no graph runs here.
using NEE;

namespace Ellemex.EditingEngine
{
    public enum NAQ_MODE
    {
        NAQ_MODE_AUTOQUALITYMODE,
        NAQ_MODE_PREVIEWMODE
    }

    public enum NES_EngineMode
    {
        NES_EM_EDIT,
        NES_EM_PLAY
    }

    /// <summary>Output pin of the engine filter (audio pin 1).</summary>
    public interface INeEditingEnginePin
    {
        void UpdateTimelineGroup(NeTimelineGroup group);
    }

    /// <summary>Video output pin (pin 0) of the engine filter.</summary>
    public interface INeEditingEngineVideoPin : INeEditingEnginePin
    {
        NAQ_MODE AutoQualityMode { get; set; }
    }

    public interface INeEditingEngineModeEx
    {
        NES_EngineMode EngineMode { get; set; }
    }

    /// <summary>Background rendering of the loaded timeline, offered by the video pin.</summary>
    public interface INeBackgroundRendering
    {
        void StartRendering(string folder, int codec, int width, int height, double frameRate, uint maxRenderedSize, int sensitivity);
        void StopRendering();
        void InvalidateRegion(long start, long duration);
        /// <summary>Percent (0..100) of the loaded timeline rendered.</summary>
        int Progress { get; }
    }

    public interface INeVideoFileSrcResizeCtrl
    {
        uint Width { get; set; }
        uint Height { get; set; }
        uint DisplayARX { get; set; }
        uint DisplayARY { get; set; }
    }

    public interface INeVideoFileSrcRateCtrl
    {
        double PlayingRate { get; set; }
    }

    /// <summary>The engine's source filter; no graph runs here, so the timeline it is given is not played.</summary>
    public class NeEditingEngineFilter : INeEditingEngineModeEx
    {
        public NES_EngineMode EngineMode { get; set; }

        public void LoadTimeline(NeTimeline timeline)
        {
        }
    }

    public class NeAudioRender
    {
    }

    public class AudioRender
    {
    }

    public class NeFileSrcFilterX : INeVideoFileSrcResizeCtrl, INeVideoFileSrcRateCtrl
    {
        public uint Width { get; set; }

        public uint Height { get; set; }

        public uint DisplayARX { get; set; }

        public uint DisplayARY { get; set; }

        public double PlayingRate { get; set; }
    }

    public class NeColorConvertFilter
    {
    }

    public class NeMediaSourceFilterClass
    {
    }

    public class NeResizeFilter
    {
    }
}
