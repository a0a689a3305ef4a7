/*
 * Runs the Ellemex music creator on the background worker and registers each usable music asset
 * there, on the worker thread; AddToLibrary is left as the base no-op.
 */
using System.ComponentModel;

namespace SelleVan.AssetsManager.AssetsLoader
{
    /// <summary>
    /// Loads the music of the Ellemex content into the sample music of the media libraries.
    /// </summary>
    internal sealed class MusicLoader : ContentLoader
    {
        protected override void DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = false;
            MusicAssetCreator musicCreator = new MusicAssetCreator();
            musicCreator.MediaType = MediaTypes.Music;
            AcmeAdapter.OpenAcme(musicCreator);

            foreach (Asset music in musicCreator.AssetList)
            {
                MusicAsset musicAsset = music as MusicAsset;
                // Entries that are not a MusicAsset or cannot be used are skipped, though the
                // traced count still includes them.
                if (musicAsset != null && musicAsset.CanUse)
                {
                    AssetHelper.AddMusicAsset(music);
                }
            }

            NVTrace.TraceOutput("Load {0} music from Ellemex Content.", musicCreator.AssetList.Count);
            e.Result = true;
        }
    }
}
