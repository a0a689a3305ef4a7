using NeeLib = NEE;

namespace SelleVan.Editing
{
    /// <summary>
    /// Track Audio View Mode.
    /// </summary>
    public enum TrackAudioViewMode
    {
        ShowNothing,//no draw
        ShowWaveform,//draw wave
        ShowEnvelope, //draw line
    }
}
