/*
 * Fills the sample file provider from the Ellemex content on the background worker, video samples
 * first and then pictures, and leaves no work for AddToLibrary on the UI thread.
 */
using System.ComponentModel;

namespace SelleVan.AssetsManager.AssetsLoader
{
    /// <summary>
    /// Loads the sample videos and pictures of the Ellemex content into the sample file provider.
    /// </summary>
    internal sealed class SampleFileLoader : ContentLoader
    {
        /// <summary>
        /// Supplied by the caller; every entry is handed to it from the worker thread.
        /// </summary>
        private readonly SampleFileProvider _sampleFileProvider;

        public SampleFileLoader(SampleFileProvider sampleFileProvider)
        {
            _sampleFileProvider = sampleFileProvider;
        }

        protected override void DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = false;
            foreach (MediaTypes mediaType in new MediaTypes[] { MediaTypes.Video, MediaTypes.Image })
            {
                // The media type is set before OpenAcme runs the creator, and the same type is
                // passed to the provider with each entry.
                SampleFilesCreator samplesCreator = new SampleFilesCreator();
                samplesCreator.MediaType = mediaType;
                AcmeAdapter.OpenAcme(samplesCreator);

                foreach (SampleFileEntry entry in samplesCreator.SampleFileEntries)
                {
                    _sampleFileProvider.AddToLibrary(entry, mediaType);
                }

                NVTrace.TraceOutput("Load {0} sample files of {1} from Ellemex Content.", samplesCreator.SampleFileEntries.Count, mediaType);
            }
            e.Result = true;
        }
    }
}
