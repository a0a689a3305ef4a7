using System;

namespace SelleVan.Editing
{
    /// <summary>
    /// One entry of an SRT subtitle file.
    /// </summary>
    public struct SrtSubtitleEntry
    {
        public TimeSpan StartTime;

        public TimeSpan EndTime;

        public string Text;
    }
}
