/*
 * Plain settable records that describe imported media. They hold its durations, which streams it
 * has, DRM protection and sample format, and, for slideshows, the picture and length of each
 * slide. No member checks or derives anything; values are only stored and returned.
 */
using System;
using System.Collections.ObjectModel;
using Ellemex.License;

namespace SelleVan.Utilities.ExternalFunction
{
	public sealed class SlideshowSegment
	{
		public string PicturePath
		{
			get
			{
				return _picturePath;
			}
			set
			{
				_picturePath = value;
			}
		}
		
		public Int64 Duration
		{
			get
			{
				return _duration;
			}
			set
			{
				_duration = value;
			}
		}
		
		/// <summary>
		/// MSUnits times 4000 is 40,000,000 media units, so a slide lasts four seconds unless it is
		/// set otherwise.
		/// </summary>
		private Int64 _duration = (long)RefTime.MSUnits * 4000;
		private string _picturePath;
	}



	public sealed class ExternalMediaInfo
	{
		public Int64 VideoDuration
		{
			get
			{
				return _videoDuration;
			}
			set
			{
				_videoDuration = value;
			}
		}
		
		public Int64 AudioDuration
		{
			get
			{
				return _audioDuration;
			}
			set
			{
				_audioDuration = value;
			}
		}
		
		public bool HasVideo
		{
			get
			{
				return _hasVideo;
			}
			set
			{
				_hasVideo = value;
			}
		}
		
		public bool HasAudio
		{
			get
			{
				return _hasAudio;
			}
			set
			{
				_hasAudio = value;
			}
		}
				
		public bool IsSlideshow
		{
			get
			{
				return _isSlideShow;
			}
			set
			{
				_isSlideShow = value;
			}
		}
		
		public Collection<SlideshowSegment> SlideArray
		{
			get
			{
				return _slideArray;
			}
			set
			{
				_slideArray = value;
			}
		}
		
		public Collection<LicenseLimitationId> InterceptedLimitations
		{
			get
			{
				return _interceptedLimitations;
			}
			set
			{
				_interceptedLimitations = value;
			}
		}		

		public bool ProtectedByDRM
		{
			get
			{
				return _protectedByDRM;
			}
			set
			{
				_protectedByDRM = value;
			}
		}		

		public SampleFormatTypes SampleFormatType
		{
			get
			{
				return _sampleFormatType;
			}
			set
			{
				_sampleFormatType = value;
			}
		}
		
		/// <summary>
		/// A value of -1 tells an unset duration apart from a real one.
		/// </summary>
		private Int64 _videoDuration = -1;
		private Int64 _audioDuration = -1;
		private bool _hasAudio;
		private bool _hasVideo;
		private bool _isSlideShow;
		private bool _protectedByDRM;
		/// <summary>
		/// Both collections start as null, and the setters store the reference they are given, so
		/// readers must allow for null.
		/// </summary>
		private Collection<SlideshowSegment> _slideArray;
		private Collection<LicenseLimitationId> _interceptedLimitations;
		/// <summary>
		/// Starts as the enum's zero value.
		/// </summary>
		private SampleFormatTypes _sampleFormatType;
	}
}
