/*
 * Carries whether the movie option is now applied; the value is fixed by the constructor.
 */
namespace SelleVan.Assets.Interface
{
    public class MovieOptionApplyChangedEventArgs : System.EventArgs
    {
        public bool HasApplied { get; private set; }

        public MovieOptionApplyChangedEventArgs(bool hasApplied)
        {
            this.HasApplied = hasApplied;
        }
    }
}
