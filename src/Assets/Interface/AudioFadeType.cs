namespace SelleVan.Assets.Interface
{
    /// <summary>
    /// Default audio fade type definition in library.
    /// </summary>
    public enum AudioFadeType
    {
        None = 0,
        FadeIn,
        FadeOut,
        FadeInAndFadeOut,
        CrossFade,
    }
}
