using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace SelleVan.AssetsManager.AssetsLoader
{
    /// <summary>
    /// Loads assets of the Ellemex content on a background worker, then, on the UI thread, adds the
    /// result to the library and tells that the loading is done.
    /// </summary>
    internal abstract class ContentLoader : ILoader
    {
        public event RunWorkerCompletedEventHandler LoadCompleted;

        public void LoadAsync()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.RunWorkerCompleted += RunWorkerCompleted;
            worker.DoWork += DoWork;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Loads on the worker thread; the result set here is handed to AddToLibrary.
        /// </summary>
        protected abstract void DoWork(object sender, DoWorkEventArgs e);

        /// <summary>
        /// Adds the loaded result to the library, on the UI thread.
        /// </summary>
        protected virtual void AddToLibrary(object result)
        {
        }

        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (Application.Current == null)
                return;

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (e.Error == null)
                {
                    AddToLibrary(e.Result);
                }
                if (LoadCompleted != null)
                {
                    LoadCompleted(this, e);
                }
            }));

            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker != null)
            {
                worker.RunWorkerCompleted -= RunWorkerCompleted;
                worker.DoWork -= DoWork;
            }
        }
    }
}
