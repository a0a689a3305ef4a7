using System;
using System.Collections.Generic;
using SelleVan.MovieOption.Interface;

namespace SelleVan.Common
{
    /// <summary>
    /// What the host and the editing side exchange about one title: the host fills it for loading
    /// (EditingLoader.PreLoad), and EditingSaver.SaveTitle fills it back when the title is saved.
    /// </summary>
    public class TitleLoadInfo
    {
        public int TitleId;

        /// <summary>
        /// The project stream (EditingProjectStream); tried first when loading.
        /// </summary>
        public string NVStream;

        /// <summary>
        /// The engine's timeline XML.
        /// </summary>
        public string NEEStream;

        public TitleOptions Options;

        public IList<TitleChapter> Chapters;

        public TitleViewMode ViewMode;

        public TitleType Type;

        /// <summary>
        /// Filled by a save with selection: one engine timeline per selected part.
        /// </summary>
        public List<SelectedTimeline> SelectedTimelines;

        public bool IsSlideShow;

        /// <summary>
        /// The authoring menu associated with the title's timeline.
        /// </summary>
        public Guid AssMenuId;

        /// <summary>
        /// The number of objects in the saved timeline.
        /// </summary>
        public int ObjectsNum;
    }
}
