/*
 * Owns one NETLSource and a list of transitions, and mirrors its timeline span into that source.
 * When added under an audio or video track it attaches the source to that track's engine track,
 * and when removed it detaches it.
 */
using System;
using System.Collections.Generic;
using NeEE.Interop;
using System.Collections.ObjectModel;

namespace SelleVan.Editing.Title
{
    internal class FooItem : VisualItem, ITransable
    {
        private NETLSource _neeSource;
        /// <summary>
        /// Created lazily by Transitions, Add and Remove. It mirrors the transitions also passed to
        /// base.Add, so Transitions lists exactly those added here.
        /// </summary>
        private List<Transition> _transtions;

        public FooItem()
            : base()
        {
            _neeSource = new NETLSource();
        }

        public ReadOnlyCollection<Transition> Transitions
        {
            get 
            {
                if (_transtions == null)
                {
                    _transtions = new List<Transition>();
                }
                return _transtions.AsReadOnly(); 
            }
        }

        /// <summary>
        /// Uses a direct cast, so a source that does not implement INETLTransable throws
        /// InvalidCastException instead of returning null.
        /// </summary>
        public INETLTransable NeeTransable
        {
            get
            {
                if (_neeSource != null)
                {
                    return (INETLTransable)_neeSource;
                }
                return null;
            }
        }

        public override TimeSpan TimelineTime
        {
            get { return base.TimelineTime; }
            set
            {
                // The base is set first so the getter below returns the new span, whose start and
                // stop are copied to the engine source.
                base.TimelineTime = value;
                NEE.REFERENCE_TIME_SPAN t = new NEE.REFERENCE_TIME_SPAN();
                t.StartTime = TimelineTime.StartTime;
                t.StopTime = TimelineTime.StopTime;
                _neeSource.TimelineTime = t;
            }
        }
 
        public void Add(Transition transition)
        {
            if (_transtions == null)
            {
                _transtions = new List<Transition>();
            }

            // Null or already-listed transitions are ignored, so each transition appears once.
            if (transition == null || _transtions.Contains(transition))
            {
                return;
            }

            _transtions.Add(transition);
            base.Add(transition);
        }

        public void Remove(Transition transition)
        {
            if (_transtions == null)
            {
                _transtions = new List<Transition>();
            }

            if (transition == null || !_transtions.Contains(transition))
            {
                return;
            }

            _transtions.Remove(transition);
            base.Remove(transition);
        }

        protected override void AddToNEE()
        {
            // Only audio and video tracks whose NEEVTrack is a NETLTrack receive the source. Any
            // other parent leaves it unattached.
            Track track = Parent as Track;
            if (track != null)
            {
                if (track.Type == TrackType.Audio || track.Type == TrackType.Video)
                {
                    NETLTrack nTrack = track.NEEVTrack as NETLTrack;
                    if (nTrack == null)
                    {
                        return;
                    }
                    nTrack.AddSource(_neeSource);
                }
            }
        }

        protected override void RemoveFromNEE()
        {
            // Detaches the source whether or not AddToNEE attached it.
            _neeSource.RemoveSelf();
        }
    }
}
