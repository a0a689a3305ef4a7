/*
 * Wraps the NEE timeline object tree in small managed classes: timeline, groups, compositions,
 * tracks, sources, effects, transitions and text content. Each wrapper holds one native node and
 * casts it with as to the interface a member needs, so calling a member on a node that lacks that
 * interface throws NullReferenceException. Native nodes are created by one static factory shared
 * by all wrappers, and the timeline is written to or read from XML through one static parser.
 * Child getters wrap the returned native node in a new wrapper on each call.
 */
using System;
using NEE;
using SelleVan.Common;

namespace SelleVan.Editing
{
    internal class NETLObject
    {
        /// <summary>
        /// The wrapped native node; every typed member reads and writes through it.
        /// </summary>
        private INeTimelineObject _iNETLObject;
        /// <summary>
        /// Shared by all wrappers and created by the first constructor that builds a node by type.
        /// </summary>
        private static INeTimelineFactory _iNeTLFactory;

        public INeTimelineObject INETLObject
        {
            get
            {
                return _iNETLObject;
            }
        }

        /// <summary>
        /// Creates the factory on first use, then asks it for a new native node of objType.
        /// </summary>
        public NETLObject(TimelineObjectType objType)
        {
            if (_iNeTLFactory == null)
                _iNeTLFactory = new NeTimelineFactoryClass();

            _iNETLObject = _iNeTLFactory.CreateTimelineNode(objType);
        }

        public NETLObject(INeTimelineObject iNETLObj)
        {
            _iNETLObject = iNETLObj;
        }

        public long Duration
        {
            get
            {
                return INETLObject.Duration;
            }
        }

        public void RemoveSelf()
        {
            INETLObject.RemoveSelf();
        }
    }

    internal class NETLTimeline : NETLObject
    {
        public NETLTimeline():base(TimelineObjectType.LOT_TIMELINE)
        {
            
        }

        public NETLTimeline(INeTimeline iNeTLObject)
            : base(iNeTLObject)
        {
            
        }

		private static INeTLParser _iNeTLParser;
		/// <summary>
		/// Created on first use and shared by every timeline for saving and loading.
		/// </summary>
		private static INeTLParser NeTLParser
		{
			get
			{
				if (_iNeTLParser == null)
				{
					_iNeTLParser = new NeTLParserClass();
				}
				return _iNeTLParser;
			}
		}
        /// <summary>
        /// COM failures are traced through NVTrace and then rethrown; any other exception is
        /// rethrown untraced. The wrapped node must be the concrete NeTimeline class, or the cast
        /// throws.
        /// </summary>
        public void Save(string xmlfile)
        {            
            try
            {
                NeTLParser.Timeline2XMLFile((NeTimeline)INETLObject, xmlfile);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                NVTrace.ExceptionOutput(e);
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Any failure, including the cast, is caught and reported as null.
        /// </summary>
        public string SaveToString()
        {
            try
            {
                return NeTLParser.Timeline2XMLString((NeTimeline)INETLObject);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds an empty timeline node first and parses the file into it. On any failure the
        /// partly filled timeline is dropped and null is returned.
        /// </summary>
        public static NETLTimeline Load(string xmlfile)
        {
            NETLTimeline ret = new NETLTimeline();
            try
            {
                NeTLParser.XMLFile2Timeline((NeTimeline)ret.INETLObject, xmlfile);
                return ret;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Follows the same pattern as the file overload, but reads from a COM IStream.
        /// </summary>
        public static NETLTimeline Load(System.Runtime.InteropServices.ComTypes.IStream stream)
        {
            NETLTimeline ret = new NETLTimeline();
            try
            {
                NeTLParser.XMLStream2Timeline((NeTimeline)ret.INETLObject, stream);
                return ret;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static NETLTimeline LoadFromString(string xmlString)
        {
            NETLTimeline ret = new NETLTimeline();
            try
            {
                NeTLParser.XMLString2Timeline((NeTimeline)ret.INETLObject, xmlString);
                return ret;
            }
            catch (Exception)
            {
                return null;
            }
        }
        public void AddGroup(NETLGroup group)
        {
            (INETLObject as INeTimeline).AddGroup((NeTimelineGroup)group.INETLObject);
        }

        /// <summary>
        /// Each call returns a new NETLGroup over the group that the native timeline returns for
        /// groupId.
        /// </summary>
        public NETLGroup GetGroup(int groupId)
        {
            var intlGroup = (INeTimelineGroup)(INETLObject as INeTimeline).GetGroup(groupId);
            return new NETLGroup(intlGroup);
        }

        public int GroupCount
        {
            get
            {
                return (INETLObject as INeTimeline).GroupsCount;
            }
        }

        public void RemoveAllGroups()
        {
            (INETLObject as INeTimeline).RemoveAllGroups();
        }
    }

    /// <summary>
    /// Effect members forward to INeEffectable; AddEffect needs the effect's node to be the
    /// concrete NeTimelineEffect class.
    /// </summary>
    internal class NETLEffectable : NETLObject, INETLEffectable
    {
        protected NETLEffectable(TimelineObjectType objType)
            : base(objType)
        {
        }

        protected NETLEffectable(INeTimelineObject iNeTLObject)
            : base(iNeTLObject)
        {
        }

        public int EffectsCount
        {
            get
            {
                return (INETLObject as INeEffectable).EffectsCount;
            }
        }

        public void AddEffect(NETLEffect effect)
        {
            (INETLObject as INeEffectable).AddEffect((NeTimelineEffect)effect.INETLObject);
        }

        public NETLEffect GetEffect(int index)
        {
            var inlEffect = (INeTimelineEffect)(INETLObject as INeEffectable).GetEffect(index);
            return new NETLEffect(inlEffect);
        }

        public void RemoveAllEffects()
        {
            (INETLObject as INeEffectable).RemoveAllEffects();
        }
    }

    /// <summary>
    /// Video track base that adds visibility to the effect members.
    /// </summary>
    internal class NETLVTrack : NETLEffectable
    {
        protected NETLVTrack(TimelineObjectType objType)
            : base(objType)
        {
        }

        public NETLVTrack(INeTimelineObject iNeTLObject):base(iNeTLObject)
        {
        }

        public bool IsVisible
        {
            get
            {
                return (INETLObject as INeTimelineVTrack).IsVisible;
            }
            set
            {
                (INETLObject as INeTimelineVTrack).IsVisible = value;
            }
        }
    }

    /// <summary>
    /// Composition of video tracks; nested compositions and plain tracks are both stored as tracks
    /// and are told apart in GetVTrack.
    /// </summary>
    internal class NETLComp : NETLVTrack
    {
        public NETLComp() : base(TimelineObjectType.LOT_COMPOSITION)
        {
        }

        protected NETLComp(TimelineObjectType type) : base(type)
        {
        }

        protected NETLComp(INeTimelineObject iNeTLObject) : base(iNeTLObject)
        {
        }

        public NETLComp(INeTimelineComposition iNeTLObject) : base(iNeTLObject)
        {
        }

        public void AddVTrackBefore(NETLVTrack track)
        {
            (INETLObject as INeTimelineComposition).AddVTrackBefore((INeTimelineVTrack)track.INETLObject, -1);
        }

        /// <summary>
        /// An index at or past the end is sent as -1, the value the one-argument overload uses, and
        /// a negative index adds nothing. With 3 tracks, index 5 sends -1, index 1 sends 1, and
        /// index -2 does nothing.
        /// </summary>
        public void AddVTrackBefore(NETLVTrack track, int index)
        {
            var trackCount = GetVTracksCount();
            if (index >= trackCount)
            {
                (INETLObject as INeTimelineComposition).AddVTrackBefore((INeTimelineVTrack)track.INETLObject, -1);
            }
            else if (index >= 0)
            {
                (INETLObject as INeTimelineComposition).AddVTrackBefore((INeTimelineVTrack)track.INETLObject, index);
            }
        }

        /// <summary>
        /// Composition is tested before track, so a node that implements INeTimelineComposition
        /// always comes back as NETLComp; a node that is neither gives null.
        /// </summary>
        public NETLVTrack GetVTrack(int trackId)
        {
            var vt = (INETLObject as INeTimelineComposition).GetVTrack(trackId);
            if(vt is INeTimelineComposition)
            {
                return new NETLComp((INeTimelineComposition)vt);
            }
            if(vt is INeTimelineTrack)
            {
                return new NETLTrack((INeTimelineTrack)vt);
            }
            return null;
        }

        public int GetVTracksCount()
        {
            return (INETLObject as INeTimelineComposition).VTracksCount;
        }

        public void RemoveAllVTracks()
        {
            (INETLObject as INeTimelineComposition).RemoveAllVTracks();
        }
    }

    /// <summary>
    /// Group wrapper; Type and OutputFormat are read from and written to the native group on each
    /// access.
    /// </summary>
    internal class NETLGroup : NETLComp
    {
        public NETLGroup() : base(TimelineObjectType.LOT_GROUP)
        {
        }

        public NETLGroup(INeTimelineGroup iNeTLObject) : base(iNeTLObject)
        {
        }

        public TLGroupType Type
        {
            get
            {
                return (INETLObject as INeTimelineGroup).Type;
            }
            set
            {
                (INETLObject as INeTimelineGroup).Type = value;
            }
        }

        public TLOutputFormat OutputFormat
        {
            get
            {
                return (INETLObject as INeTimelineGroup).OutputFormat;
            }
            set
            {
                (INETLObject as INeTimelineGroup).OutputFormat = value;
            }
        }
    }

    /// <summary>
    /// Shared by effects and transitions: the identity Guid, the timeline span and the property
    /// configuration are each read and written on the native node, with no local copy.
    /// </summary>
    internal class NETLEffectBase : NETLObject
    {
        protected NETLEffectBase(TimelineObjectType objType)
            : base(objType)
        {
        }

        protected NETLEffectBase(INeTimelineObject iNeTLObject) : base(iNeTLObject)
        {
        }

        public Guid Guid
        {
            get
            {
                return (INETLObject as INeTimelineEffectBase).GUID;
            }
            set
            {
                (INETLObject as INeTimelineEffectBase).GUID = value;
            }
        }

        public REFERENCE_TIME_SPAN TimelineTime
        {
            get
            {
                return (INETLObject as INeTimelineEffectBase).TimelineTime;
            }
            set
            {
                (INETLObject as INeTimelineEffectBase).TimelineTime = value;
            }
        }

        public NFX.IFXPropertyConfig PropertyConfig
        {
            get
            {
                return (INETLObject as INeTimelineEffectBase).PropertyConfig;
            }
            set
            {
                (INETLObject as INeTimelineEffectBase).PropertyConfig = value;
            }
        }
    }

    internal class NETLEffect : NETLEffectBase
    {
        public NETLEffect() : base(TimelineObjectType.LOT_EFFECT)
        {
        }
        public NETLEffect(INeTimelineEffect iNeTLObject) : base(iNeTLObject)
        {
        }

        public int Priority
        {
            get
            {
                return (INETLObject as INeTimelineEffect).Priority;
            }
            set
            {
                (INETLObject as INeTimelineEffect).Priority = value;
            }
        }
    }

    internal class NETLTransition : NETLEffectBase
    {
        public NETLTransition(): base(TimelineObjectType.LOT_TRANSITION)
        {
        }

        public NETLTransition(INeTimelineTransition iNeTLObject)
            : base(iNeTLObject)
        {
        }

        public bool IsReverted
        {
            get
            {
                return (INETLObject as INeTimelineTransition).IsReverted;
            }
            set
            {
                (INETLObject as INeTimelineTransition).IsReverted = value;
            }
        }
    }

    /// <summary>
    /// Track node holding sources and transitions. AddSource and AddTransition need the concrete
    /// NeTimelineSource and NeTimelineTransition classes behind the wrappers.
    /// </summary>
    internal class NETLTrack : NETLVTrack, INETLTransable
    {
        public NETLTrack(): base(TimelineObjectType.LOT_TRACK)
        {
        }

        public NETLTrack(INeTimelineObject iNeTLObject)
            : base(iNeTLObject)
        {
        }

        public NETLTrack(INeTimelineTrack iNeTLObject)
            : base(iNeTLObject)
        {
        }

        public void AddSource(NETLSource source)
        {
            (INETLObject as INeTimelineTrack).AddSource((NeTimelineSource)source.INETLObject);
        }
        
        public NETLSource GetSource(int index)
        {
            var intlSource = (INeTimelineSource)(INETLObject as INeTimelineTrack).GetSource(index);
            return new NETLSource(intlSource);
        }
        public int SourceCount
        {
            get
            {
                return (INETLObject as INeTimelineTrack).SourcesCount;
            }
        }

        /// <summary>
        /// A node that is not a track reads as not mixable. The setter ignores such a node and
        /// writes only when the value actually changes.
        /// </summary>
        public bool IsMixable
        {
            get
            {
                INeTimelineTrack inlTrack = INETLObject as INeTimelineTrack;
                if(inlTrack != null)
                {
                    return inlTrack.IsMixable;  
                }

                return false;
            }

			set
			{
				INeTimelineTrack inlTrack = INETLObject as INeTimelineTrack;
				if (inlTrack != null)
				{
					if (inlTrack.IsMixable != value)
					{
						(INETLObject as INeTimelineTrack).IsMixable = value;
					}
				}
			}
		}

        public void RemoveAllSources()
        {
            (INETLObject as INeTimelineTrack).RemoveAllSources();
        }

        public void AddTransition(NETLTransition transition)
        {
            (INETLObject as INeTransitionable).AddTransition((NeTimelineTransition)transition.INETLObject);
        }

        public int TransitionsCount
        {
            get
            {
                return (INETLObject as INeTransitionable).TransitionsCount;
            }
        }

        public NETLTransition GetTransition(int index)
        {
            var inlTransition = (INeTimelineTransition)(INETLObject as INeTransitionable).GetTransition(index);
            return new NETLTransition(inlTransition);
        }

        public void RemoveAllTransitions()
        {
            (INETLObject as INeTransitionable).RemoveAllTransitions();
        }
    }

    /// <summary>
    /// Base for content wrappers; the parameterless constructor leaves the content null for
    /// subclasses to fill.
    /// </summary>
    internal class NETLContent
    {
        protected INeContent _NETLContent;

        public INeContent NEContent
        {
            get { return _NETLContent; }
        }

        public NETLContent()
        {
        }

        public NETLContent(INeContent content)
        {
            _NETLContent = content;
        }
    }

    internal class NETLTextContent : NETLContent
    {
        public NETLTextContent()
        {
            // Creates a fresh native text content object to wrap.
            this._NETLContent = new NeTextContentClass();
        }

        public NETLTextContent(INeTextContent content)
            : base(content)
        {
        }

        public INeTextContent NeTextContent
        {
            // Uses a direct cast, so reading this on content that is not text content throws
            // InvalidCastException instead of returning null.
            get { return (INeTextContent)this._NETLContent; }
        }

        public string Background
        {
            get { return NeTextContent.Background; }
            set { NeTextContent.Background = value; }
        }

        public Guid TextEffectGUID
        {
            get { return NeTextContent.TextEffectGUID; }
            set { NeTextContent.TextEffectGUID = value; }
        }

        public NFX.IFXPropertyConfig TextPropertyConfig
        {
            get { return NeTextContent.TextPropertyConfig; }
            set { NeTextContent.TextPropertyConfig = value; }
        }
    }
    /// <summary>
    /// Source wrapper that adds access to text content through INeTimelineSourceEx.
    /// </summary>
    internal class NETLSourceEx : NETLSource
    {
        public NETLSourceEx()
        {
        }

        public NETLSourceEx(INeTimelineSourceEx iNeTLObject)
            : base(iNeTLObject)
        {
        }

        public NETLTextContent Content
        {
            // Casts the native content with as, so content that is not text gives a wrapper whose
            // content is null. Each read makes a new wrapper.
            get
            {
                return new NETLTextContent(
                    (this.INETLObject as INeTimelineSourceEx).Content as INeTextContent);
            }
            // Stores the wrapper's native content, not the wrapper itself.
            set
            {
                (this.INETLObject as INeTimelineSourceEx).Content = value.NEContent;
            }
        }
    }
    /// <summary>
    /// Source node: effects come from NETLEffectable, and transitions are forwarded to
    /// INeTransitionable the same way NETLTrack forwards them.
    /// </summary>
    internal class NETLSource : NETLEffectable, INETLTransable
    {
        public NETLSource()
            : base(TimelineObjectType.LOT_SOURCE)
        {
        }

        public NETLSource(INeTimelineSource iNeTLObject)
            : base(iNeTLObject)
        {
        }

        /// <summary>
        /// TimelineTime and MediaTime are REFERENCE_TIME_SPAN values passed straight through to the
        /// native source.
        /// </summary>
        public REFERENCE_TIME_SPAN TimelineTime
        {
            get
            {
                return (INETLObject as INeTimelineSource).TimelineTime;
            }
            
            set
            {
                (INETLObject as INeTimelineSource).TimelineTime = value;
            }
        }


        public string MediaName
        {
            get
            {
                return (INETLObject as INeTimelineSource).MediaName;
            }
            set
            {
                (INETLObject as INeTimelineSource).MediaName = value;
            }
        }

        
        public int StreamIndex
        {
            get
            {
                return (INETLObject as INeTimelineSource).StreamIndex;
            }
            set
            {
                (INETLObject as INeTimelineSource).StreamIndex = value;
            }
        }

        public REFERENCE_TIME_SPAN MediaTime
        {
            get
            {
                return (INETLObject as INeTimelineSource).MediaTime;
            }
            set
            {
                (INETLObject as INeTimelineSource).MediaTime = value;
            }
        }

        public void AddTransition(NETLTransition transition)
        {
            (INETLObject as INeTransitionable).AddTransition((NeTimelineTransition)transition.INETLObject);
        }

        public int TransitionsCount
        {
            get
            {
                return (INETLObject as INeTransitionable).TransitionsCount;
            }
        }

        public NETLTransition GetTransition(int index)
        {
            var inlTransition = (INeTimelineTransition)(INETLObject as INeTransitionable).GetTransition(index);
            return new NETLTransition(inlTransition);
        }

        public void RemoveAllTransitions()
        {
            (INETLObject as INeTransitionable).RemoveAllTransitions();
        }
    }
}
