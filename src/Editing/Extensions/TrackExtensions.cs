using SelleVan.Common;
using SelleVan.Editing.Internal;

namespace SelleVan.Editing.Extensions
{
	/// <summary>
	/// This class extends <see cref="Track"/> class.
	/// </summary>
	public static class TrackExtensions
	{
		/// <summary>
		/// Shifts the items of the track in overwrite mode.
		/// </summary>
		/// <param name="track">The moving track.</param>
		/// <param name="startTime">The start time of the shifting region.</param>
		/// <param name="shiftOffset">The shifting offset.</param> 
		public static void OverwriteShift(this Track track, long startTime, long shiftOffset)
		{
			TrackHelper.OverwriteShift(track, startTime, shiftOffset);
		}

		/// <summary>
		/// Apply transition.
		/// </summary>
		/// <param name="track">The input track.</param>
		/// <param name="type">The transition apply type.</param>
		/// <param name="transitionItem">The transition item.</param>
		public static void ApplyTransition(this Track track, ApplyTransitionType type, TransitionItem transitionItem)
		{
			if (track is VideoTrack)
			{
				TrackHelper.ApplyTransition(track as VideoTrack, type, transitionItem);
				return;
			}

			if (track is AudioTrack)
			{
				TrackHelper.ApplyTransition(track as AudioTrack, type, transitionItem);
			}
		}

		/// <summary>
		/// Shifts items following <paramref name="shiftStartTime"/> by <paramref name="shiftOffset"/>
		/// while keeping PiP overlap groups intact on video tracks.
		/// Other tracks use a plain Track.Shift.
		/// </summary>
		/// <param name="track">The input track.</param>
		/// <param name="shiftStartTime">Items starting at-or-after this time get shifted.</param>
		/// <param name="shiftOffset">Shift amount (positive = right).</param>
		public static void ShiftWithGroupedPiPs(this Track track, long shiftStartTime, long shiftOffset)
		{
			if (track == null || shiftOffset == 0)
			{
				return;
			}

			if (track is VideoTrack)
			{
				TrackHelper.ShiftWithGroupedPiPs(track as VideoTrack, shiftStartTime, shiftOffset);
				return;
			}

			// Non-video tracks have no PiP semantics; plain shift is correct.
			track.Shift(shiftStartTime, shiftOffset);
		}
	}
}
