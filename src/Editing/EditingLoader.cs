/*
 * Prepares the editing state for one title and then loads its saved project. PreSetting may first
 * supply movie settings and project options, and PreLoad then reuses an existing edit title or
 * builds a new one whose mode and settings come from the NV stream, the NEE stream or the load
 * options. LoadAsync then starts a background load of the parsed NV project or the NEE stream, or
 * calls LoadCompleted directly when nothing needs loading. LoadCompleted restores chapters, logs
 * errors, publishes the loaded event on the UI thread and calls Clear, which resets all per-load
 * fields so the instance can serve the next title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using Ellemex.License;
using SelleVan.MovieOption;
using SelleVan.MovieOption.Interface;
using SelleVan.Movie.Interface;
using SelleVan.Common;
using SelleVan.Editing.Interface;
using SelleVan.AssetsManager;


namespace SelleVan.Editing
{
    public class EditingLoader
    {
        /// <summary>
        /// Set by PreLoad and read again by LoadAsync and LoadChapters, so it must stay set until
        /// LoadCompleted runs.
        /// </summary>
        TitleLoadInfo loadInfo;
        /// <summary>
        /// Non-null only when PreLoad parsed a non-empty NV stream; LoadAsync gives it priority
        /// over the NEE stream.
        /// </summary>
        Serialization.EditingProject editingProject;
        /// <summary>
        /// Set to false only when PreLoad reuses an existing edit title, which makes LoadAsync skip
        /// loading and go straight to LoadCompleted.
        /// </summary>
        bool isNeedLoad = true;

        /// <summary>
        /// Optional base settings copied into each new edit item; when null, PreLoad may build them
        /// from the NEE stream.
        /// </summary>
        MovieOption.Interface.IMovieSetting preSetting;
        /// <summary>
        /// When set by PreSetting, this takes precedence over loadInfo.Options as the title's
        /// project option.
        /// </summary>
        TitleOptions projectOption;

        /// <summary>
        /// Holds the loader that is currently running until Clear drops it.
        /// </summary>
        MovieLoader movieLoader;

        #region Public Methods

        /// <summary>
        /// Must be called before PreLoad to have any effect, because PreLoad reads both fields when
        /// it builds a new title.
        /// </summary>
        public void PreSetting(IMovieSetting setting, TitleOptions option)
        {
            this.preSetting = setting;
            this.projectOption = option;
        }

        public void PreLoad(TitleLoadInfo loadInfo)
        {
            try
            {
                this.loadInfo = loadInfo;

                // If the title is already being edited, only the movie name is refreshed on all
                // three items, and their histories and settings are kept.
                var editTitle = EditingSolution.Manager.GetEditTitle(loadInfo.TitleId);
                if (null != editTitle)
                {
                    (editTitle.AdvMovie.Setting as MovieSetting).MovieName = loadInfo.Options.MovieName;
                    (editTitle.EasyMovie.Setting as MovieSetting).MovieName = loadInfo.Options.MovieName;
                    (editTitle.TemplateMovie.Setting as MovieSetting).MovieName = loadInfo.Options.MovieName;
                    EditingSolution.Manager.SetCurrentTitle(editTitle);
                    EditingSolution.Manager.SetEditingStatus(EditingStatus.IsInLoading);
                    isNeedLoad = false;

                    return;
                }

                // NEE settings are used only when no settings were supplied, no NV stream exists
                // and the NEE stream is non-empty.
                if (null == preSetting && string.IsNullOrEmpty(loadInfo.NVStream) && null != loadInfo.NEEStream && loadInfo.NEEStream.Length > 0)
                {
                    MovieSetting movieSetting = new MovieSetting();
                    movieSetting.FromNeeXMLString(loadInfo.NEEStream);
                    movieSetting.MovieName = loadInfo.Options.MovieName;
                    preSetting = movieSetting;
                }

                editTitle = new EditTitle();
                EditingSolution.Manager.SetCurrentTitle(editTitle);

                editTitle.AdvMovie = new EditItem();
                // Each edit item gets its own undo history under a fresh unique name, capped at 50
                // entries.
                editTitle.AdvMovie.History = new SelleVan.Utilities.UndoRedo.History(Guid.NewGuid().ToString());
                editTitle.AdvMovie.History.MaxSize = 50;
                editTitle.AdvMovie.Setting = new MovieSetting(preSetting);

                editTitle.EasyMovie = new EditItem();
                editTitle.EasyMovie.History = new SelleVan.Utilities.UndoRedo.History(Guid.NewGuid().ToString());
                editTitle.EasyMovie.History.MaxSize = 50;
                editTitle.EasyMovie.Setting = new MovieSetting(preSetting);

                editTitle.TemplateMovie = new EditItem();
                editTitle.TemplateMovie.History = new SelleVan.Utilities.UndoRedo.History(Guid.NewGuid().ToString());
                editTitle.TemplateMovie.History.MaxSize = 50;
                editTitle.TemplateMovie.Setting = new MovieSetting(preSetting);

                bool isParsed = false;
                if (null != loadInfo.NVStream && loadInfo.NVStream.Length > 0)
                {
                    isParsed = true;
                    try
                    {
                        editingProject = GetEditingProject(loadInfo.NVStream);
                        // Recorded only after the stream deserialized without throwing.
                        editTitle.LastGoodNVStream = loadInfo.NVStream;
                    }
                    catch (Exception e)
                    {
                        // When parsing fails, the mode is chosen by the fallback rules below, and
                        // editingProject is left empty.
                        isParsed = false;
                        editingProject = null;
                        NVTrace.ExceptionOutput(e);
                        NVTrace.ErrorOutput("The NV stream of title {0} could not be read, falling back to the saved view mode ({1}).", 
                                            loadInfo.TitleId, loadInfo.ViewMode);
                    }

                    if (null == editingProject)
                        isParsed = false;

                    if (isParsed)
                    {
                        // Projects of version 2 or later store the active view and separate
                        // express and advanced timelines, and each timeline's settings replace the
                        // defaults only when that timeline is present.
                        if (null != editingProject && editingProject.Version >= 2)
                        {
                            // handle active mode
                            if (editingProject.ActiveMode == Serialization.EditingViewMode.Storyboard)
			    {
                                editTitle.ActiveMode = MovieMode.ExpressMode;
			    }
			    else
			    {
                                editTitle.ActiveMode = MovieMode.AdvancedMode;
			    }

                            if (null != editingProject.ExpressTimeline)
                            {
                                editTitle.EasyMovie.Setting = GetMevieSetting(editingProject.ExpressTimeline.Name, editingProject.ExpressTimeline.VideoFormat, editingProject.ExpressTimeline.AudioFormat);
                            }
                            if (null != editingProject.Timeline)
                            {
                                editTitle.AdvMovie.Setting = GetMevieSetting(editingProject.Timeline.Name, editingProject.Timeline.VideoFormat, editingProject.Timeline.AudioFormat);
                            }
                        }
                        else
                        {
                            // Older projects have one timeline and project-level formats, so both
                            // items get identical settings and the title always opens in advanced
                            // mode.
                            editTitle.ActiveMode = MovieMode.AdvancedMode;

                            editTitle.EasyMovie.Setting = GetMevieSetting(editingProject.Timeline.Name, editingProject.VideoFormat, editingProject.AudioFormat);
                            editTitle.AdvMovie.Setting = GetMevieSetting(editingProject.Timeline.Name, editingProject.VideoFormat, editingProject.AudioFormat);
                        }
                    }
                }

                if (!isParsed)
                {
                    // Fallback order: a disc title always opens in express mode, then the view
                    // mode decides, then the last used project mode, and otherwise express mode
                    // unless it is a mobile title.
                    if (loadInfo.Type == TitleType.TitleDisc)
                    {
                        editTitle.ActiveMode = MovieMode.ExpressMode;
                    }
                    else if (loadInfo.ViewMode == TitleViewMode.Storyboard)
                    {
                        editTitle.ActiveMode = MovieMode.ExpressMode;
                    }
                    else if (loadInfo.ViewMode == TitleViewMode.Timeline)
                    {
                        editTitle.ActiveMode = MovieMode.AdvancedMode;
                        // Advanced mode is downgraded to express for a PC title when the
                        // DirectorMode license limit is zero or below.
                        if (loadInfo.Type == TitleType.TitlePC && LicenseHelper.GetLimitationValue(LicenseLimitationId.DirectorMode, false, false) <= 0)
                        {
                            editTitle.ActiveMode = MovieMode.ExpressMode;
                        }
                    }
                    else if (EditingSolution.Configuration.Timeline.LastProjectMode == ProjectMode.AdvancedMode)
                    {
                        editTitle.ActiveMode = MovieMode.AdvancedMode;
                        if (loadInfo.Type == TitleType.TitlePC && LicenseHelper.GetLimitationValue(LicenseLimitationId.DirectorMode, false, false) <= 0)
                        {
                            editTitle.ActiveMode = MovieMode.ExpressMode;
                        }
                    }
                    else
                    {
                        editTitle.ActiveMode = MovieMode.ExpressMode;
                        if (loadInfo.Type == TitleType.TitleMobile) // mobile Title setting in Director only
                        {
                            editTitle.ActiveMode = MovieMode.AdvancedMode;
                        }
                    }
                }

                if (null == projectOption)
                    projectOption = loadInfo.Options;

                editTitle.ProjectOption = projectOption;

                // The movies are created only after ActiveMode, the settings and ProjectOption are
                // final, because creation reads the title as it stands.
                EditingSolution.Manager.CreateEasyMovie(editTitle);
                EditingSolution.Manager.CreateAdvMovie(editTitle);
                EditingSolution.Manager.CreateTempMovie(editTitle);

                EditingSolution.Manager.SetEditingStatus(EditingStatus.IsInLoading);
                NVTrace.TraceOutput("Active Mode: {0}", editTitle.ActiveMode.ToString());
                // Logs the settings of whichever item the active mode selects.
                NVTrace.TraceOutput("Movie Setting: {0}", 
                                    editTitle.ActiveMode == MovieMode.AdvancedMode ? editTitle.AdvMovie.Setting.ToString() : editTitle.EasyMovie.Setting.ToString());
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed unless editing debug is enabled, so the title
                // may be left partly built while LoadAsync still runs.
                NVTrace.ExceptionOutput(e);
                if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// IsProject is true only when an NV project load was started, and it stays false when the
        /// NEE path runs or when loading is deferred.
        /// </summary>
        public void LoadAsync(ref bool IsProject)
        {
            IsProject = false;

            // Loading waits for the asset category manager, and the handler below runs LoadAsync
            // again once it has initialized.
            if (!SelleVan.AssetsManager.CategoryManager.Instance.IsInitialized)
            {
                SelleVan.AssetsManager.CategoryManager.Instance.InitializeCompleted += new EventHandler(CategoryManager_InitializeCompleted);
                return;
            }

            if (isNeedLoad && null != editingProject)
            {
                movieLoader = new MovieLoader();
                movieLoader.LoadNVProjectAsync(editingProject);
                IsProject = true;
                return;
            }

            // Reached only when no NV project was parsed, and it requires only a non-null NEE
            // stream.
            if (isNeedLoad && null != loadInfo.NEEStream)
            {
                movieLoader = new MovieLoader();
                movieLoader.LoadNEEProjectAsync(loadInfo.NEEStream);

                return;
            }

            // Covers a reused title and titles with neither stream, so the editor still moves to
            // the editing state and gets the loaded event.
            LoadCompleted(LoadError.NoError, null);
        }

        private void CategoryManager_InitializeCompleted(object sender, EventArgs e)
        {
            bool loadIsProejct = false;
            // Unsubscribes first so the handler runs only once, and the deferred call's IsProject
            // result is discarded.
            SelleVan.AssetsManager.CategoryManager.Instance.InitializeCompleted -= new EventHandler(CategoryManager_InitializeCompleted);
            this.LoadAsync(ref loadIsProejct);
        }
        #endregion

        #region Load Callback
        /// <summary>
        /// Runs after the background load, or directly from LoadAsync, and must run before Clear
        /// because LoadChapters reads loadInfo and editingProject.
        /// </summary>
        internal void LoadCompleted(LoadError error, IList<string> files)
        {
            // Chapters are restored for every result except Unknown, including partial errors.
            if(error != LoadError.Unknown)
                LoadChapters();

            if (error != LoadError.NoError)
            {
                NVTrace.ErrorOutput("There are errors on loading movie: {0}", error.ToString());
                if (null != files && files.Count > 0)
                {
                    foreach (string file in files)
                    {
                        NVTrace.TraceOutput("Error file: {0}", file);
                    }
                }
            }

            // Status and event are queued to the UI thread, so Clear below usually runs before the
            // handlers, while error and files are captured by the lambda and stay intact.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                EditingSolution.Manager.SetEditingStatus(EditingStatus.IsInEditing);
                ParseAudios(new Queue<KeyValuePair<string, int>>(EditingSolution.NeedParseAudios));
                EditingSolution.NeedParseAudios.Clear();
                EditingSolution.GetEvent<EditingLoadedEvent>().Publish(new EditingLoadedEventArgs(error, files));
            }));

            Clear();
        }

        /// <summary>
        /// Parses the audio streams queued during the load one after another: each RunAsync cancels
        /// the parse before it, so the next one starts when the parser stops.
        /// </summary>
        private void ParseAudios(Queue<KeyValuePair<string, int>> audios)
        {
            if (audios.Count == 0)
                return;

            var audio = audios.Dequeue();
            EventHandler onStop = null;
            onStop = (sender, e) =>
            {
                AudioStreamParser.Instance.ParserStop -= onStop;
                ParseAudios(audios);
            };
            AudioStreamParser.Instance.ParserStop += onStop;
            AudioStreamParser.Instance.RunAsync(audio.Key, audio.Value, null);
        }

        /// <summary>
        /// Resets all per-load state, including isNeedLoad back to true, and leaves the edit title
        /// held by the manager untouched.
        /// </summary>
        public void Clear()
        {
            loadInfo = null;
            editingProject = null;

            preSetting = null;
            projectOption = null;

            isNeedLoad = true;

            movieLoader = null;
        }

        /// <summary>
        /// Applies loadInfo.Chapters to the current item's timeline, with positions converted to
        /// frames at the current frame rate and offset by MarkIn.
        /// </summary>
        private void LoadChapters()
        {
            try
            {
                if (null == loadInfo.Chapters)
                {
                    return;
                }

                var movie = EditingSolution.Manager.CurrentItem.Movie as Timeline;
                double currentFps = EditingSolution.Manager.CurrentItem.Setting.FrameRate.DoubleValue;
                // NEE projects carry no chapters of their own, so the given chapters are just
                // added, with no removal and no undo entry.
                if (null == editingProject && isNeedLoad)  // if load from NEE project
                {
                    foreach (var c in loadInfo.Chapters)
                    {
                        if (null != c)
                        {
                            // If the conversion yields 50 frames and MarkIn is 100, the chapter is
                            // placed at frame 150, and it is skipped when CanAddChapter rejects
                            // that position.
                            Chapter chapter = new Chapter(c.Name, RefTime.DurationToFrameCount(c.Position,currentFps) + movie.MarkIn, movie.ChapterManager);
                            if (movie.ChapterManager.CanAddChapter(chapter.Position))
                            {
                                movie.ChapterManager.Add(chapter);
                            }
                        }
                    }
                    return;
                }

                bool replaceChapters = true;
                IList<Chapter> currentChapters = new List<Chapter>();

                // Only chapters strictly between MarkIn and MarkOut are compared, so chapters
                // sitting exactly on either mark are not counted.
                foreach (Chapter c in movie.ChapterManager.ReadOnlyChapters)
                {
                    if (c.Position > movie.MarkIn && c.Position < movie.MarkOut)
                        currentChapters.Add(c);
                }

                // The chapters are kept only if the counts match and every given chapter matches
                // one existing chapter on both name and frame position, which avoids an undo entry
                // when nothing changed.
                if (currentChapters.Count == loadInfo.Chapters.Count)
                {
                    bool isSameChapters = true;
                    foreach (var c in loadInfo.Chapters)
                    {
                        bool sameOne = false;
                        foreach (var tc in currentChapters)
                        {
                            if (c.Name == tc.Name && RefTime.DurationToFrameCount(c.Position,currentFps) + movie.MarkIn == tc.Position)
                            {
                                sameOne = true;
                                break;
                            }
                        }

                        if (!sameOne)
                        {
                            isSameChapters = false;
                            break;
                        }
                    }

                    if (isSameChapters)
                        replaceChapters = false;
                }
                currentChapters.Clear();

                if (replaceChapters)
                {
                    // Keeps the change flag from before, so that it can be raised after the
                    // replacement when it was not already set.
                    bool oldChange = movie.UndoHistory.IsChanged(false);

                    // Removal and re-adding are recorded as one undo step, so a single undo
                    // restores the previous chapters.
                    movie.UndoHistory.Start("Remove and Add Chapters");
                    movie.ChapterManager.RemoveAll();
                    foreach (var c in loadInfo.Chapters)
                    {
                        if (null != c)
                        {
                            Chapter chapter = new Chapter(c.Name, RefTime.DurationToFrameCount(c.Position, currentFps) + movie.MarkIn, movie.ChapterManager);
                            if (movie.ChapterManager.CanAddChapter(chapter.Position))
                            {
                                movie.ChapterManager.Add(chapter);
                            }
                        }
                    }
                    movie.UndoHistory.Commit();

                    if (!oldChange)
                        movie.UndoHistory.IsChanged(true);
                }
            }
            catch (Exception e)
            {
                NVTrace.ExceptionOutput(e);
                if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Throws on null, and exceptions from deserialization reach PreLoad's inner catch, which
        /// switches to the fallback mode rules.
        /// </summary>
        Serialization.EditingProject GetEditingProject(string stream)
        {
            if (null == stream)
                throw new ArgumentNullException("stream");

            return Serialization.EditingProjectStream.Deserialize(stream);
        }

        /// <summary>
        /// Builds settings from one timeline's formats: the frame rate comes from CustomFps, the
        /// size from width and height, and the sample format is PAL only for a PAL TV format and
        /// NTSC for every other format.
        /// </summary>
        MovieSetting GetMevieSetting(string name, TimelineVideoFormat vFormat, TimelineAudioFormat aFormat)
        { 
            return new MovieSetting()
            {
                MovieName = name,
                AspectRatio = vFormat.AspectRatio == SelleVan.AssetsManager.AspectRatio.Custom ? VMDAspectRatio.FromDouble((double)vFormat.CustomAspectRatio.Width / vFormat.CustomAspectRatio.Height) : VMDAspectRatio.FromAspectRatio(vFormat.AspectRatio),
                FrameRate = VMDFrameRate.FromDouble(vFormat.CustomFps),
                Resolution = VMDResolution.FromInt(vFormat.Width, vFormat.Height),
                SampleFormat = VMDSampleFormat.FromSampleFormat(vFormat.TVFormat == TVFormat.PAL ? SampleFormat.PAL : SampleFormat.NTSC),
                SamplingRate = VMDSamplingRate.FromInt(aFormat.SampleRate),
                AudioChannel = VMDAudioChannel.FromAudioChannel(aFormat.Channel)
            };
        }
        #endregion
    }
}
