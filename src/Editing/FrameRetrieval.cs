/*
 * Internal event delegate for retrieved frames, and frame kinds numbered 0 to 3.
 */
namespace SelleVan.Editing
{
    internal delegate void FrameRetrievedEventHandler(object sender, FrameRetrievedEventArgs e);

    internal enum FrameType
    {
        None = 0,
        FirstFrame = 1,
        LastFrame = 2,
        SerialFrames = 3
    }
}
