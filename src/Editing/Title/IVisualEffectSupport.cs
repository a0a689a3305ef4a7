/*
 * Declares two capability interfaces. IEffectable exposes its effects only as a
 * ReadOnlyCollection, so callers change them through Add and Remove. The internal ITransable does
 * the same for transitions and also exposes an INETLTransable object.
 */
using System.Collections.ObjectModel;
using NeeLib = NEE;

namespace SelleVan.Editing.Title
{
    /// <summary>
    /// Effect support interface
    /// </summary>
    public interface IEffectable
    {
        ReadOnlyCollection<Effect> Effects
        {
            get;
        }
        void Add(Effect effect);
        void Remove(Effect effect);
    }

    /// <summary>
    /// Transition support interface
    /// </summary>
    internal interface ITransable
    {
        ReadOnlyCollection<Transition> Transitions
        {
            get;
        }
        INETLTransable NeeTransable
        {
            get;
        }
        void Add(Transition transition);
        void Remove(Transition transition);
    }
}
