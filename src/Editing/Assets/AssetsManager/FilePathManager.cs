using System;
using System.Collections.Generic;

namespace SelleVan.Editing.Assets.AssetsManager
{
    public class FilePathManager
    {
        private static FilePathManager mFilePathManager;

        private List<string> listFilePaths = new List<string>();

        private FilePathManager() { }

        /// <summary>
        /// Gets the FilePathManager instance.
        /// </summary>
        public static FilePathManager Instance
        {
            get
            {
                if (mFilePathManager == null)
                {
                    mFilePathManager = new FilePathManager();
                }

                return mFilePathManager;
            }
        }

        /// <summary>
        /// Add file paths to be checked. 
        /// </summary>
        public void AddPaths(IList<string> filePaths)
        {
            if (listFilePaths != null)
            {
                listFilePaths.AddRange(filePaths);
            }
        }

        /// <summary>
        /// Check if Paths contain certain filepath. The first matched filepath will be removed.
        /// </summary>
        /// <param name="path">Videoroot part of node.  i.e path = videoRoot.FirstChild.OuterXml</param>
        public bool CheckAndRemove(string path)
        {
            for( int i= listFilePaths.Count-1; i>= 0; i-- )
            {
                if (listFilePaths[i].Equals(path, StringComparison.CurrentCultureIgnoreCase))
                {
                    listFilePaths.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

    }
}
