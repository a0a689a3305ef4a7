/*
 * Supplies the listener for the session log: CreateListener rejects a null or empty trace name,
 * makes sure the application's debug data folder exists, and returns a FileListener for that name
 * that writes through a MessageOnlyLayout into that folder.
 */
using System;
using System.IO;

using SelleVan.Common;
using SelleVan.Utilities.Logging;
using SelleVan.Utilities.Logging.Layout;

namespace SelleVan.Utilities.UndoRedo
{
    /// <summary>
    /// Session Log Listener should use this Config class(setting: width all kinds of Trace Source).
    /// </summary>
    class SessionLogConfig : IConfig
    {
        public SessionLogConfig()
        {
        }

        #region IConfig Members

        public IListener CreateListener(string name)
        {
            // A null name throws ArgumentNullException and an empty one throws ArgumentException,
            // both before any folder is touched.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name.Length == 0)
            {
                throw new ArgumentException("Please specified the name of trace", "name");
            }

            // create folder
            string folder = AppData.AppDataDebugFolder;

            // The folder is created before the listener is built, so it exists by the time
            // FileListener receives it.
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // create layout
            MessageOnlyLayout layout = new MessageOnlyLayout();

            return new FileListener(name, layout, folder);
        }

        #endregion
    }
}
