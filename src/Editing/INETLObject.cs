using NFX;
using NEE;

namespace SelleVan.Editing
{
    /// <summary>
    /// Interface for NetLays that can have effects
    /// </summary>
    internal interface INETLEffectable
    {
        int EffectsCount
        {
            get;
        }

        /// <summary>
        /// Add effect to the effect list.
        /// </summary>
        void AddEffect(NETLEffect effect);

        NETLEffect GetEffect(int index);

        void RemoveAllEffects();
    }

    /// <summary>
    /// Interface for NetLays that supports transition effects
    /// </summary>
    internal interface INETLTransable
    {
        void AddTransition(NETLTransition transition);
        int TransitionsCount
        {
            get;
        }

        NETLTransition GetTransition(int index);

        void RemoveAllTransitions();
    }
}
