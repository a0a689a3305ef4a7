/*
 * Extensions that apply custom effects across a track: they gather effects flagged IsApplyToAll,
 * put clones of them onto items, and update or remove matching copies on every item. Gathering
 * matches effects by Name alone, while updating and removing match by NeeGuid together with Name.
 * Items in the MovieWizard group are left out of every pass.
 */
using SelleVan.Assets.Interface;
using System.Collections.Generic;

namespace SelleVan.Editing.Extensions.EasyMode
{
    public static class TrackExtensions
    {
        public static void ApplyAllEffect(this Track track, VisualItem appliedItem)
        {
            // No effects are copied onto a MovieWizard item.
            if (appliedItem != null && appliedItem.GroupType == ItemGroupType.MovieWizard)
            {
                return;
            }

            // Keyed by effect name and filled as the items are scanned in order. A flagged effect
            // is added when its name is new, and an unflagged one with that name removes the
            // entry. A name is therefore kept only when its last occurrence is flagged: flagged,
            // unflagged, flagged keeps the third, while flagged, flagged keeps the first.
            Dictionary<string, EffectItem> sourceDic = new Dictionary<string, EffectItem>();
            VisualItem newInsertItem = null;
            // Get all the item effects that is applied to all
            foreach (var item in track.ReadOnlyItems)
            {
                // appliedItem is found during the same scan, and its own effects count toward the
                // gathered set. A null appliedItem leaves newInsertItem null, so nothing is
                // copied.
                if (newInsertItem == null && item == appliedItem)
                {
                    newInsertItem = item;
                }

                var actionItem = item as SourceItem;
                if (actionItem != null && item.GroupType != ItemGroupType.MovieWizard)
                {
                    foreach (var effect in actionItem.ReadOnlyCustomEffects)
                    {
                        var exist = sourceDic.ContainsKey(effect.Name);
                        if (effect.IsApplyToAll)
                        {
                            if (!exist)
                            {
                                sourceDic.Add(effect.Name, effect);
                            }
                        }
                        else if (exist)
                        {
                            sourceDic.Remove(effect.Name);
                        }
                    }
                }
            }

            if (newInsertItem != null && newInsertItem is SourceItem)
            {
                // Add the previous effects to the new inserted clips
                SourceItem source = (SourceItem)newInsertItem;
                foreach (var effect in sourceDic)
                {
                    bool hasNotAllow = false;
                    // A gathered effect is skipped when LibraryHelper.NotAllowExistAtSameTime
                    // reports a conflict, by AssetID, with any effect already on the target.
                    for (int i = 0; i < source.ReadOnlyCustomEffects.Count; i++)
                    {
                        bool notAllow = LibraryHelper.NotAllowExistAtSameTime(source.ReadOnlyCustomEffects[i].AssetID, effect.Value.AssetID);
                        if (notAllow)
                        {
                            hasNotAllow = true;
                            break;
                        }
                    }

                    // The target receives a clone, so the gathered effect stays owned by the item
                    // it came from.
                    if (!hasNotAllow)
                    {
                        ((SourceItem)newInsertItem).AddCustomEffect(effect.Value.Clone() as EffectItem);
                    }
                }
            }
        }

        public static void ApplyEffectToAll(this Track track, EffectItem effectItem)
        {
            if (track != null && effectItem != null)
            {
                // Mark as Apply to all first for case 37098
                effectItem.IsApplyToAll = true;
                // The flag is set on effectItem before cloning, so each clone is taken from the
                // flagged effect. Text items that are not IsNeeVisible are skipped; every other
                // SourceItem outside MovieWizard gets its own clone.
                foreach (var item in track.Items)
                {
                    if ((item is TextItem) && !(item as TextItem).IsNeeVisible)
                    {
                        continue;
                    }

                    var actionItem = item as SourceItem;
                    if (actionItem != null && actionItem.GroupType != ItemGroupType.MovieWizard)
                    {
                        actionItem.AddCustomEffect(effectItem.Clone() as EffectItem);
                    }
                }
            }
        }

        public static void UpdateEffectItemApplyToAllFlag(this Track track, EffectItem effectItem)
        {
            if (track != null && effectItem != null)
            {
                foreach (var item in track.Items)
                {
                    var actionItem = item as SourceItem;
                    if (actionItem != null && actionItem.GroupType != ItemGroupType.MovieWizard)
                    {
                        foreach (var effect in actionItem.ReadOnlyCustomEffects)
                        {
                            // Only the first effect on each item that matches both NeeGuid and
                            // Name takes the flag; later matches on the same item keep their own
                            // flag.
                            if (effect.NeeGuid == effectItem.NeeGuid && effect.Name == effectItem.Name)
                            {
                                effect.IsApplyToAll = effectItem.IsApplyToAll;
                                break;
                            }
                        }
                    }
                }
            }
        }

        public static void RemoveEffectToAll(this Track track, EffectItem effectItem)
        {
            if (track != null && effectItem != null)
            {
                foreach (var item in track.Items)
                {
                    var actionItem = item as SourceItem;
                    // This pass touches only GroupType None items, so PiP and Custom items are
                    // skipped too, unlike the passes above that skip only MovieWizard.
                    if (actionItem != null && actionItem.GroupType == ItemGroupType.None)
                    {
                        for(int i = 0; i < actionItem.ReadOnlyCustomEffects.Count; i ++)
                        {
                            var effect = actionItem.ReadOnlyCustomEffects[i];
                            if (effect.NeeGuid == effectItem.NeeGuid && effect.Name == effectItem.Name)
                            {
                                actionItem.RemoveCustomEffect(effect);
                                // Only the first match on each item is removed; the loop ends
                                // right after the removal.
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
