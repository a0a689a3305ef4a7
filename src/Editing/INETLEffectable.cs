namespace SelleVan.Editing
{
    /// <summary>
    /// An engine object that can carry effects.
    /// </summary>
    internal interface INETLEffectable
    {
        int EffectsCount { get; }

        void AddEffect(NETLEffect effect);

        NETLEffect GetEffect(int index);

        void RemoveAllEffects();
    }
}
