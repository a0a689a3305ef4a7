/*
 * Extension methods on Timeline that find and fill the intro and outro slots of a wizard-built
 * movie. Each method walks every video track and looks only at the track's first and last item. A
 * slot counts as empty when it is a MovieWizard placeholder with no proxy, either directly or as
 * the single placeholder inside a composite item whose own group, or whose first nested item's
 * group, is MovieWizard. IsIntroOutroProxyEmpty reports whether any such slot exists,
 * GetFirstAndLastItem finds the content items just inside the slots, and
 * AddDefaultIntroOutroProxyItem puts a given item into the slots.
 */
using System;
using System.Linq;
using SelleVan.Assets.Interface;
using SelleVan.Editing.Extensions;

namespace SelleVan.Editing
{
    public static class IntroOutroAutoFillerHelper
    {
        public static string AUTO_FILLER_TAG = "001EE519-D950-4326-BB4C-EC085BF78E9F";

        /// <summary>
        /// Returns true as soon as any video track's first or last item is an empty slot. Tracks
        /// that are not VideoTrack are skipped, and a timeline with no matching item returns false.
        /// </summary>
        public static bool IsIntroOutroProxyEmpty(this Timeline timeline)
        {
            foreach (var track in timeline.Tracks)
            {
                VideoTrack videoTrack = track as VideoTrack;
                if (videoTrack != null)
                {
                    VisualItem item = null;
                    // Two passes: i == 0 checks the track's first item and i == 1 its last. On a
                    // one-item track, both passes see the same item.
                    for (int i = 0; i < 2; i++)
                    {
                        if (i == 0)
                        {
                            item = track.Items.FirstOrDefault();
                        }
                        else
                        {
                            item = track.Items.LastOrDefault();
                        }

                        if (item != null)
                        {
                            if (item is CompositeItem)
                            {
                                CompositeItem compositeItem = item as CompositeItem;
                                VisualItem nestedFirstItem = (item as CompositeItem).NestedItems.FirstOrDefault();

                                // A composite qualifies only if it, or its first nested item, is
                                // in the MovieWizard group, IsOnlyOnePlaceholderItem holds, and
                                // its first placeholder has no proxy yet.
                                if ((item.GroupType == ItemGroupType.MovieWizard || (nestedFirstItem != null && nestedFirstItem.GroupType == ItemGroupType.MovieWizard))
                                    && compositeItem.IsOnlyOnePlaceholderItem
                                    && (compositeItem.PlaceholderItems[0] as PlaceholderItem).ProxyItem == null)
                                {
                                    return true;
                                }
                            }
                            else if (item is PlaceholderItem && item.GroupType == ItemGroupType.MovieWizard && (item as PlaceholderItem).ProxyItem == null)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Looks the path up through the timeline's MyLibrary with GetAssetWithoutAddCategory and
        /// returns that result unchanged.
        /// </summary>
        public static AssetId GetAsset(this Timeline timeline, string path)
        {
            return timeline.MyLibrary.GetAssetWithoutAddCategory(path);
        }

        /// <summary>
        /// Callers should pass both refs in as null. Values are only overwritten when a match is
        /// found, and a later matching track overwrites an earlier one. The fallback at the end
        /// runs only when both refs are still null.
        /// </summary>
        public static void GetFirstAndLastItem(this Timeline timeline, ref VisualItem firstItem, ref VisualItem lastItem)
        {
            foreach (var track in timeline.Tracks)
            {
                VideoTrack videoTrack = track as VideoTrack;
                if (videoTrack != null)
                {
                    VisualItem item = null;
                    for (int i = 0; i < 2; i++)
                    {
                        if (i == 0)
                        {
                            item = track.Items.FirstOrDefault();
                        }
                        else
                        {
                            item = track.Items.LastOrDefault();
                        }

                        if (item != null)
                        {
                            bool foundPlaceholder = false;
                            if (item is CompositeItem)
                            {
                                CompositeItem compositeItem = item as CompositeItem;
                                VisualItem nestedFirstItem = (item as CompositeItem).NestedItems.FirstOrDefault();

                                if ((item.GroupType == ItemGroupType.MovieWizard || (nestedFirstItem != null && nestedFirstItem.GroupType == ItemGroupType.MovieWizard))
                                    && compositeItem.IsOnlyOnePlaceholderItem
                                    && (compositeItem.PlaceholderItems[0] as PlaceholderItem).ProxyItem == null)
                                {
                                    foundPlaceholder = true;
                                }
                            }
                            else if (item is PlaceholderItem && item.GroupType == ItemGroupType.MovieWizard && (item as PlaceholderItem).ProxyItem == null)
                            {
                                foundPlaceholder = true;
                            }

                            // Once the slot is known to be empty, the code scans the interior
                            // indexes 1 to Count-2 for the nearest non-TextItem. It scans forward
                            // for the intro and backward for the outro. Example: items
                            // [placeholder, text, clip A, clip B, placeholder] give firstItem =
                            // clip A and lastItem = clip B.
                            if (foundPlaceholder)
                            {
                                int itemCount = videoTrack.Items.Count;
                                //Check whether there's extra VisualItem that's not Placeholder/CompositeItem besides the Intro/Outro
                                if (itemCount > 2)
                                {
                                    if (i == 0)
                                    {
                                        for (int j = 1; j <= itemCount - 2; j++)
                                        {
                                            if (!(videoTrack.Items[j] is TextItem))
                                            {
                                                firstItem = videoTrack.Items[j];
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        for (int j = itemCount - 2; j >= 1; j--)
                                        {
                                            if (!(videoTrack.Items[j] is TextItem))
                                            {
                                                lastItem = videoTrack.Items[j];
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


            }

            // Fallback when no empty slot yielded anything: take the second and second-to-last
            // items of the first non-empty video track. MainVideoTrack is used when the returned
            // index is not positive. Example: four items give Items[1] and Items[2]; with two or
            // fewer items, both refs stay null.
            if (firstItem == null && lastItem == null)
            {
                VideoTrack videoTrack;
                int videoTrackIndex = timeline.GetFirstNonEmptyVideoTrackIndex();

                if (videoTrackIndex > 0)
                {
                    videoTrack = (VideoTrack)timeline.Tracks[videoTrackIndex];
                }
                else
                {
                    videoTrack = timeline.MainVideoTrack;
                }

                if (videoTrack != null)
                {
                    if (videoTrack.Items.Count > 2)
                    {
                        firstItem = videoTrack.Items[1];
                        lastItem = videoTrack.Items[videoTrack.Items.Count - 2];
                    }
                }
            }
        }

        /// <summary>
        /// A null timeline is ignored. intro true targets each video track's first item and false
        /// targets its last. The same item instance goes into every track that has an empty slot.
        /// FrameRate is copied from the timeline before any replacement.
        /// </summary>
        public static void AddDefaultIntroOutroProxyItem(this Timeline timeline, VisualItem item, bool intro)
        {
            if (timeline == null) return;

            //Set FrameRate here since defult VisualItem has not been updated with the Timeline.FrameRate.
            item.FrameRate = timeline.FrameRate;

            foreach (var track in timeline.Tracks)
            {
                VideoTrack videoTrack = track as VideoTrack;
                if (videoTrack != null)
                {
                    VisualItem firstItem;

                    if (intro)
                    {
                        firstItem = track.Items.FirstOrDefault();
                    }
                    else
                    {
                        firstItem = track.Items.LastOrDefault();
                    }

                    if (firstItem != null)
                    {
                        if (firstItem is CompositeItem)
                        {
                            CompositeItem compositeItem = firstItem as CompositeItem;
                            VisualItem nestedFirstItem = (firstItem as CompositeItem).NestedItems.FirstOrDefault();

                            if ((firstItem.GroupType == ItemGroupType.MovieWizard || (nestedFirstItem != null && nestedFirstItem.GroupType == ItemGroupType.MovieWizard))
                                    && compositeItem.IsOnlyOnePlaceholderItem
                                && (compositeItem.PlaceholderItems[0] as PlaceholderItem).ProxyItem == null)
                            {
                                // The swap happens inside the composite, on its single
                                // placeholder, rather than replacing the composite on the track.
                                compositeItem.ReplaceItem(compositeItem.PlaceholderItems[0], item, false);
                            }
                        }
                        else if (firstItem is PlaceholderItem && firstItem.GroupType == ItemGroupType.MovieWizard && (firstItem as PlaceholderItem).ProxyItem == null)
                        {
                            videoTrack.Replace(firstItem, item, false, false);// can not use timeline.ReplaceItem here, it will raise event
                        }
                    }
                }
            }
        }
    }
}
