namespace SelleVan.Utilities.Logging
{
    /// <summary>
    /// A configuration holds all information about a logging set.
    /// </summary>
    /// <remarks>
    /// It is used to create listeners only.
    /// </remarks>
    public interface IConfig
    {
        /// <summary>
        /// Creates a listener with the given name.
        /// </summary>
        /// <param name="name">Name of the listener.</param>
        /// <returns>The created listener.</returns>
        IListener CreateListener(string name);
    }
}
