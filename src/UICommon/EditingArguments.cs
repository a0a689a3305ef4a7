using System.Windows.Threading;



namespace SelleVan.UICommon {
    /// <summary>
    /// Timeline action.
    /// </summary>
    public enum TimelineAction {
        /// <summary>update selected item.</summary>
        UpdateSelectItem,
        /// <summary>unlock story board track.</summary>
        UnlockStoryboardTracks,
        /// <summary>current time changes.</summary>
        CurrentTimeChanged,
        /// <summary>effect property changes.</summary>
        EffectPropertyChanged,
        /// <summary>apply selectedtransition to all clips in track.</summary>
        ApplySelectedTransitionToAllClipsInTrack,
        /// <summary>apply selectedtransition to range items.</summary>
        ApplySelectedTransitionToEmptyClipsInTrack,
        /// <summary>apply random transition to all clips in track.</summary>
        ApplyRandomTransitionToAllClipsInTrack,
        /// <summary>apply random transition to range items.</summary>
        ApplyRandomTransitionToEmptyClipsInTrack,
        /// <summary>set duration of all in track.</summary>
        SetDurationForAllInTrack,
        /// <summary>notify draw waveform.</summary>        
        NotifyDrawWaveform,
        /// <summary>unglroup picture-in-picture.</summary>
        UnGroupPiP
    }

    /// <summary>
    /// Info field action.
    /// </summary>
    public enum InfoFieldAction {
        /// <summary>show.</summary>
        Show,
        /// <summary>hide.</summary>
        Hide,
    }

    /// <summary>
    /// Info field type.
    /// </summary>
    public enum InfoFieldType {
        /// <summary>timeline drag.</summary>
        TimelineDrag,
        /// <summary>timeline paste.</summary>
        TimelinePaste,
        /// <summary>background rendering.</summary>
        BackgroundRendering,
        /// <summary>easy module music.</summary>
        EasymodeMusic,
    }
}
