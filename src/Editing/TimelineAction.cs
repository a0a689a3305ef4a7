/*
 * Timeline action codes with fixed values 0 to 10. Because each value is written out, reordering
 * or adding members leaves the existing codes unchanged.
 */
namespace SelleVan.Editing
{
    public enum TimelineAction
    {
        UpdateSelectItem = 0,
        UnlockStoryboardTracks = 1,
        CurrentTimeChanged = 2,
        EffectPropertyChanged = 3,
        ApplySelectedTransitionToAllClipsInTrack = 4,
        ApplySelectedTransitionToEmptyClipsInTrack = 5,
        ApplyRandomTransitionToAllClipsInTrack = 6,
        ApplyRandomTransitionToEmptyClipsInTrack = 7,
        SetDurationForAllInTrack = 8,
        NotifyDrawWaveform = 9,
        UnGroupPiP = 10
    }
}
