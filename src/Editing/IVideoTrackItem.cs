/*
 * Contract for items that expose frame images. Each Load method takes a target width and height,
 * and the serial load also takes a start, a span and a count.
 */
using System.Collections.ObjectModel;
using SelleVan.Assets;
using SelleVan.Assets.Interface;

namespace SelleVan.Editing
{
    public interface IVideoTrackItem
    {
        FrameSource FirstFrame { get; }

        FrameSource LastFrame { get; }

        ObservableCollection<FrameSource> SerialFrames { get; }

        void LoadFirstFrame(int width, int height);

        void LoadLastFrame(int width, int height);

        void LoadSerialFrames(int width, int height, long start, long span, int count);
    }
}
