/*
 * Holds movie output settings as mutable properties behind IMovieSetting. The parameterless
 * constructor passes null to the copying constructor, which then applies a fixed set of defaults.
 * SetSetting copies all seven values from another setting, IsSame compares them, and ToString
 * formats everything except the name.
 */
using SelleVan.MovieOption.Interface;
using SelleVan.Common;

namespace SelleVan.MovieOption
{
    /// <summary>
    /// Implementation of IMovieSetting.
    /// </summary>
    public class MovieSetting : IMovieSetting
    {
        #region IMovieSetting members
        public string MovieName { get; set; }

        public VMDAspectRatio AspectRatio { get; set; }

        public VMDSampleFormat SampleFormat { get; set; }

        public VMDResolution Resolution { get; set; }

        public VMDFrameRate FrameRate { get; set; }

        public VMDSamplingRate SamplingRate { get; set; }

        public VMDAudioChannel AudioChannel { get; set; }
        #endregion

        #region Constructors
        public MovieSetting()
            : this(null)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="setting">Movie setting which will be used to initialize current object.</param>
        public MovieSetting(IMovieSetting setting)
        {
            // Defaults: empty name, 16:9 aspect ratio, PAL sample format, 720x576 resolution, 25
            // fps, 48000 Hz sampling rate and 2 audio channels.
            if (setting == null)
            {
                MovieName = string.Empty;

                AspectRatio = VMDAspectRatio.From16x9();
                SampleFormat = VMDSampleFormat.FromPAL();
                Resolution = VMDResolution.FromInt(720, 576);
                FrameRate = VMDFrameRate.FromDouble(25d);
                SamplingRate = VMDSamplingRate.FromInt(48000);
                AudioChannel = VMDAudioChannel.FromInt(2);
            }
            else
            {
                this.SetSetting(setting);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Set new movie setting to current object.
        /// </summary>
        /// <param name="setting">New movie setting.</param>
        public void SetSetting(IMovieSetting setting)
        {
            // A null source is ignored and the current values stay as they are.
            if (setting == null)
            {
                return;
            }

            this.MovieName = setting.MovieName;
            this.AspectRatio = setting.AspectRatio;
            this.SampleFormat = setting.SampleFormat;
            this.Resolution = setting.Resolution;
            this.FrameRate = setting.FrameRate;
            this.SamplingRate = setting.SamplingRate;
            this.AudioChannel = setting.AudioChannel;
        }

        /// <summary>
        /// Check if target setting is same as current setting.
        /// </summary>
        /// <param name="setting">Target movie setting.</param>
        /// <returns>True if target setting is same as current setting.</returns>
        public bool IsSame(IMovieSetting setting)
        {
            // All seven properties must match under ==. The argument must not be null, since
            // reading its members would throw NullReferenceException.
            return (this.MovieName == setting.MovieName &&
                    this.AspectRatio == setting.AspectRatio &&
                    this.SampleFormat == setting.SampleFormat &&
                    this.Resolution == setting.Resolution &&
                    this.FrameRate == setting.FrameRate &&
                    this.SamplingRate == setting.SamplingRate &&
                    this.AudioChannel == setting.AudioChannel);
        }
        /// <summary>
        /// MovieName is left out of the text; only the six format values appear.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Resolution {0}, AspectRatio {1}, FrameRate {2}, SampleFormat {3}, AudioChannel {4}, SamplingRate {5}",
                  Resolution.ToString(), AspectRatio.ToString(), FrameRate.ToString(), SampleFormat.ToString(), AudioChannel.ToString(), SamplingRate.ToString());
        }
        #endregion
    }
}
