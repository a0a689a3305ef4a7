/*
 * Holds a waveform result: the request unit it answers, a start and end sample, and an array of
 * wave ranges; only the request unit is null-checked.
 */
namespace SelleVan.Editing
{
    using System;

    public sealed class WaveformResult
    {
        private WaveformRequestUnit _waveformRequestUnit;
        public WaveformRequestUnit WaveformRequestUnit
        {
            get
            {
                return _waveformRequestUnit;
            }
            internal set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                else _waveformRequestUnit = value;
            }
        }
        public int StartSample { get; internal set; }
        public int EndSample { get; internal set; }
        /// <summary>
        /// Nothing ties this array's length to StartSample and EndSample, and a null array is
        /// accepted.
        /// </summary>
        public WaveRange[] EntireSampleValues { get; internal set; }

        public WaveformResult(WaveformRequestUnit waveformRequestUnit, int startSample, int endSample, WaveRange[] sampleValues)
        {
            // Checked here so the exception names the constructor parameter rather than the
            // setter's value.
            if (waveformRequestUnit == null)
                throw new ArgumentNullException("waveformRequestUnit");
            this.WaveformRequestUnit = waveformRequestUnit;
            this.StartSample = startSample;
            this.EndSample = endSample;
            this.EntireSampleValues = sampleValues;
        }

        /// <summary>
        /// Leaves WaveformRequestUnit null until internal code assigns it.
        /// </summary>
        public WaveformResult()
        {
        }
    }
}
