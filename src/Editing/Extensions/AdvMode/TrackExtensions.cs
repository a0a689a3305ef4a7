/*
 * Extension that sets every image item on a video track to one duration. Items after each changed
 * image, together with their linked audio, are moved by the same difference.
 */
using System;
using SelleVan.Assets.Interface;

namespace SelleVan.Editing.Extensions.AdvMode
{
    public static class TrackExtensions
    {
        public static void SetDurationForAllImage(this VideoTrack videoTrack, long duration)
        {
            // A null track or a zero duration leaves the track unchanged.
            if(videoTrack != null && duration != 0)
            {
                foreach (var item in videoTrack.Items)
                {
                    if(item is ImageItem)
                    {
                        long oldDuration = item.Duration;
                        // newDuration holds the change, not the new length: setting a 100 image to
                        // 150 gives 50, and setting a 200 image to 150 gives -50.
                        long newDuration = duration - oldDuration;
                        item.Trim(false, newDuration, false, 0);
                        for (int i = videoTrack.Items.IndexOf(item) + 1; i < videoTrack.Items.Count; i++)
                        {
                            videoTrack.Items[i].StartTime = videoTrack.Items[i].StartTime + newDuration;

                            SourceItem oriItem = videoTrack.Items[i] as SourceItem;
                            if( oriItem != null &&  oriItem.LinkedItem != null)
                            {
                                Track track = oriItem.LinkedItem.FindParent<Track>();
                                // A linked item moves only when it sits on this track's own
                                // AudioTrack; links to other tracks stay where they are.
                                if(videoTrack.AudioTrack == track)
                                {
                                    oriItem.LinkedItem.StartTime = oriItem.LinkedItem.StartTime + newDuration;
                                }

                            }
                        }
                    }
                }
            }
        }
    }
}
