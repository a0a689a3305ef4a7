using System;

namespace SelleVan.Editing
{
    /// <summary>
    /// The struct wraps the peak value of the wave form with caculated
    /// </summary>
    public struct WaveRange
    {
        private Int16 _maxValue ;
        private Int16 _minValue;
        /// <summary>
        /// peak's max value
        /// </summary>
        public Int16 MaxValue { get { return _maxValue; } set { _maxValue = value; } }
        /// <summary>
        /// peak's min value
        /// </summary>
        public Int16 MinValue { get { return _minValue; } set { _minValue = value; } }
    }

    /// <summary>
    ///  The unit used for requested, part of the entire waveforms required
    /// </summary>
    public sealed class WaveformRequestUnit
    {
        public WaveformRequestUnit(string id, string fileName, int audioStreamIndex,
            long startTime, long duration, double totalSamplesRequired, long mediaSetDuration)
        {
            this.ID = id;
            this.FileName = fileName;
            this.StartTime = startTime;
            this.Duration = duration;
            this.AudioStreamIndex = audioStreamIndex;
            this.TotalSamplesRequired = totalSamplesRequired;
            this.MediaSetDuration = mediaSetDuration;
        }

        /// <summary>
        /// Gets the ID of the media file to which the range belongs
        /// </summary>
        public string ID { get; internal set; }

        /// <summary>
        /// Gets file name
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName { get; internal set; }

        /// <summary>
        /// Gets index of the audio stream
        /// </summary>
        /// <value>The index of the audio stream.</value>
        public int AudioStreamIndex { get; internal set; }

        /// <summary>
        /// Gets start time
        /// </summary>
        /// <value>The start time.</value>
        public long StartTime { get; internal set; }

        /// <summary>
        /// Gets duraion
        /// </summary>
        /// <value>The duration.</value>
        public long Duration { get; internal set; }

        /// <summary>
        /// Gets maximum total samples which can be distribute in the wave form wiget
        /// </summary>
        public double TotalSamplesRequired { get; internal set; }

        /// <summary>
        /// Gets ratio value
        /// </summary>
        /// <value>The ratio.</value>
        public double ZoomRatio { get; internal set; }

        /// <summary>
        /// Gets the MediaSet duraiton.
        /// </summary>
        /// <value>The media set duration.</value>
        public long MediaSetDuration { get; internal set; }

        public override bool Equals(object obj)
        {
            if (!(obj is WaveformRequestUnit))
                return false;

            WaveformRequestUnit requst = obj as WaveformRequestUnit;

            bool result = String.Compare(requst.FileName, FileName, StringComparison.OrdinalIgnoreCase) == 0;
            result = result && (requst.AudioStreamIndex == AudioStreamIndex) && requst.StartTime == StartTime && requst.ID == ID &&
                     requst.Duration == Duration && requst.TotalSamplesRequired == TotalSamplesRequired;
            return result;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = FileName == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(FileName);
                hash = hash * 31 + (ID == null ? 0 : ID.GetHashCode());
                hash = hash * 31 + AudioStreamIndex;
                hash = hash * 31 + StartTime.GetHashCode();
                hash = hash * 31 + Duration.GetHashCode();
                return hash;
            }
        }
    }
}
