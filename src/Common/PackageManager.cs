namespace SelleVan.Common
{
    /// <summary>
    /// Answers for media files that belong to installed content packages. No package is
    /// registered in this program, so every file stands for itself: its full name is its own and
    /// it stays in the media library.
    /// </summary>
    public class PackageManager
    {
        private PackageManager()
        {
        }

        public string GetPackageFullName(string fullName)
        {
            return fullName;
        }

        public bool IsNeedRemoveFromMediaLibrary(string fullName)
        {
            return false;
        }
    }
}
