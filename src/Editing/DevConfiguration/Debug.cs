/*
 * Holds one flag, false by default, behind a read-write property. The editing conversion code
 * rethrows exceptions it has caught only while the flag is true.
 */
using System.Windows;
using System.Xml.Serialization;

namespace SelleVan.Editing.DevConfiguration
{
    public class Debug
    {
        #region Properties
        public bool IsEditingDebugEnable
        {
            get { return isEditingDebugEnable; }
            set { isEditingDebugEnable = value; }
        }

        #endregion

        #region Variables
        bool isEditingDebugEnable = false;
        #endregion
    }
}
