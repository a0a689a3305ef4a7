/*
 * Delivers a waveform producer event value and a caller-supplied object to event handlers; both
 * are set by the constructor and can be reassigned only inside the assembly.
 */
namespace SelleVan.Editing
{
    using System;

    public sealed class WaveformProducerEventArgs : EventArgs
    {
        public WaveformProducerEvent WaveformProducerEvent { get; internal set; }
        public object UserData { get; internal set; }

        public WaveformProducerEventArgs(WaveformProducerEvent waveformProducerEvent, object userData)
        {
            this.WaveformProducerEvent = waveformProducerEvent;
            this.UserData = userData;
        }
    }
}
