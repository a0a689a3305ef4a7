namespace SelleVan.Common
{
    public class TitleChapter
    {
        public string Name;

        /// <summary>
        /// From the title's start, in 100-ns units.
        /// </summary>
        public long Position;
    }
}
