/*
 * Loads a movie into the current title, either from an NV EditingProject or from a NEE timeline
 * string, waiting on asynchronous library work. NV loading creates the mode items, starts library
 * deserialization and waits for LibraryDeserializeEvent. The handler rebuilds the matching
 * timeline on the UI thread, copies saved theme settings into configuration and reports completion
 * once both load flags are true. NEE loading registers the timeline's media files, adds them to
 * the active library, waits for the matching AddMediaAssetEvent and then builds the timeline from
 * the NEE object. Each path reports through LoadCompleted, and the flags, project and sender ids
 * are instance state shared between the start methods and the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelleVan.Editing.Interface;
using System.Windows;
using SelleVan.Assets.Interface;
using NEE;
using SelleVan.Common;
using SelleVan.Movie.Interface;
using SelleVan.Editing.Assets;
using SelleVan.Editing.Serialization;

namespace SelleVan.Editing
{
    public class MovieLoader
    {
        /// <summary>
        /// Version 2 and later projects carry separate express and advanced timelines. Older
        /// projects have one MediaData, which is loaded into the active mode only.
        /// </summary>
        public void LoadNVProjectAsync(EditingProject editingProject)
        {
            NVTrace.TraceOutput("Load movie from NV project file");
            _editingProject = editingProject;
            EditTitle title = EditingSolution.Manager.CurrentTitle;

            // Subscribing before any DeserializeAsync call means a library that finishes early
            // still reaches the handler.
            EditingSolution.GetEvent<LibraryDeserializeEvent>().Subscribe(OnLibraryDeserialized, true);

            if (editingProject != null && editingProject.Version >= 2)
            {
                if (editingProject.ExpressTimeline != null)
                {
                    EditingSolution.Manager.CreateEasyMovie(title);
                    // Cleared just before this library starts loading; OnLibraryDeserialized sets
                    // it back when this library reports.
                    isEasyModeAssetsLoaded = false;
                    title.EasyMovie.Library.DeserializeAsync(editingProject.ExpressTimeline.MediaData);
                }
                
                if (editingProject.Timeline != null)
                {
                    EditingSolution.Manager.CreateAdvMovie(title);
                    isAdvModeAssetsLoaded = false;
                    title.AdvMovie.Library.DeserializeAsync(editingProject.Timeline.MediaData);
                }
            }
            else if (editingProject != null)
            {
                if (title.ActiveMode == MovieMode.AdvancedMode)
                {
                    EditingSolution.Manager.CreateAdvMovie(title);
                    isAdvModeAssetsLoaded = false;
                    title.AdvMovie.Library.DeserializeAsync(editingProject.MediaData);
                }
                else
                {
                    EditingSolution.Manager.CreateEasyMovie(title);
                    isEasyModeAssetsLoaded = false;
                    title.EasyMovie.Library.DeserializeAsync(editingProject.MediaData);
                }
            }
            
            // Both flags stay true when no library load was started, such as for a null project or
            // a version 2 project with no timelines, so loading completes at once.
            if (isAdvModeAssetsLoaded && isEasyModeAssetsLoaded)
            {
                EditingSolution.GetEvent<LibraryDeserializeEvent>().Unsubscribe(OnLibraryDeserialized);
                LoadCompleted(LoadError.NoError, null);
                return;
            }
        }

        public void LoadNEEProjectAsync(string neeStream)
        {
            // A string that yields no timeline completes with NoError and nothing loaded.
            neeTimeline = NETLTimeline.LoadFromString(neeStream);
            if (neeTimeline == null)
            {
                LoadCompleted(LoadError.NoError, null);
                return;
            }
            var filenames = TimelineHelper.GetFileNamesFromNeTimeline(neeTimeline);
            // With no media files there is nothing to wait for, so the timeline is built
            // immediately.
            if (filenames == null || filenames.Count == 0)
            {
                LoadNEETimeline(LoadError.NoError, null);
                return;
            }
            NVTrace.TraceOutput("Load movie from NEE project file");
            EditTitle title = EditingSolution.Manager.CurrentTitle;

            EditingSolution.GetEvent<AddMediaAssetEvent>().Subscribe(OnAddMediafiles, true);

            // Paths are registered with the shared FilePathManager before the assets are added.
            SelleVan.Editing.Assets.AssetsManager.FilePathManager.Instance.AddPaths(filenames);

            if (title.ActiveMode == MovieMode.AdvancedMode)
            {
                // The returned sender id is kept so OnAddMediafiles can ignore events from other
                // add operations.
                _addMediaSenders.Add(title.AdvMovie.Library.AddMediaAssetAsync(filenames, false));
            }
            else
            {
                _addMediaSenders.Add(title.EasyMovie.Library.AddMediaAssetAsync(filenames, false));
            }
        }

        private void LoadNEETimeline(LoadError error, IList<string> files)
        {
            try
            {
                EditTitle title = EditingSolution.Manager.CurrentTitle;
                if (title.ActiveMode == MovieMode.AdvancedMode == true)
                {
                    var timeline = title.AdvMovie.Movie as Timeline;
                    var netl = neeTimeline;
                    // The NEE durations are adjusted with the library's media category before
                    // conversion; the library must be a SelleVan.Assets.Library for this cast.
                    TimelineHelper.FixDuration(netl, (title.AdvMovie.Library as SelleVan.Assets.Library).MediaCategory);
                    timeline.FromTimelineCOM((NeTimeline)netl.INETLObject);
                }
                else
                {
                    var timeline = title.EasyMovie.Movie as Timeline;
                    var netl = neeTimeline;
                    TimelineHelper.FixDuration(netl, (title.EasyMovie.Library as SelleVan.Assets.Library).MediaCategory);
                    timeline.FromTimelineCOM((NeTimeline)netl.INETLObject);
                    // Express mode then runs its fix-ups in this order: gaps and overlaps, video
                    // cut by text, theme music, audio fades, and the license check.
                    TimelineHelper.FixGapAndOverlap(timeline);
                    TimelineHelper.CutVideoItemByText(timeline);
                    TimelineHelper.FixMusicItemOfMovieTheme(timeline);
                    TimelineHelper.FixAudioFadeOutFadeInTransition(timeline);
                    TimelineHelper.CheckEssentialLicense(timeline);
                }

                LoadCompleted(error, files);
            }
            catch (Exception ex)
            {
                NVTrace.ExceptionOutput(ex);
                if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                    throw ex;
                // Outside debug mode any failure reports LoadError.Unknown without a file list,
                // replacing the error passed in.
                LoadCompleted(LoadError.Unknown, null);
                return;
            }
        }

        private void OnLibraryDeserialized(LibraryDeserializeArgs args)
        {
            // Make sure the UI thread call the design due to view association with the vm would be made in the design.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    EditTitle title = EditingSolution.Manager.CurrentTitle;
                    // The event's LibraryId decides which mode's timeline is rebuilt. An event for
                    // another library sets no flag but still runs the configuration step below.
                    if (args.LibraryId == title.EasyMovie.Library.ID)
                    {
                        // For projects older than version 2 the express movie is not deserialized
                        // here, only fixed up.
                        if (_editingProject != null && _editingProject.Version >= 2 && _editingProject.ExpressTimeline != null)
                        {
                            title.EasyMovie.Movie.DeserializeFrom(_editingProject.ExpressTimeline);
                        }
                        TimelineHelper.FixGapAndOverlap(title.EasyMovie.Movie as Timeline);
                        TimelineHelper.CheckEssentialLicense(title.EasyMovie.Movie as Timeline);
                        isEasyModeAssetsLoaded = true;
                    }
                    if (args.LibraryId == title.AdvMovie.Library.ID)
                    {
                        if (_editingProject != null && _editingProject.Version >= 2 && _editingProject.Timeline != null)
                        {
                            title.AdvMovie.Movie.DeserializeFrom(_editingProject.Timeline);
                        }
                        else
                        {
                            title.AdvMovie.Movie.DeserializeFrom(_editingProject.Timeline);
                            if (title.AdvMovie.Movie as Timeline != null)
                            {
                                (title.AdvMovie.Movie as Timeline).MovieMode = MovieMode.AdvancedMode;
                            }
                        }
                        isAdvModeAssetsLoaded = true;
                    }
                    // Theme settings saved with the active mode's timeline are copied to the
                    // shared movie wizard configuration and saved on every library event that
                    // reaches this point.
                    if (title.ActiveMode == MovieMode.ExpressMode && _editingProject.ExpressTimeline != null)
                    {
                        EditingSolution.Configuration.MovieWizard.IsThemeMusicEnabled = _editingProject.ExpressTimeline.AppliedMovieThemeMusicEnabled;
                        EditingSolution.Configuration.MovieWizard.IsPanZoomEnabled = _editingProject.ExpressTimeline.AppliedMovieThemePanZoomEnabled;
                        EditingSolution.Configuration.MovieWizard.ApplySceneDetection = _editingProject.ExpressTimeline.AppliedMovieThemeSceneDetection;
                        EditingSolution.Configuration.MovieWizard.MusicBalance = _editingProject.ExpressTimeline.AppliedMovieThemeMusicBalance;
                        EditingSolution.ConfigurationThemeGuid = _editingProject.ExpressTimeline.AppliedMovieThemeID;
                        EditingSolution.Configuration.Save();
                    }
                    else if (title.ActiveMode == MovieMode.AdvancedMode && _editingProject.Timeline != null)
                    {
                        EditingSolution.Configuration.MovieWizard.IsThemeMusicEnabled = _editingProject.Timeline.AppliedMovieThemeMusicEnabled;
                        EditingSolution.Configuration.MovieWizard.IsPanZoomEnabled = _editingProject.Timeline.AppliedMovieThemePanZoomEnabled;
                        EditingSolution.Configuration.MovieWizard.ApplySceneDetection = _editingProject.Timeline.AppliedMovieThemeSceneDetection;
                        EditingSolution.Configuration.MovieWizard.MusicBalance = _editingProject.Timeline.AppliedMovieThemeMusicBalance;
                        EditingSolution.ConfigurationThemeGuid = _editingProject.Timeline.AppliedMovieThemeID;
                        EditingSolution.Configuration.Save();
                    }
                    // Completion waits for both libraries; a mode whose load was never started
                    // kept its flag true.
                    if (isEasyModeAssetsLoaded && isAdvModeAssetsLoaded)
                    {
                        EditingSolution.GetEvent<LibraryDeserializeEvent>().Unsubscribe(OnLibraryDeserialized);
                        LoadCompleted(LoadError.NoError, null);
                    }
                }
                catch (Exception ex)
                {
                    // On failure the handler unsubscribes and reports Unknown before logging, so
                    // later library events for this load are not handled.
                    EditingSolution.GetEvent<LibraryDeserializeEvent>().Unsubscribe(OnLibraryDeserialized);
                    LoadCompleted(LoadError.Unknown, null);
                    NVTrace.ExceptionOutput(ex);
                    if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                        throw ex;
                }
            }));
        }

        private void OnAddMediafiles(AddMediaAssetEventArgs args)
        {
            // Events from add operations that this loader did not start are ignored.
            if (!_addMediaSenders.Contains(args.EventSourceId))
            {
                return;
            }

            // Statuses other than Completed are ignored; only completion continues the load.
            if (args.Status == AddMediaAssetStatus.Completed)
            {
                _addMediaSenders.Remove(args.EventSourceId);
                EditingSolution.GetEvent<AddMediaAssetEvent>().Unsubscribe(OnAddMediafiles);

                LoadError loadError = LoadError.NoError;
                IList<string> files = null;
                // Any path with an error code turns the result into FilesLoadFailed and passes the
                // failed paths along, yet the timeline is still built.
                if (args.PathToErrorCode != null && args.PathToErrorCode.Count > 0)
                {
                    files = new List<string>();
                    loadError = LoadError.FilesLoadFailed;
                    foreach (var item in args.PathToErrorCode)
                    {
                        files.Add(item.Key);
                    }
                }

                // LoadNEETimeline is posted to the UI thread, matching how library deserialization
                // is handled.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    LoadNEETimeline(loadError, files);
                }));
            }
        }

        private void LoadCompleted(LoadError error, IList<string> files)
        {
            // Every outcome, success or error, is forwarded to the manager's Loader.
            EditingSolution.Manager.Loader.LoadCompleted(error, files);
        }

        private NETLTimeline neeTimeline;
        private EditingProject _editingProject;

        /// <summary>
        /// Since Library load inside movie asynchronous, we need flags to check if they are all loaded.
        /// </summary>
        private bool isEasyModeAssetsLoaded = true;
        private bool isAdvModeAssetsLoaded = true;
        /// <summary>
        /// Holds ids of add-media operations started by LoadNEEProjectAsync; an id is removed when
        /// its add completes.
        /// </summary>
        private AddMediaSenders _addMediaSenders = new AddMediaSenders();
    }
}
