/*
 * Represents a media file stream on the timeline, backed by one NETLSource it creates itself. The
 * setters for file path, stream index and media span record an undo step, raise a change
 * notification and then write to the source, so the engine holds the last value set. Effects and
 * transitions live in private lists that mirror the base children. AddToNEE and RemoveFromNEE
 * attach the source to, or detach it from, the parent's engine track. Effects reach the source
 * through NeeSource.
 */
using System;
using NeEE.Interop;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SelleVan.Editing.Title
{
	internal class MediaItem : VisualItem, IEffectable, ITransable
	{
        /// <summary>
        /// Span written to the source's MediaTime, separate from the timeline placement held in
        /// TimelineTime.
        /// </summary>
        private TimeSpan _mediaTime;
        private string _filePath;
        private int _streamIndex;
        private NETLSource _neeSource;
        private List<Effect> _effects;
        private List<Transition> _transtions;

        /// <summary>
        /// Read by Effect.AddToNEE and BasicEffect.AddToNEE to attach effects to this item's
        /// source.
        /// </summary>
        internal NETLSource NeeSource
        {
            get { return _neeSource; }
        }

        public ReadOnlyCollection<Effect> Effects
        {
            get 
            {
                if (_effects == null)
                {
                    _effects = new List<Effect>();
                }
                return _effects.AsReadOnly(); 
            }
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
                // The base is updated first, and the converted span is then read back through the
                // getter.
                base.TimelineTime = value;
                NEE.REFERENCE_TIME_SPAN t = new NEE.REFERENCE_TIME_SPAN();
                t.StartTime = TimelineTime.StartTime;
                t.StopTime = TimelineTime.StopTime;
                _neeSource.TimelineTime = t;
            }
        }

        public TimeSpan MediaTime
        {
            get { return _mediaTime; }
            set
            {
                // The undo step captures the old value before the field is overwritten, so this
                // order must be kept.
                DataNote.ObjectUndoUnit.SetProperty(this, "MediaTime", _mediaTime, value);
                _mediaTime = value;
                NotifyPropertyChanged("MediaTime");
                NEE.REFERENCE_TIME_SPAN t = new NEE.REFERENCE_TIME_SPAN();
                t.StartTime = MediaTime.StartTime;
                t.StopTime = MediaTime.StopTime;
                _neeSource.MediaTime = t;
            }

        }

        public int StreamIndex
        {
            get { return _streamIndex; }
            set
            {
                DataNote.ObjectUndoUnit.SetProperty(this, "StreamIndex", _streamIndex, value);
                _streamIndex = value;
                NotifyPropertyChanged("StreamIndex");
                // Written after the notification, so handlers see the new field value before the
                // engine source does.
                _neeSource.StreamIndex = _streamIndex;
            }
        }

        public string FilePath
        {
            get { return _filePath; }
            set
            {
                DataNote.ObjectUndoUnit.SetProperty(this, "FilePath", _filePath, value);
                _filePath = value;
                NotifyPropertyChanged("FilePath");
                _neeSource.MediaName = FilePath;
            }
        }

        /// <summary>
        /// Not forwarded to the engine source and not recorded for undo.
        /// </summary>
        public MediaType MediaType { get; set; }

        public MediaItem()
            : base()
        {
            _neeSource = new NETLSource();
        }

        public void Add(Effect effect)
        {
            if (_effects == null)
            {
                _effects = new List<Effect>();
            }

            // Null or duplicate effects are ignored. This private list is what Effects exposes.
            if (effect == null || _effects.Contains(effect))
            {
                return;
            }

            _effects.Add(effect);
            base.Add(effect);
        }

        public void Remove(Effect effect)
        {
            if (_effects == null)
            {
                _effects = new List<Effect>();
            }

            // A freshly created list cannot contain the effect, so this returns.
            if (effect == null || !_effects.Contains(effect))
            {
                return;
            }

            _effects.Remove(effect);
            base.Remove(effect);
        }

        public void Add(Transition transition)
        {
            if (_transtions == null)
            {
                _transtions = new List<Transition>();
            }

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
            Track track = Parent as Track;
            if (track != null)
            {
                // Only audio and video tracks accept the source, and only if their NEEVTrack is a
                // NETLTrack; on any other parent the source stays unattached.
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
