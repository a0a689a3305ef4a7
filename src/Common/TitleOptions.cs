/*
 * Carries a title's movie name within TitleLoadInfo.Options, exchanged between host and editing
 * side.
 */
namespace SelleVan.Common
{
    public class TitleOptions
    {
        public string MovieName;
    }
}
