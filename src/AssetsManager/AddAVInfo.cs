/*
 * Holds an optional audio stream id, storing -1 when no id is given or the given id is below 128.
 */
namespace SelleVan.AssetsManager
{
    public sealed class AddAVInfo
    {
        public AddAVInfo()
        {
            _audioStreamId = -1;
        }
        public AddAVInfo(int audioStreamId)
        {
            // For example, 127 is stored as -1, while 128 is kept.
            if (audioStreamId < 128)
            {
                _audioStreamId = -1;
            }
            else
            {
                _audioStreamId = audioStreamId;
            }
        }
        int _audioStreamId;
        internal int AudioStreamId
        {
            get { return _audioStreamId; }
        }
    }
}
