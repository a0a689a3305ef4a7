namespace SelleVan.Editing
{
    /// <summary>
    /// An engine object that can carry transitions.
    /// </summary>
    internal interface INETLTransable
    {
        int TransitionsCount { get; }

        void AddTransition(NETLTransition transition);

        NETLTransition GetTransition(int index);

        void RemoveAllTransitions();
    }
}
