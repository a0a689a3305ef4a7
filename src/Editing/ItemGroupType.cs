namespace SelleVan.Editing
{
    public enum ItemGroupType
    {
        /// <summary>
        /// None
        /// </summary>
        None,

        /// <summary>
        /// An ordinary item, in no group: the same as None.
        /// </summary>
        Normal = None,

        /// <summary>
        /// Choiceand template group.
        /// </summary>
        PiP,

        /// <summary>
        /// Movie wizard template
        /// </summary>
        MovieWizard,

        /// <summary>
        /// There are some items which are added by applying custom effect, they are invisible in timeline, edit view and properties view.
        /// For example, RemoveGreenEffect will add three item into videotract and two clipart into object track, but these items are invisible for user.
        /// </summary>
        Custom
    }
}
