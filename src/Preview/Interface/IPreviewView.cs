/*
 * Preview view contract: the main playback controller, the background renderer, and a call to
 * clear the preview selection.
 */
using SelleVan.Common;

namespace SelleVan.Preview.Interface
{
    public interface IPreviewView
    {
        IPlaybackController MainPlayback { get; }
        IBackgroundRender BGRendering { get; }
        void ClearPreviewSelection();
    }
}
