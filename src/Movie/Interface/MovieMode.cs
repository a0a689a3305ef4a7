/*
 * Movie modes valued 1 to 3, so default(MovieMode), which is zero, matches no member.
 */
namespace SelleVan.Movie.Interface
{
    public enum MovieMode
    {
        ExpressMode = 1,
        AdvancedMode = 2,
        TemplateMode = 3,
    }
}
