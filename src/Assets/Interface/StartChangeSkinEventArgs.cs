/*
 * Carries whether the skin being switched to is dark. The setter is public, so any holder can
 * change the value after construction.
 */
namespace SelleVan.Assets.Interface
{
    public class StartChangeSkinEventArgs : System.EventArgs
    {
        private bool _isDarkMode;

        public StartChangeSkinEventArgs(bool isDarkMode)
        {
            this.IsDarkMode = isDarkMode;
        }

        public bool IsDarkMode
        {
            get
            {
                return this._isDarkMode;
            }
            set
            {
                this._isDarkMode = value;
            }
        }
    }
}
