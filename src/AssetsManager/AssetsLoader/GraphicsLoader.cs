/*
 * Loads graphics assets on a background thread and hands them to the UI thread one at a time.
 * LoadAsync creates a BackgroundWorker and starts it. DoWork fills a GraphicAssetCreator through
 * the adapter and reports each GraphicsAsset as progress. ProgressChanged queues each asset onto
 * the application dispatcher for AssetHelper. RunWorkerCompleted raises LoadCompleted on the
 * dispatcher, then unhooks the worker's handlers.
 */
using SelleVan.Common;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace SelleVan.AssetsManager.AssetsLoader
{
    /// <summary>
    /// Manages the graphics assets loading
    /// </summary>
    internal sealed class GraphicsLoader : ILoader
    {
        /// <summary>
        /// Thumbnail symbol
        /// </summary>
        private const string thumbnailSymbol = @"_THUMB";

        public event RunWorkerCompletedEventHandler LoadCompleted;

        /// <summary>
        /// Loads the assets asynchronously
        /// </summary>
        public void LoadAsync()
        {
            // Each call builds a new worker, so overlapping calls run separate loads.
            // WorkerReportsProgress must be true, or ReportProgress in DoWork throws
            // InvalidOperationException.
            var bwGraphics = new BackgroundWorker
            {
                WorkerReportsProgress = true,
            };
            bwGraphics.RunWorkerCompleted += RunWorkerCompleted;
            bwGraphics.DoWork += DoWork;
            bwGraphics.ProgressChanged += ProgressChanged;
            // All three handlers are attached before the start, so no worker event can fire
            // without them.
            bwGraphics.RunWorkerAsync();
        }


        /// <summary>
        /// ProgressChanged event of backgroundworker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // With no running Application there is no dispatcher, so the asset is dropped.
            if (Application.Current == null)
                return;

            var guideline = e.UserState as GraphicsAsset;
            if (guideline != null)
            {
                // Loaded from Ellemex VISION Contents
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                    () =>
                    {
                        AssetHelper.AddGraphicAsset(guideline);
                    }
                    ));
            }
        }

        /// <summary>
        /// DoWork event of background worker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // Set to false first so that the early return below still completes with a false
            // result.
            e.Result = false;
            var backgroundWorker = sender as BackgroundWorker;
            if (backgroundWorker == null)
                return;

            var assetBuilder = new GraphicAssetCreator();
            AcmeAdapter.OpenAcme(assetBuilder);

            foreach (var asset in assetBuilder.AssetList)
            {
                var graphicAsset = asset as GraphicsAsset;
                if (graphicAsset != null)
                    backgroundWorker.ReportProgress(1, graphicAsset);
            }
            // The count covers every built entry, including any that were not GraphicsAsset and so
            // were not reported.
            NVTrace.TraceOutput("Load {0} graphics from Ellemex Content.", assetBuilder.AssetList.Count);
            e.Result = true;
        }

        /// <summary>
        /// Checks if the given file is a thumbnail file
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static bool IsThumbnailFile(string filePath)
        {
            // With no backslash, LastIndexOf gives -1, so the whole string is searched. A match
            // only counts after the first character: "A_THUMB.png" gives index 1 (true), while
            // "_THUMB.png" gives 0 (false).
            if (filePath.Substring(filePath.LastIndexOf(@"\") + 1).IndexOf(thumbnailSymbol, StringComparison.OrdinalIgnoreCase) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// RunWorkerCompleted event of background worker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (Application.Current == null)
                return;

            if(LoadCompleted != null)
            {
                // e.Result carries DoWork's true or false on to LoadCompleted subscribers.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                    () =>
                    {
                        LoadCompleted.Invoke(this, e);
                    }
                    ));
            }

            var backgroundWorker = sender as BackgroundWorker;
            if (backgroundWorker != null)
            {
                // Detaching lets the finished worker drop its references to this loader.
                backgroundWorker.RunWorkerCompleted -= RunWorkerCompleted;
                backgroundWorker.DoWork -= DoWork;
                backgroundWorker.ProgressChanged -= ProgressChanged;
            }
        }
    }
}
