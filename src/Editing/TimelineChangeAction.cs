using SelleVan.Assets.Interface;

namespace SelleVan.Editing
{
    /// <summary>
    /// Additional action for the timeline changed event action
    /// </summary>
    public enum TimelineChangeAction
    {
        /// <summary>
        /// unknown change
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// changed timeline durationCount
        /// </summary>
        TimelineDuration = 1,
                
        /// <summary>
        /// changed timeline format
        /// </summary>
        TimelineFormat = 2,
        
        /// <summary>
        /// added a track
        /// </summary>
        AddTrack = 3,
        
        /// <summary>
        /// removed a track
        /// </summary>
        RemoveTrack = 4,
        
        /// <summary>
        /// added an item into a track
        /// </summary>
        AddTrackItem = 5,
               
        /// <summary>
        /// removed an item from a track
        /// </summary>
        RemoveTrackItem = 6,

        /// <summary>
        /// added an custom effect 
        /// </summary>
        AddEffectItem = 7,

        /// <summary>
        /// removed an custom effect
        /// </summary>
        RemoveEffectItem = 8,

        /// <summary>
        /// changed the property of an item or an effect
        /// </summary>
        EffectItemProperty = 9,

        /// <summary>
        /// changed the property of an item or an effect, with new keyframe.
        /// </summary>
        EffectItemPropertyWithNewKeyframe = 10,
    }
}
