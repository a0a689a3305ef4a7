/*
 * Carries a playback event kind and an untyped payload. Create hands out instances from a fixed
 * ring of ten reused objects, while the constructor always makes a new one.
 */
using System;
using System.Collections.Generic;

namespace SelleVan.Preview.Interface
{
    public class PlaybackEventArgs : EventArgs
    {
        static private List<PlaybackEventArgs> _args = null;
        static private int _index = 0;

        /// <summary>
        /// Each call overwrites the next slot in turn, so an instance from Create keeps its values
        /// only until ten more Create calls have cycled back to it.
        /// </summary>
        static public PlaybackEventArgs Create(PlaybackEvent e, object data)
        {
            if (_args == null)
            {
                _args = new List<PlaybackEventArgs>(10);
                for (int i = 0; i < 10; i++)
                    _args.Add(new PlaybackEventArgs(PlaybackEvent.Unknown, null));
            }

            PlaybackEventArgs arg = _args[_index];
            arg.Event = e;
            arg.Data = data;
            ++_index;
            if (_index >= 10)
                _index = 0;
            return arg;
        }

        public PlaybackEventArgs(PlaybackEvent e)
            : this(e, null)
        {
        }

        public PlaybackEventArgs(PlaybackEvent e, object data)
        {
            Event = e;
            Data = data;
        }

        #region properties

        public PlaybackEvent Event { get; set; }

        public object Data { get; set; }

        #endregion
    }
}
