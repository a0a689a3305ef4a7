/*
 * Defines the fixed ratios between seconds, milliseconds, nanoseconds and media units. It converts
 * whole milliseconds to and from media units by multiplying or dividing by 10,000, and frame counts
 * to and from media units through the frame rate's exact fraction (30000/1001 for 29.97).
 */
using System;

namespace SelleVan.Utilities
{
	/// <summary>
	/// Represents the time and unit definitions used throughout Vision.
	/// </summary>
	/// <remarks>
	/// Vision media times are measured in terms of 100-nanosecond units. So for example, if you want to specify the 
	/// current n-th second in a vision media object you would use a value calculate via:
	/// Rendertimes = Seconds * <see cref="RefTime.Units"/>.
	/// For a detailed explanation take a look at the DirectShow documentation as it uses the same
	/// reference times. See https://msdn.microsoft.com/en-us/library/windows/desktop/dd388948%28v=vs.85%29.aspx
	/// for more details.
	/// </remarks>
	public static class RefTime
	{
		/// <summary>
		/// Number of ms in 1 sec
		/// </summary>
		public const long Milliseconds = 1000L;

		/// <summary>
		/// Number of ns in 1 sec
		/// </summary>
		public const long Nanoseconds = 1000000000L;

		/// <summary>
		/// Value for defining a Dshow/Vision reference time in units, where 1 second equals 10 million.
		/// </summary>
		public const long Units = 10000000L;
		
		/// <summary>
		/// Value for defining a Dshow/Vision reference time in mili seconds, where 1 second equals 10 000.
		/// </summary>
		public const long MSUnits = 10000L;

		/// <summary>
		/// One second in units.
		/// </summary>
		public const long ONESECOND = Units;

		///<summary>
		/// Convert from milliseconds to units
		///</summary>
		public static long MSToUnit(long milliseconds)
		{
			// 250 ms gives 2,500,000 units; beyond 922,337,203,685,477 ms the product no longer
			// fits in a long.
			return milliseconds * MSUnits;
		}

		///<summary>
		/// Convert from units to milliseconds.
		///</summary>
		public static long UnitToMS(long units)
		{
			// Integer division drops the remainder toward zero: 12,345 units give 1 ms and -5,000
			// units give 0, so any time under a millisecond is lost.
			return units / MSUnits;
		}

		///<summary>
		/// Convert a count of frames at the given frame rate to units.
		///</summary>
		public static long FrameCountToDuration(long frameCount, double frameRate)
		{
			return SelleVan.Editing.MTProjectManager.FrameCountToDuration(frameCount, frameRate);
		}

		///<summary>
		/// Convert units to the nearest count of frames at the given frame rate, the inverse of
		/// FrameCountToDuration, so a frame count survives the round trip.
		///</summary>
		public static long DurationToFrameCount(this long duration, double frameRate)
		{
			uint frameRateNumerator = 0, frameRateDenominator = 0;
			SelleVan.Editing.MTProjectManager.GetFrameRateNumeratorAndDenominator(frameRate, ref frameRateNumerator, ref frameRateDenominator);
			return (long)Math.Round((double)duration * frameRateNumerator / ((double)frameRateDenominator * Units));
		}
	}
}
