/*
 * Carries whether the new skin is dark. The setter is public, so any holder can change the value
 * after construction.
 */
namespace SelleVan.Assets.Interface
{
    public class SkinChangedEventArgs : System.EventArgs
    {
        private bool _isDarkMode;

        public SkinChangedEventArgs(bool isDarkMode)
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
