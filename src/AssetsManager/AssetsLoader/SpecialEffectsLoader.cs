using NFX;

namespace SelleVan.AssetsManager.AssetsLoader
{
    /// <summary>
    /// Loader of the special effects, handed the effect manager before the effects are enumerated.
    /// The special effects themselves come from the preference files and the transition packs.
    /// </summary>
    internal sealed class SpecialEffectsLoader
    {
        public IEffectManager EffectManager { get; set; }
    }
}
