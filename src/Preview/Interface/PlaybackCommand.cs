/*
 * Playback navigation commands: cut jumps, frame steps, stop, and first-frame and last-frame
 * jumps.
 */
namespace SelleVan.Preview.Interface
{
    public enum PlaybackCommand
    {
        JumpToPreviousCut,
        JumpToNextCut,
        SeekToPreviousFrame,
        SeekToNextFrame,
        Stop,
        JumpToFirstFrame,
        JumpToLastFrame
    }
}
