/*
 * Holds a timeline's audio output settings, sample rate and channel, as a value with field-wise
 * equality.
 */
using SelleVan.Common;
using SelleVan.AssetsManager;

namespace SelleVan.Editing
{
	public struct TimelineAudioFormat
	{
		public int SampleRate;
		public AudioChannel Channel;
		
		public override bool Equals(object obj)
		{
			if (!(obj is TimelineAudioFormat))
			{
				return false;
			}
			return this.Equals((TimelineAudioFormat)obj);
		}
		
		/// <summary>
		/// Two formats are equal only when both channel and sample rate match.
		/// </summary>
		public bool Equals(TimelineAudioFormat obj)
		{
			if (this.Channel != obj.Channel)
			{
				return false;
			}
			if (this.SampleRate != obj.SampleRate)
			{
				return false;
			}
			return true;
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
