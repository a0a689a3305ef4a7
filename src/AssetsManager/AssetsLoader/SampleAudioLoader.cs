/*
 * Loads sample audio assets on a background thread and reports completion on the WPF application
 * dispatcher. LoadAsync starts a BackgroundWorker whose DoWork fills an AudioAssetCreator through
 * AcmeAdapter, registers each usable AudioFile with AssetHelper.AddMusicAsset, then sets the
 * result to true. The completion handler passes the worker's event args on to LoadCompleted
 * through the dispatcher, then detaches both handlers from the worker.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using SelleVan.Common;
using SelleVan.AssetsManager.Serialization;
using System.Linq;
using SelleVan.Assets.Interface;

namespace SelleVan.AssetsManager.AssetsLoader
{
    internal sealed class SampleAudioLoader : ILoader
    {
        public SampleAudioLoader()
        {
        }

        public event RunWorkerCompletedEventHandler LoadCompleted;

        public void LoadAsync()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.RunWorkerCompleted += RunWorkerCompleted;
            worker.DoWork += DoWork;
            worker.RunWorkerAsync(); 
        }

        void DoWork(object sender, DoWorkEventArgs e)
        {
            // Result is true only once registration and the trace call have both finished.
            e.Result = false;
            AudioAssetCreator audioCreator = new AudioAssetCreator();
            audioCreator.MediaType = MediaTypes.Audio;
            AcmeAdapter.OpenAcme(audioCreator);

            foreach (Asset audio in audioCreator.AssetList)
            {
                AudioFile audioAsset = audio as AudioFile;
                // Entries that are not AudioFile, or whose CanUse is false, are skipped but still
                // counted in the trace message.
                if (audioAsset != null && audioAsset.CanUse)
                {
                    AssetHelper.AddMusicAsset(audio);
                }
            }

            NVTrace.TraceOutput("Load {0} audio from Ellemex Content.", audioCreator.AssetList.Count);
            e.Result = true;
        }

        void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // With no application there is no dispatcher to post to, so the event is not raised
            // and the worker's handlers stay attached.
            if (Application.Current == null)
                return;
            if (LoadCompleted != null)
            {
                // BeginInvoke queues the raise on the UI thread and does not wait for listeners to
                // run.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    LoadCompleted(this, e);
                }));
            }
            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker != null)
            {
                worker.RunWorkerCompleted -= RunWorkerCompleted;
                worker.DoWork -= DoWork;
            }
        }
    }
}
