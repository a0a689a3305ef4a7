// Stand-in for the NEE editing engine's creatable timeline objects (NeTimelineClass, groups, tracks, sources, effects, contents, factory): an in-memory tree.
using System;
using System.Collections.Generic;

namespace NEE
{
    /// <summary>
    /// Base of the timeline nodes: custom data by Guid, the parent that holds the node, and the
    /// span the node covers on the timeline.
    /// </summary>
    public abstract class NeTimelineNode : INeCustomData
    {
        private readonly Dictionary<Guid, object> _customData = new Dictionary<Guid, object>();

        internal NeTimelineNode Parent { get; set; }

        internal IEnumerable<KeyValuePair<Guid, object>> CustomData
        {
            get { return _customData; }
        }

        /// <summary>End of the node on the timeline (100 ns units).</summary>
        internal abstract long EndTime { get; }

        public virtual long Duration
        {
            get { return EndTime; }
        }

        public void RemoveSelf()
        {
            if (Parent != null)
            {
                Parent.RemoveChild(this);
                Parent = null;
            }
        }

        internal virtual void RemoveChild(NeTimelineNode child)
        {
        }

        internal void Adopt(object child)
        {
            NeTimelineNode node = child as NeTimelineNode;
            if (node != null)
            {
                node.Parent = this;
            }
        }

        internal static long EndOf(object node)
        {
            NeTimelineNode n = node as NeTimelineNode;
            return n == null ? 0 : n.EndTime;
        }

        /// <summary>
        /// The property store of a new effect, transition or content (NFX stand-in).
        /// </summary>
        internal static NFX.IFXPropertyConfig NewPropertyConfig()
        {
            return new NFX.FXPropertyConfigClass();
        }

        public bool HasData(Guid id)
        {
            return _customData.ContainsKey(id);
        }

        public object GetData(Guid id)
        {
            object data;
            _customData.TryGetValue(id, out data);
            return data;
        }

        public void SetData(Guid id, object data)
        {
            _customData[id] = data;
        }
    }

    public abstract class NeEffectableNode : NeTimelineNode, INeEffectable
    {
        internal readonly List<NeTimelineEffect> Effects = new List<NeTimelineEffect>();

        public int EffectsCount
        {
            get { return Effects.Count; }
        }

        public NeTimelineEffect GetEffect(int index)
        {
            return Effects[index];
        }

        public void AddEffect(NeTimelineEffect effect)
        {
            Effects.Add(effect);
            Adopt(effect);
        }

        public void RemoveAllEffects()
        {
            Effects.Clear();
        }

        internal override void RemoveChild(NeTimelineNode child)
        {
            Effects.Remove(child as NeTimelineEffect);
        }
    }

    public abstract class NeTransitionableNode : NeEffectableNode, INeTransitionable
    {
        internal readonly List<NeTimelineTransition> Transitions = new List<NeTimelineTransition>();

        public int TransitionsCount
        {
            get { return Transitions.Count; }
        }

        public NeTimelineTransition GetTransition(int index)
        {
            return Transitions[index];
        }

        public void AddTransition(NeTimelineTransition transition)
        {
            Transitions.Add(transition);
            Adopt(transition);
        }

        public void RemoveAllTransitions()
        {
            Transitions.Clear();
        }

        internal override void RemoveChild(NeTimelineNode child)
        {
            base.RemoveChild(child);
            Transitions.Remove(child as NeTimelineTransition);
        }
    }

    public class NeTimelineClass : NeTimelineNode, NeTimeline
    {
        internal readonly List<NeTimelineGroup> Groups = new List<NeTimelineGroup>();

        internal override long EndTime
        {
            get
            {
                long end = 0;
                foreach (NeTimelineGroup group in Groups)
                {
                    end = Math.Max(end, EndOf(group));
                }
                return end;
            }
        }

        public int GroupsCount
        {
            get { return Groups.Count; }
        }

        public NeTimelineGroup GetGroup(int index)
        {
            return Groups[index];
        }

        public void AddGroup(NeTimelineGroup group)
        {
            Groups.Add(group);
            Adopt(group);
        }

        public void RemoveAllGroups()
        {
            Groups.Clear();
        }

        internal override void RemoveChild(NeTimelineNode child)
        {
            Groups.Remove(child as NeTimelineGroup);
        }
    }

    public class NeTimelineCompositionClass : NeEffectableNode, NeTimelineComposition
    {
        internal readonly List<INeTimelineVTrack> VTracks = new List<INeTimelineVTrack>();

        public NeTimelineCompositionClass()
        {
            IsVisible = true;
        }

        public bool IsVisible { get; set; }

        internal override long EndTime
        {
            get
            {
                long end = 0;
                foreach (INeTimelineVTrack track in VTracks)
                {
                    end = Math.Max(end, EndOf(track));
                }
                foreach (NeTimelineEffect effect in Effects)
                {
                    end = Math.Max(end, EndOf(effect));
                }
                return end;
            }
        }

        public int VTracksCount
        {
            get { return VTracks.Count; }
        }

        public INeTimelineVTrack GetVTrack(int index)
        {
            return VTracks[index];
        }

        public void AddVTrackBefore(INeTimelineVTrack track, int index)
        {
            if (index < 0 || index >= VTracks.Count)
            {
                VTracks.Add(track);
            }
            else
            {
                VTracks.Insert(index, track);
            }
            Adopt(track);
        }

        public void RemoveAllVTracks()
        {
            VTracks.Clear();
        }

        internal override void RemoveChild(NeTimelineNode child)
        {
            base.RemoveChild(child);
            VTracks.Remove(child as INeTimelineVTrack);
        }
    }

    public class NeTimelineGroupClass : NeTimelineCompositionClass, NeTimelineGroup
    {
        public TLGroupType Type { get; set; }

        public TLOutputFormat OutputFormat { get; set; }
    }

    public class NeTimelineTrackClass : NeTransitionableNode, NeTimelineTrack
    {
        internal readonly List<NeTimelineSource> Sources = new List<NeTimelineSource>();

        public NeTimelineTrackClass()
        {
            IsVisible = true;
            IsMixable = true;
        }

        public bool IsVisible { get; set; }

        public bool IsMixable { get; set; }

        internal override long EndTime
        {
            get
            {
                long end = 0;
                foreach (NeTimelineSource source in Sources)
                {
                    end = Math.Max(end, EndOf(source));
                }
                foreach (NeTimelineTransition transition in Transitions)
                {
                    end = Math.Max(end, EndOf(transition));
                }
                return end;
            }
        }

        public int SourcesCount
        {
            get { return Sources.Count; }
        }

        public NeTimelineSource GetSource(int index)
        {
            return Sources[index];
        }

        public void AddSource(NeTimelineSource source)
        {
            Sources.Add(source);
            Adopt(source);
        }

        public void RemoveAllSources()
        {
            Sources.Clear();
        }

        internal override void RemoveChild(NeTimelineNode child)
        {
            base.RemoveChild(child);
            Sources.Remove(child as NeTimelineSource);
        }
    }

    public class NeTimelineSourceClass : NeTransitionableNode, NeTimelineSource
    {
        public string MediaName { get; set; }

        public int StreamIndex { get; set; }

        public REFERENCE_TIME_SPAN TimelineTime { get; set; }

        public REFERENCE_TIME_SPAN MediaTime { get; set; }

        public INeContent Content { get; set; }

        internal override long EndTime
        {
            get { return TimelineTime.StopTime; }
        }

        public override long Duration
        {
            get { return TimelineTime.StopTime - TimelineTime.StartTime; }
        }
    }

    public abstract class NeTimelineEffectBaseNode : NeTimelineNode
    {
        protected NeTimelineEffectBaseNode()
        {
            PropertyConfig = NewPropertyConfig();
        }

        public Guid GUID { get; set; }

        public REFERENCE_TIME_SPAN TimelineTime { get; set; }

        public NFX.IFXPropertyConfig PropertyConfig { get; set; }

        internal override long EndTime
        {
            get { return TimelineTime.StopTime; }
        }

        public override long Duration
        {
            get { return TimelineTime.StopTime - TimelineTime.StartTime; }
        }
    }

    public class NeTimelineEffectClass : NeTimelineEffectBaseNode, NeTimelineEffect
    {
        public int Priority { get; set; }
    }

    public class NeTimelineTransitionClass : NeTimelineEffectBaseNode, NeTimelineTransition
    {
        public bool IsReverted { get; set; }
    }

    public class NeTimelineGroupContentClass : NeTimelineGroupContent
    {
        public NeTimelineGroup TimelineGroup { get; set; }

        public REFERENCE_TIME_SPAN MediaTime { get; set; }
    }

    public class NeTextContentClass : NeTextContent
    {
        public NeTextContentClass()
        {
            TextPropertyConfig = NeTimelineNode.NewPropertyConfig();
        }

        public Guid TextEffectGUID { get; set; }

        public NFX.IFXPropertyConfig TextPropertyConfig { get; set; }

        public string Description { get; set; }

        public string Background { get; set; }
    }

    public class NeSceneContentClass : INeSceneContent
    {
        public NeSceneContentClass()
        {
            EmbeddedAssetsEffectPropertyConfig = NeTimelineNode.NewPropertyConfig();
        }

        public string Description { get; set; }

        public string SceneTemplate { get; set; }

        public REFERENCE_TIME_SPAN MediaTime { get; set; }

        public Guid EmbeddedAssetsEffectGUID { get; set; }

        public NFX.IFXPropertyConfig EmbeddedAssetsEffectPropertyConfig { get; set; }
    }

    public class NeTimelineFactoryClass : INeTimelineFactory
    {
        public INeTimelineObject CreateTimelineNode(TimelineObjectType type)
        {
            switch (type)
            {
                case TimelineObjectType.LOT_TIMELINE:
                    return new NeTimelineClass();
                case TimelineObjectType.LOT_GROUP:
                    return new NeTimelineGroupClass();
                case TimelineObjectType.LOT_COMPOSITION:
                    return new NeTimelineCompositionClass();
                case TimelineObjectType.LOT_TRACK:
                    return new NeTimelineTrackClass();
                case TimelineObjectType.LOT_SOURCE:
                    return new NeTimelineSourceClass();
                case TimelineObjectType.LOT_EFFECT:
                    return new NeTimelineEffectClass();
                case TimelineObjectType.LOT_TRANSITION:
                    return new NeTimelineTransitionClass();
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }
    }
}
