// Stand-in for the NEEPro editing engine (EditingEngineClass) that loads, cuts and saves motion-tracker (.nmc) timelines, held as NEE timeline XML through the NEE parser stand-in.
using System;
using NEE;

namespace NEEPro
{
    /// <summary>A span of the timeline in 100 ns units.</summary>
    public struct TLTimeSpan
    {
        public ulong start;
        public ulong end;
    }

    public interface ITimeline
    {
    }

    public interface IEffectManager
    {
        void LoadPlugins(string folder);
    }

    public interface IEditingEngine
    {
        ITimeline LoadTimeline(string fileName);
        ITimeline StretchTimeline(ITimeline timeline, TLTimeSpan span);
        void SaveTimeline(ITimeline timeline, string fileName);
        IEffectManager GetEffectManager();
    }

    internal class TimelineWrapper : ITimeline
    {
        internal readonly NeTimeline NeTimeline;

        internal TimelineWrapper(NeTimeline timeline)
        {
            NeTimeline = timeline;
        }
    }

    /// <summary>No effect plugins are loaded: the stand-in engine cuts timelines without running their effects.</summary>
    internal class EffectManager : IEffectManager
    {
        public void LoadPlugins(string folder)
        {
        }
    }

    public class EditingEngineClass : IEditingEngine
    {
        private readonly EffectManager _effectManager = new EffectManager();
        private readonly NeTLParserClass _parser = new NeTLParserClass();

        public IEffectManager GetEffectManager()
        {
            return _effectManager;
        }

        /// <summary>Null when the file is missing or not a timeline.</summary>
        public ITimeline LoadTimeline(string fileName)
        {
            NeTimelineClass timeline = new NeTimelineClass();
            try
            {
                _parser.XMLFile2Timeline(timeline, fileName);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return null;
            }
            return new TimelineWrapper(timeline);
        }

        public void SaveTimeline(ITimeline timeline, string fileName)
        {
            _parser.Timeline2XMLFile(((TimelineWrapper)timeline).NeTimeline, fileName);
        }

        /// <summary>
        /// A copy of the timeline holding only what lies in the span, moved to start at zero; a
        /// source cut at the front starts that much later in its media.
        /// </summary>
        public ITimeline StretchTimeline(ITimeline timeline, TLTimeSpan span)
        {
            NeTimelineClass copy = new NeTimelineClass();
            _parser.XMLString2Timeline(copy, _parser.Timeline2XMLString(((TimelineWrapper)timeline).NeTimeline));
            long start = (long)span.start;
            long end = (long)span.end;
            if (end <= start)
            {
                return null;
            }
            foreach (NeTimelineGroup group in copy.Groups)
            {
                Cut((NeTimelineNode)group, start, end);
            }
            return new TimelineWrapper(copy);
        }

        private static void Cut(NeTimelineNode node, long start, long end)
        {
            NeEffectableNode effectable = node as NeEffectableNode;
            if (effectable != null)
            {
                effectable.Effects.RemoveAll(effect => !CutSpan(effect, start, end));
            }
            NeTransitionableNode transitionable = node as NeTransitionableNode;
            if (transitionable != null)
            {
                transitionable.Transitions.RemoveAll(transition => !CutSpan(transition, start, end));
            }
            NeTimelineCompositionClass composition = node as NeTimelineCompositionClass;
            if (composition != null)
            {
                foreach (INeTimelineVTrack vtrack in composition.VTracks)
                {
                    Cut((NeTimelineNode)vtrack, start, end);
                }
            }
            NeTimelineTrackClass track = node as NeTimelineTrackClass;
            if (track != null)
            {
                track.Sources.RemoveAll(source => !CutSource((NeTimelineSourceClass)source, start, end));
            }
        }

        private static bool CutSource(NeTimelineSourceClass source, long start, long end)
        {
            REFERENCE_TIME_SPAN time = source.TimelineTime;
            if (time.StopTime <= start || time.StartTime >= end)
            {
                return false;
            }
            long head = Math.Max(0, start - time.StartTime);
            long tail = Math.Max(0, time.StopTime - end);
            REFERENCE_TIME_SPAN media = source.MediaTime;
            if (media.StopTime > media.StartTime)
            {
                media.StartTime += head;
                media.StopTime -= tail;
                source.MediaTime = media;
            }
            source.TimelineTime = Clip(time, start, end);
            Cut(source, start, end);
            return true;
        }

        private static bool CutSpan(INeTimelineEffectBase effect, long start, long end)
        {
            REFERENCE_TIME_SPAN time = effect.TimelineTime;
            if (time.StopTime <= start || time.StartTime >= end)
            {
                return false;
            }
            effect.TimelineTime = Clip(time, start, end);
            return true;
        }

        private static REFERENCE_TIME_SPAN Clip(REFERENCE_TIME_SPAN time, long start, long end)
        {
            return new REFERENCE_TIME_SPAN
            {
                StartTime = Math.Max(time.StartTime, start) - start,
                StopTime = Math.Min(time.StopTime, end) - start
            };
        }
    }
}
