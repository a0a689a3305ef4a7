/*
 * Tests for saving and reopening titles, chapter and beat-marker rules under undo and redo,
 * frame-rate rescaling, movie-setting changes, the configuration file, motion-tracker project
 * splitting and title lookup. Most tests build a title with NewTitle, which makes it the shared
 * EditingSolution.Manager's current title and gives its active item an initialized Timeline.
 * AddEffect then gives that timeline a length in frames as one undo step. Chapters turns the
 * chapter list into "Name@Position" strings so one array checks names, positions and order. Tests
 * that save, reopen or look up titles remove them from the shared manager in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NEE;
using SelleVan.Common;
using SelleVan.Editing.Interface;
using SelleVan.Movie.Interface;
using SelleVan.MovieOption;
using SelleVan.MovieOption.Interface;
using SelleVan.Utilities;
using SelleVan.Utilities.UndoRedo;
using Xunit;

namespace SelleVan.Editing.Tests
{
    /// <summary>
    /// The tests share the process-wide EditingSolution.Manager, and each NewTitle call replaces
    /// its current title.
    /// </summary>
    public class ProjectTests
    {
        /// <summary>
        /// A title as EditingLoader.PreLoad builds it (three edit items, each with its own history
        /// and settings), with the timeline of the active item made as EditingManager.CreateAdvMovie
        /// / CreateEasyMovie make it. Their media library is left out: it holds WPF images, which
        /// don't load under Mono.
        /// </summary>
        private static EditTitle NewTitle(MovieMode mode, MovieSetting setting)
        {
            var title = new EditTitle();
            // The mode must be set before SetCurrentTitle and the read of CurrentItem: the tests
            // cast EasyMovie.Movie for ExpressMode and AdvMovie.Movie for AdvancedMode, so
            // CurrentItem follows this mode.
            title.ActiveMode = mode;
            // Each item gets a History under a fresh Guid string and its own MovieSetting built
            // from setting, so undo steps and settings of the three items stay apart.
            title.AdvMovie = new EditItem { History = new History(Guid.NewGuid().ToString()), Setting = new MovieSetting(setting) };
            title.EasyMovie = new EditItem { History = new History(Guid.NewGuid().ToString()), Setting = new MovieSetting(setting) };
            title.TemplateMovie = new EditItem { History = new History(Guid.NewGuid().ToString()), Setting = new MovieSetting(setting) };
            // From here the title is the shared manager's current title and stays registered until
            // RemoveEditTitle is called with its TitleId.
            EditingSolution.Manager.SetCurrentTitle(title);

            EditItem item = EditingSolution.Manager.CurrentItem;
            // The timeline is bound to the item through EditId and is initialized before it
            // becomes the item's movie.
            var timeline = new Timeline(mode, item.EditId);
            timeline.Initialize();
            item.Movie = timeline;
            return title;
        }

        /// <summary>
        /// A master effect over the first frames gives the timeline its duration.
        /// </summary>
        private static void AddEffect(Timeline timeline, long duration, double frameRate)
        {
            // The effect covers frames 0 to duration at frameRate, so AddEffect(timeline, 250, 25)
            // makes a 10-second timeline.
            var effect = new EffectItem(null, new Guid("52F11589-C16B-4465-A33A-930F55F9C8B4"), 0, duration, frameRate);
            // Start and Commit make the insert one undo step on the timeline's own history.
            timeline.UndoHistory.Start("Add effect");
            timeline.EffectTrack.Insert(effect, TrackOperateMode.Overwrite);
            timeline.UndoHistory.Commit();
        }

        private static string[] Chapters(Timeline timeline)
        {
            // Entries keep ReadOnlyChapters order, e.g. a chapter named Intro at frame 50 becomes
            // "Intro@50".
            return timeline.ChapterManager.ReadOnlyChapters.Select(c => c.Name + "@" + c.Position).ToArray();
        }

        [Fact]
        public void SavedTitleGivesItsEngineStreamChaptersAndViewModeAndOpensAgainInThatModeWithThoseSettings()
        {
            var setting = new MovieSetting(null)
            {
                MovieName = "Holiday",
                Resolution = VMDResolution.FromInt(1280, 720),
                AspectRatio = VMDAspectRatio.From16x9(),
                FrameRate = VMDFrameRate.FromDouble(50)
            };
            // ExpressMode makes EasyMovie the current item, which is why its Movie is the
            // initialized Timeline cast below.
            EditTitle title = NewTitle(MovieMode.ExpressMode, setting);
            var timeline = (Timeline)title.EasyMovie.Movie;
            // 500 frames at 50 fps give a 10-second movie, long enough for a chapter at frame 150.
            AddEffect(timeline, 500, 50);
            timeline.IsWorkspaceEnabled = true;
            timeline.MarkIn = 50;
            timeline.ChapterManager.Add(new Chapter("Beach", 150, timeline.ChapterManager));

            // SaveTitle fills this object through its ref parameter; it is later handed to PreLoad
            // to open the title again.
            var saved = new TitleLoadInfo();
            try
            {
                Assert.True(EditingSolution.Manager.Saver.SaveTitle(title.TitleId, ref saved));

                Assert.Equal(title.TitleId, saved.TitleId);
                // ExpressMode is saved as the Storyboard view mode, and PreLoad maps that back to
                // ExpressMode below.
                Assert.Equal(TitleViewMode.Storyboard, saved.ViewMode);
                Assert.Equal("Holiday", saved.Options.MovieName);
                // Chapters go to the host in 100 ns from MarkIn: frame 150 at 50 fps is 2 s after frame 50.
                Assert.Equal("Beach", saved.Chapters.Single().Name);
                Assert.Equal(2 * RefTime.ONESECOND, saved.Chapters.Single().Position);
                Assert.Equal(1, saved.ObjectsNum);
                Assert.False(string.IsNullOrEmpty(saved.NEEStream));

                // Opened again as a title that is not loaded: the saved view mode picks the mode and
                // the streams give the settings. (Under Mono the NV stream is empty, see README,
                // and the library that PreLoad creates next does not load.)
                EditingSolution.Manager.RemoveEditTitle(title.TitleId);
                // PreLoad builds a new EditTitle from the saved info and makes it the current
                // title.
                EditingSolution.Manager.Loader.PreLoad(saved);
                EditTitle opened = EditingSolution.Manager.CurrentTitle;

                Assert.NotSame(title, opened);
                Assert.Equal(MovieMode.ExpressMode, opened.ActiveMode);
                Assert.Equal("Holiday", opened.ProjectOption.MovieName);
                IMovieSetting openedSetting = opened.EasyMovie.Setting;
                Assert.Equal(50, openedSetting.FrameRate.DoubleValue);
                Assert.Equal(1280, openedSetting.Resolution.Width);
                Assert.Equal(720, openedSetting.Resolution.Height);
                Assert.True(openedSetting.AspectRatio.Is16x9);
            }
            finally
            {
                // Whichever title is current is removed: the reopened one if PreLoad ran,
                // otherwise the original, so the shared manager holds neither afterwards.
                EditingSolution.Manager.Loader.Clear();
                if (EditingSolution.Manager.CurrentTitle != null)
                {
                    EditingSolution.Manager.RemoveEditTitle(EditingSolution.Manager.CurrentTitle.TitleId);
                }
            }
        }

        [Fact]
        public void TitleOpenedFromItsEngineStreamKeepsItsNameOnTheNextSave()
        {
            // Only the name is set, so the test checks that the name alone survives a save, a
            // reopen and a second save.
            EditTitle title = NewTitle(MovieMode.AdvancedMode, new MovieSetting(null) { MovieName = "Trip" });
            var saved = new TitleLoadInfo();
            try
            {
                Assert.True(EditingSolution.Manager.Saver.SaveTitle(title.TitleId, ref saved));
                EditingSolution.Manager.RemoveEditTitle(title.TitleId);
                EditingSolution.Manager.Loader.PreLoad(saved);
                EditTitle opened = EditingSolution.Manager.CurrentTitle;
                // The movie as CreateAdvMovie makes it; its Library holds WPF images (see README).
                opened.AdvMovie.Movie = new Timeline(MovieMode.AdvancedMode, opened.AdvMovie.EditId);
                opened.AdvMovie.Movie.Initialize();

                var resaved = new TitleLoadInfo();
                // The second save reads from a title made only from the first save's streams, so a
                // name lost on reopening would show up here.
                Assert.True(EditingSolution.Manager.Saver.SaveTitle(opened.TitleId, ref resaved));
                Assert.Equal("Trip", resaved.Options.MovieName);
            }
            finally
            {
                EditingSolution.Manager.Loader.Clear();
                if (EditingSolution.Manager.CurrentTitle != null)
                {
                    EditingSolution.Manager.RemoveEditTitle(EditingSolution.Manager.CurrentTitle.TitleId);
                }
            }
        }

        [Fact]
        public void ChaptersKeepTheirDistanceAndOrderAreNamedByPlaceAndComeBackOnUndo()
        {
            EditTitle title = NewTitle(MovieMode.AdvancedMode, new MovieSetting(null));
            var timeline = (Timeline)title.AdvMovie.Movie;
            // 250 frames at 25 fps: a 10-second movie with a one-second chapter minimum of 25
            // frames.
            AddEffect(timeline, 250, 25);
            ChapterManager chapters = timeline.ChapterManager;
            History history = timeline.UndoHistory;

            // At 25 fps a chapter needs one second (25 frames) to the movie start, the end and
            // the next chapter.
            Assert.False(chapters.CanAddChapter(10));
            // Frame 10 is only 10 frames from the start, and frame 240 only 10 frames from the end
            // at 250.
            Assert.False(chapters.CanAddChapter(240));
            history.Start("Add chapters");
            // An unnamed chapter is accepted, and a name is derived from its place.
            Assert.True(chapters.Add(new Chapter(null, 100, chapters)));
            // Frame 50 is 50 frames from both the start and the chapter at 100; the list comes out
            // sorted by position, not by order of adding.
            Assert.True(chapters.Add(new Chapter("Intro", 50, chapters)));
            // Frame 110 is only 10 frames after the chapter at 100, so Add returns false and the
            // list stays unchanged.
            Assert.False(chapters.Add(new Chapter("Too close", 110, chapters)));
            // Both accepted adds form one undo step: the second Undo below removes them together.
            history.Commit();
            // The movie start is chapter 1, so an unnamed chapter is named by its place after it.
            Assert.Equal(new[] { "Intro@50", "Chapter 3@100" }, Chapters(timeline));

            history.Start("Remove chapter");
            chapters.Remove(chapters.ReadOnlyChapters[0]);
            history.Commit();
            // The unnamed chapter is renamed to Chapter 2 once Intro before it is gone, so derived
            // names follow the current places.
            Assert.Equal(new[] { "Chapter 2@100" }, Chapters(timeline));

            // The first Undo brings back the removed chapter with the derived name at 100 back to
            // Chapter 3; the next Undo reverts the whole add step.
            history.Undo();
            Assert.Equal(new[] { "Intro@50", "Chapter 3@100" }, Chapters(timeline));
            history.Undo();
            Assert.Empty(chapters.ReadOnlyChapters);
            history.Redo();
            Assert.Equal(new[] { "Intro@50", "Chapter 3@100" }, Chapters(timeline));

            // A chapter that the MarkOut leaves too close to the end is kept but disabled.
            timeline.IsWorkspaceEnabled = true;
            // The chapter at 100 is 20 frames before the MarkOut at 120, under the 25-frame
            // minimum, while Intro at 50 stays enabled.
            timeline.MarkOut = 120;
            Assert.Equal(new[] { true, false }, chapters.ReadOnlyChapters.Select(c => c.IsEnabled).ToArray());
        }

        [Fact]
        public void BeatMarkersClearedAndUndoneComeBackAtTheirPlacesBeforeMarkersAddedSince()
        {
            var history = new History(Guid.NewGuid().ToString());
            // Changes made through this manager are recorded into the given history only inside
            // Start and Commit.
            var beats = new MarkerManager { UndoHistory = history };
            history.Start("Detect beats");
            beats.AddRange(new List<Marker> { new Marker(10), new Marker(20), new Marker(30) });
            history.Commit();
            history.Start("Move beat");
            // Moving one beat from 20 to 25 is its own undo step, between adding and clearing.
            beats.ReadOnlyMarkers[1].Position = 25;
            history.Commit();
            history.Start("Clear beats");
            beats.RemoveAll();
            history.Commit();
            // Markers loaded with AddRangeEx are not recorded.
            beats.AddRangeEx(new List<Marker> { new Marker(40) });

            // Undoing the clear brings back 10, 25 and 30 at their places, ahead of 40, which was
            // never recorded.
            history.Undo();
            Assert.Equal(new long[] { 10, 25, 30, 40 }, beats.ReadOnlyMarkers.Select(m => m.Position).ToArray());
            history.Undo();
            Assert.Equal(new long[] { 10, 20, 30, 40 }, beats.ReadOnlyMarkers.Select(m => m.Position).ToArray());
            // Undoing the detection removes only the recorded beats; 40 remains because AddRangeEx
            // kept it out of the history.
            history.Undo();
            Assert.Equal(new long[] { 40 }, beats.ReadOnlyMarkers.Select(m => m.Position).ToArray());
            history.Redo();
            Assert.Equal(new long[] { 10, 20, 30, 40 }, beats.ReadOnlyMarkers.Select(m => m.Position).ToArray());
        }

        [Fact]
        public void BeatDetectionThatFoundNoBeatsIsUndone()
        {
            var history = new History(Guid.NewGuid().ToString());
            var beats = new MarkerManager { UndoHistory = history };
            // This marker is loaded outside the history, so no undo step may remove it.
            beats.AddRangeEx(new List<Marker> { new Marker(10) });
            history.Start("Detect beats");
            // An empty detection still commits a step; undoing it must leave the unrecorded marker
            // in place.
            beats.AddRange(new List<Marker>());
            history.Commit();

            history.Undo();
            Assert.Equal(new long[] { 10 }, beats.ReadOnlyMarkers.Select(m => m.Position).ToArray());
        }

        [Fact]
        public void FrameRateChangeRescalesItemsMarksAndChapters()
        {
            EditTitle title = NewTitle(MovieMode.AdvancedMode, new MovieSetting(null));
            var timeline = (Timeline)title.AdvMovie.Movie;
            AddEffect(timeline, 250, 25);
            timeline.IsWorkspaceEnabled = true;
            timeline.MarkIn = 25;
            timeline.MarkOut = 225;
            // Both chapters lie inside the workspace from 25 to 225, so both are enabled before
            // the rate change.
            timeline.ChapterManager.Add(new Chapter("One", 50, timeline.ChapterManager));
            timeline.ChapterManager.Add(new Chapter("Two", 200, timeline.ChapterManager));

            var setting = new MovieSetting(title.AdvMovie.Setting);
            setting.FrameRate = VMDFrameRate.FromDouble(50);
            // Going from 25 to 50 fps doubles every frame position: effect 250 to 500, MarkIn 25
            // to 50, MarkOut 225 to 450, chapters 50 and 200 to 100 and 400.
            EditingSolution.Manager.SetEditItemSetting(title.AdvMovie, setting);

            Assert.Equal(50, title.AdvMovie.Setting.FrameRate.DoubleValue);
            Assert.Equal(500, timeline.EffectTrack.Items.Single().Duration);
            Assert.Equal(500, timeline.Duration);
            Assert.Equal(50, timeline.MarkIn);
            Assert.Equal(450, timeline.MarkOut);
            Assert.Equal(new[] { "One@100", "Two@400" }, Chapters(timeline));
            // The chapter minimum stays one second, which is now 50 frames.
            Assert.Equal(50, timeline.ChapterManager.MinimunChapter);
            // Two at 400 is 50 frames before MarkOut 450, exactly the new minimum, and remains
            // enabled.
            Assert.True(timeline.ChapterManager.ReadOnlyChapters.All(c => c.IsEnabled));
        }

        [Fact]
        public void MovieSettingIsChangedOnlyOutsideEditingAndAnnouncedWithTheOldOne()
        {
            EditTitle title = NewTitle(MovieMode.AdvancedMode, new MovieSetting(null));
            IMovieSetting first = title.AdvMovie.Setting;
            var wide = new MovieSetting(first) { Resolution = VMDResolution.FromInt(1920, 1080) };
            var announced = new List<MovieOptionChangedEventArgs>();
            Action<MovieOptionChangedEventArgs> onChanged = announced.Add;
            // The handler is removed in finally so later tests don't add to this list.
            EditingSolution.GetEvent<MovieOptionChangedEvent>().Subscribe(onChanged, true);
            try
            {
                EditingSolution.Manager.SetEditingStatus(EditingStatus.IsInEditing);
                // While editing, SetMovieSetting returns null and leaves the item's setting object
                // as it was.
                Assert.Null(EditingSolution.Manager.SetMovieSetting(wide));
                Assert.Same(first, title.AdvMovie.Setting);

                EditingSolution.Manager.SetEditingStatus(EditingStatus.IsOutEditing);
                // Outside editing the call returns the replaced setting, applies the new one and
                // announces the change once with that old setting.
                Assert.Same(first, EditingSolution.Manager.SetMovieSetting(wide));
                Assert.Equal(1920, title.AdvMovie.Setting.Resolution.Width);
                Assert.Same(first, announced.Single().OldSetting);
                // The same setting again changes nothing and is not announced.
                Assert.Same(title.AdvMovie.Setting, EditingSolution.Manager.SetMovieSetting(wide));
                Assert.Single(announced);
            }
            finally
            {
                EditingSolution.GetEvent<MovieOptionChangedEvent>().Unsubscribe(onChanged);
            }
        }

        [Fact]
        public void FreshConfigurationPicksARendererIsWrittenToTheAppDataFolderAndReadsBack()
        {
            string path = Path.Combine(AppData.AppDataFolder, "SelleVan.config");
            Directory.CreateDirectory(AppData.AppDataFolder);
            // The existing file text is kept so finally can put it back, or delete the test's file
            // when there was none.
            string previous = File.Exists(path) ? File.ReadAllText(path) : null;
            try
            {
                // With no file, Load creates one and picks a concrete render mode instead of Auto.
                File.Delete(path);
                Configuration fresh = Configuration.Load();
                Assert.True(File.Exists(path));
                Assert.NotEqual(RenderMode.Auto, fresh.Preview.RenderMode);

                Guid theme = Guid.NewGuid();
                fresh.Timeline.LastProjectMode = ProjectMode.AdvancedMode;
                fresh.Preview.PreviewSize = PreviewSize.QualityHigh;
                fresh.MovieWizard.VerticalOneClickThemeGuid = theme;
                fresh.Debug.IsObjectsNumberLogged = true;
                fresh.Save();

                // A second Load reads the saved file, so each changed value must come back,
                // including the render mode picked at creation.
                Configuration loaded = Configuration.Load();
                Assert.Equal(ProjectMode.AdvancedMode, loaded.Timeline.LastProjectMode);
                Assert.Equal(PreviewSize.QualityHigh, loaded.Preview.PreviewSize);
                Assert.Equal(theme, loaded.MovieWizard.VerticalOneClickThemeGuid);
                Assert.True(loaded.Debug.IsObjectsNumberLogged);
                Assert.Equal(fresh.Preview.RenderMode, loaded.Preview.RenderMode);
            }
            finally
            {
                if (previous != null)
                {
                    File.WriteAllText(path, previous);
                }
                else
                {
                    File.Delete(path);
                }
            }
        }

        [Fact]
        public void MotionTrackerProjectIsSplitIntoANewFileInTheTempFolder()
        {
            MTProjectManager manager = SingletonObject<MTProjectManager>.Instance;
            // Random paths lie in the manager's temp folder and are named "Face-" plus something,
            // ending in ".nmc".
            string source = manager.GetRandomMTProjectPath("Face");
            // The "elsewhere" folder is dropped: only the file name is kept, and the new path is
            // placed in the temp folder.
            string target = manager.GetNewPathFromTempFolder(Path.Combine("elsewhere", Path.GetFileName(manager.GetRandomMTProjectPath("Face"))));
            Assert.Equal(manager.GetTempFolder(), Path.GetDirectoryName(source));
            Assert.Equal(manager.GetTempFolder(), Path.GetDirectoryName(target));
            Assert.StartsWith("Face-", Path.GetFileName(source));
            Assert.EndsWith(".nmc", source);

            EditTitle title = NewTitle(MovieMode.AdvancedMode, new MovieSetting(null));
            var timeline = (Timeline)title.AdvMovie.Movie;
            AddEffect(timeline, 250, 25);
            // The exported 10-second timeline becomes the source project to split.
            timeline.ToTimelineCOM(SyncType.Export).ToXMLFile(source);
            try
            {
                // Splitting from 2 s to 5 s at 25 fps writes a part of 5 - 2 = 3 seconds to
                // target.
                manager.SplitMTProject(source, 2 * RefTime.ONESECOND, 5 * RefTime.ONESECOND, target, 25);

                NeTimeline part = new NeTimelineClass();
                new NeTLParserClass().XMLFile2Timeline(part, target);
                Assert.Equal(3 * RefTime.ONESECOND, part.Duration);
            }
            finally
            {
                File.Delete(source);
                File.Delete(target);
            }
        }

        [Fact]
        public void TitleIsFoundByItsItemWhileItsOtherMoviesAreNotMade()
        {
            EditTitle express = NewTitle(MovieMode.ExpressMode, new MovieSetting(null));
            EditTitle advanced = NewTitle(MovieMode.AdvancedMode, new MovieSetting(null));
            try
            {
                // A manager of its own: the shared one also holds the titles of other tests.
                var manager = new EditingManager();
                // After the second call advanced is current, so the lookup below can't succeed
                // just by returning the current title.
                manager.SetCurrentTitle(express);
                manager.SetCurrentTitle(advanced);
                // express has only its EasyMovie made (NewTitle builds just the active item's
                // timeline), yet its item still finds it.
                Assert.Same(express, manager.GetEditTitle(express.EasyMovie));
            }
            finally
            {
                // NewTitle registered both titles with the shared manager, so they are removed
                // there, not from the local one.
                EditingSolution.Manager.RemoveEditTitle(express.TitleId);
                EditingSolution.Manager.RemoveEditTitle(advanced.TitleId);
            }
        }
    }
}
