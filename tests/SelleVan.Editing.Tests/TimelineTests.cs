/*
 * Tests the timeline model through the same objects the editor uses. Each test builds a fresh edit
 * item with NewMovie, which makes its title the current one on the shared EditingSolution.Manager
 * and initialises a Timeline on it. Changes are then made inside Edit, so each becomes one command
 * in the item's History. Track contents are compared as strings from Layout, and undo and redo
 * walks are checked against those strings step by step. Because NewMovie replaces the manager's
 * current title, the class runs in a collection with parallel runs turned off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelleVan.Editing;
using SelleVan.Editing.Extensions;
using SelleVan.Movie.Interface;
using SelleVan.MovieOption;
using SelleVan.Utilities.UndoRedo;
using Xunit;

namespace SelleVan.Editing.Tests
{
    /// <summary>
    /// The tests below share EditingSolution.Manager (current title, editing status during undo).
    /// </summary>
    [CollectionDefinition("EditingSolution", DisableParallelization = true)]
    public class EditingSolutionCollection
    {
    }

    /// <summary>
    /// The timeline model as the program joins it: an edit item of the current title with its undo
    /// History and settings, the Timeline made on it, edits recorded as History commands.
    /// </summary>
    [Collection("EditingSolution")]
    public class TimelineTests
    {
        /// <summary>
        /// Frame rate passed to every EffectItem and CompositeItem the tests create; starts,
        /// durations and keyframe positions are given as plain numbers alongside it.
        /// </summary>
        private const double FrameRate = 25;
        /// <summary>
        /// Effect identifier carried by every test effect; no test reads it back.
        /// </summary>
        private static readonly Guid TestEffect = new Guid("6C1B3E0A-5D7F-4C1E-9A51-3F2B7D9E0C41");

        /// <summary>
        /// A new title's movie, made as EditingLoader.PreLoad and EditingManager.CreateAdvMovie/
        /// CreateEasyMovie make it (the movie's asset Library is left out: assets don't load under Mono).
        /// </summary>
        private static EditItem NewMovie(MovieMode mode)
        {
            var title = new EditTitle();
            title.ActiveMode = mode;
            var item = new EditItem();
            // Each item gets its own History, named by a new GUID string, with MaxSize set to 50.
            item.History = new History(Guid.NewGuid().ToString());
            item.History.MaxSize = 50;
            item.Setting = new MovieSetting(null);
            // The mode picks the title slot: AdvancedMode goes to AdvMovie, and every other mode,
            // ExpressMode included, goes to EasyMovie.
            if (mode == MovieMode.AdvancedMode)
            {
                title.AdvMovie = item;
            }
            else
            {
                title.EasyMovie = item;
            }
            // The title is made current before the Timeline is built, and the Timeline receives
            // only the mode and the item's EditId.
            EditingSolution.Manager.SetCurrentTitle(title);

            var timeline = new Timeline(mode, item.EditId);
            item.Movie = timeline;
            // Initialize runs after item.Movie points at the timeline; the first test shows that
            // the default tracks exist once NewMovie returns.
            timeline.Initialize();
            return item;
        }

        /// <summary>
        /// Wraps one change in Start and Commit, so everything the action records becomes one undo
        /// step. For example, both mark writes in the marks test are reverted by a single Undo.
        /// </summary>
        private static void Edit(History history, Action edit)
        {
            history.Start("edit");
            edit();
            history.Commit();
        }

        private static EffectItem NewEffect(long start, long duration)
        {
            return new EffectItem(null, TestEffect, start, duration, FrameRate);
        }

        /// <summary>
        /// Renders a track as "start+duration" for each clip, in item order, joined by spaces. An
        /// empty track gives an empty string, which is the last state of the undo walk.
        /// </summary>
        private static string Layout(Track track)
        {
            return string.Join(" ", track.Items.Select(i => i.StartTime + "+" + i.Duration));
        }

        [Fact]
        public void NewMovieHasTheDefaultTracksOfItsModeAndTrackChangesAreUndoable()
        {
            // Advanced mode has, from top to bottom, the effect, subtitle, two video and two audio
            // tracks. The upper video track is TextTrack, named "Video 2", and the lower one is
            // MainVideoTrack, named "Video 1".
            var advanced = (Timeline)NewMovie(MovieMode.AdvancedMode).Movie;
            var tracks = advanced.ReadOnlyTracks;
            Assert.Equal(new[] { "EffectTrack", "SubtitleTrack", "VideoTrack", "VideoTrack", "AudioTrack", "AudioTrack" },
                tracks.Select(t => t.GetType().Name));
            Assert.Same(tracks[0], advanced.EffectTrack);
            Assert.Same(tracks[1], advanced.SubtitleTrack);
            Assert.Same(tracks[2], advanced.TextTrack);
            Assert.Same(tracks[3], advanced.MainVideoTrack);
            Assert.Same(tracks[4], advanced.MusicTrack);
            Assert.Same(tracks[5], advanced.NarrationTrack);
            Assert.Equal(new[] { "Video 2", "Video 1" }, new[] { tracks[2].Name, tracks[3].Name });

            // Express mode has no subtitle track and one fewer track in all: main video sits at
            // index 2 and music at index 3.
            EditItem express = NewMovie(MovieMode.ExpressMode);
            var timeline = (Timeline)express.Movie;
            Assert.Null(timeline.SubtitleTrack);
            Assert.Equal(5, timeline.ReadOnlyTracks.Count);
            Assert.Same(timeline.ReadOnlyTracks[2], timeline.MainVideoTrack);
            Assert.Same(timeline.ReadOnlyTracks[3], timeline.MusicTrack);

            // An audio-only track goes above music and narration; the video tracks stay where they are.
            Edit(express.History, () => timeline.AddTrack(false, true));
            Assert.Equal(6, timeline.ReadOnlyTracks.Count);
            // The added track lands at index 3 and is not visible, which pushes music from index 3
            // to index 4.
            Assert.False(timeline.ReadOnlyTracks[3].IsVisible);
            Assert.Same(timeline.ReadOnlyTracks[2], timeline.MainVideoTrack);
            Assert.Same(timeline.ReadOnlyTracks[4], timeline.MusicTrack);

            // Undo removes the added track as one command and puts music back at index 3; Redo
            // brings the count back to six.
            express.History.Undo();
            Assert.Equal(5, timeline.ReadOnlyTracks.Count);
            Assert.Same(timeline.ReadOnlyTracks[3], timeline.MusicTrack);
            express.History.Redo();
            Assert.Equal(6, timeline.ReadOnlyTracks.Count);
        }

        [Fact]
        public void ClipsAreInsertedCutAndRemovedInEachTrackModeAndUndoneAndRedone()
        {
            EditItem movie = NewMovie(MovieMode.AdvancedMode);
            var timeline = (Timeline)movie.Movie;
            History history = movie.History;
            EffectTrack track = timeline.EffectTrack;

            // a covers 0 to 100 before b is laid over it from 50.
            EffectItem a = NewEffect(0, 100);
            Edit(history, () => track.Insert(a, TrackOperateMode.Overwrite));
            // Overwrite: the clip laid over the end of another shortens it.
            EffectItem b = NewEffect(50, 100);
            Edit(history, () => track.Insert(b, TrackOperateMode.Overwrite));
            // a is cut back to 0+50, where b starts.
            Assert.Equal("0+50 50+100", Layout(track));
            // Insert: the clips after the insert point move right to make room.
            EffectItem c = NewEffect(50, 30);
            Edit(history, () => track.Insert(c, TrackOperateMode.Insert));
            // c takes 50 to 80, which pushes b from 50 to 80, so the movie ends at 80 + 100 = 180.
            Assert.Equal("0+50 50+30 80+100", Layout(track));
            Assert.Equal(180, timeline.Duration);
            // Cut: the clip is split in two at the cut time.
            Edit(history, () => track.Cut(b, 120));
            // b (80+100) cut at 120 leaves 80+40 plus a new clip 120+60; that clip's LeftOffset of
            // 40 is how far into b's content it starts.
            Assert.Equal("0+50 50+30 80+40 120+60", Layout(track));
            Assert.Equal(40, track.Items[3].LeftOffset);
            // Remove in insert mode closes the gap; in general mode it leaves one.
            Edit(history, () => track.Remove(c, TrackOperateMode.Insert));
            // Removing c (50+30) in insert mode moves both parts of b left by 30.
            Assert.Equal("0+50 50+40 90+60", Layout(track));
            Edit(history, () => track.Remove(a, TrackOperateMode.General));
            // Removing a in general mode leaves 0 to 50 empty, and the movie still ends at 90 + 60
            // = 150.
            Assert.Equal("50+40 90+60", Layout(track));
            Assert.Equal(150, timeline.Duration);

            // Layouts from the newest state back to the empty track. Each Undo moves one entry to
            // the right and each Redo one entry to the left, so all six commands are walked both
            // ways.
            string[] expected = { "50+40 90+60", "0+50 50+40 90+60", "0+50 50+30 80+40 120+60", "0+50 50+30 80+100", "0+50 50+100", "0+100", "" };
            for (int i = 1; i < expected.Length; i++)
            {
                history.Undo();
                Assert.Equal(expected[i], Layout(track));
            }
            // With every clip undone, the duration falls to 0.
            Assert.Equal(0, timeline.Duration);
            for (int i = expected.Length - 2; i >= 0; i--)
            {
                history.Redo();
                Assert.Equal(expected[i], Layout(track));
            }
            Assert.Equal(150, timeline.Duration);
        }

        [Fact]
        public void StoryboardClipsAddedAndRemovedWithOverlapMoveTheFollowingClipsAndUndo()
        {
            EditItem movie = NewMovie(MovieMode.ExpressMode);
            History history = movie.History;
            EffectTrack track = ((Timeline)movie.Movie).EffectTrack;
            // Two adjacent clips, 0+100 and 100+100, are inserted as one batch in overlap mode.
            Edit(history, () => track.Insert(new List<VisualItem> { NewEffect(0, 100), NewEffect(100, 100) }, -1, TrackOperateMode.Overlap));

            EffectItem added = NewEffect(100, 50);
            // In overlap mode, the 50-long clip at 100 pushes the next clip from 100 to 150.
            Edit(history, () => track.Insert(added, TrackOperateMode.Overlap));
            Assert.Equal("0+100 100+50 150+100", Layout(track));
            // Removing the clip in overlap mode pulls the following clip back to 100.
            Edit(history, () => track.Remove(added, TrackOperateMode.Overlap));
            Assert.Equal("0+100 100+100", Layout(track));

            // Each Undo reverts one command: first the remove, then the insert.
            history.Undo();
            Assert.Equal("0+100 100+50 150+100", Layout(track));
            history.Undo();
            Assert.Equal("0+100 100+100", Layout(track));
        }

        [Fact]
        public void TheConfiguredDefaultScaleIsTheOneResolvedForInsertedClips()
        {
            // The configuration is global, so the setting is saved here and restored in finally,
            // which keeps other tests unaffected.
            AssetsSection assets = EditingSolution.Configuration.Assets;
            DefaultScaleType saved = assets.DefaultScale;
            try
            {
                assets.DefaultScale = DefaultScaleType.OriginalSize;
                // With a null item and a new MovieSetting, the resolved scale is the configured
                // one.
                Assert.Equal(DefaultScaleType.OriginalSize, ItemExtensions.ResolveDefaultScale(null, new MovieSetting(null)));
            }
            finally
            {
                assets.DefaultScale = saved;
            }
        }

        [Fact]
        public void MarksFollowTheDurationUntilTheUserSetsThemAndClearResetsThem()
        {
            EditItem movie = NewMovie(MovieMode.AdvancedMode);
            var timeline = (Timeline)movie.Movie;
            var durations = new List<long>();
            // Records the duration each time DurationChanged fires, to check that the event
            // reports the new value.
            timeline.DurationChanged += (s, e) => durations.Add(timeline.Duration);

            // An effect starting at 100 and lasting 400 ends at 500, which becomes the duration.
            Edit(movie.History, () => timeline.EffectTrack.Insert(NewEffect(100, 400), TrackOperateMode.Overwrite));
            Assert.Equal(500, timeline.Duration);
            Assert.Equal(500, durations.Last());

            // Marks are written only while the work area is on; until set they span the movie.
            timeline.MarkIn = 10;
            // The write above is dropped because the work area is still off.
            Assert.Equal(0, timeline.MarkIn);
            Edit(movie.History, () => timeline.IsWorkspaceEnabled = true);
            // Once the work area is on, MarkOut shows the full duration, 500.
            Assert.Equal(500, timeline.MarkOut);
            // Both mark writes are in one command, so the next Undo reverts both of them.
            Edit(movie.History, () => { timeline.MarkIn = 120; timeline.MarkOut = 300; });
            Assert.Equal(120, timeline.MarkIn);
            Assert.Equal(300, timeline.MarkOut);
            // A MarkOut of 100, below MarkIn 120, is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => timeline.MarkOut = 100);

            movie.History.Undo();
            Assert.Equal(0, timeline.MarkIn);
            Assert.Equal(500, timeline.MarkOut);
            movie.History.Redo();
            Assert.Equal(300, timeline.MarkOut);

            // Clear empties the movie and puts its marks back before turning the work area off.
            timeline.Clear();
            Assert.Equal(0, timeline.Duration);
            Assert.False(timeline.IsWorkspaceEnabled);
            Assert.Empty(timeline.EffectTrack.Items);
            // Clear also leaves nothing to undo.
            Assert.False(movie.History.CanUndo);
            timeline.IsWorkspaceEnabled = true;
            Assert.Equal(0, timeline.MarkIn);
            Assert.NotEqual(300, timeline.MarkOut);
        }

        [Fact]
        public void MusicTrackStaysWhenRemovedWhileTheMovieHasAnExtraTrack()
        {
            EditItem movie = NewMovie(MovieMode.ExpressMode);
            var timeline = (Timeline)movie.Movie;
            // Adds the extra audio track, which moves music to index 4 as in the first test.
            Edit(movie.History, () => timeline.AddTrack(false, true));
            AudioTrack music = timeline.MusicTrack;

            // Neither removal changes anything: removing MusicTrack, then index 4 where music
            // sits, leaves six tracks and the same music instance.
            Edit(movie.History, () => timeline.RemoveTrack(music));
            Edit(movie.History, () => timeline.RemoveTrack(4));
            Assert.Equal(6, timeline.ReadOnlyTracks.Count);
            Assert.Same(music, timeline.MusicTrack);
        }

        [Fact]
        public void IsChangedWithClearForgetsTheEditsAlsoWhenTheMovieWasMarkedModified()
        {
            EditItem movie = NewMovie(MovieMode.AdvancedMode);
            var timeline = (Timeline)movie.Movie;
            Edit(movie.History, () => timeline.EffectTrack.Insert(NewEffect(0, 100), TrackOperateMode.Overwrite));
            // IsModified is set directly, outside any History command.
            timeline.IsModified = true;

            // IsChanged(true) reports the change and clears the record of it, so the
            // IsChanged(false) that follows reports none.
            Assert.True(timeline.IsChanged(true));
            Assert.False(timeline.IsChanged(false));
        }

        [Fact]
        public void EffectKeyframesAreAddedRemovedAndFollowATrimOfTheEffect()
        {
            EditItem movie = NewMovie(MovieMode.AdvancedMode);
            var timeline = (Timeline)movie.Movie;
            History history = movie.History;
            // A duration of 101 puts the last frame at position 100, so a relative position is the
            // position divided by 100.
            EffectItem effect = NewEffect(0, 101);
            Edit(history, () => timeline.EffectTrack.Insert(effect, TrackOperateMode.Overwrite));

            // The begin keyframe is always there; turning keyframes on adds the end one at the last frame.
            KeyFrame begin = Assert.Single(effect.KeyFrameSet.KeyFrames);
            Assert.True(begin.IsSticky && begin.IsEnable && begin.Position == 0);
            // Turning keyframes on adds the end sticky keyframe at position 100, relative 1.0.
            Edit(history, () => effect.IsKeyFrameEnable = true);
            Assert.Equal(100, effect.KeyFrameSet.EndStickyKeyFrame.Position);
            Assert.Equal(1.0, effect.KeyFrameSet.EndStickyKeyFrame.RelativePosition);

            KeyFrame middle = null;
            // A keyframe at 25 has relative position 25 / 100 = 0.25; begin, middle and end make
            // three enabled keyframes.
            Edit(history, () => middle = effect.CreateKeyFrame(25));
            Assert.True(middle.IsEnable);
            Assert.Equal(0.25, middle.RelativePosition);
            Assert.Equal(3, effect.KeyFrameSet.GetEnableKeyFrameNum());
            // The begin keyframe cannot be removed.
            Assert.Throws<InvalidOperationException>(() => effect.RemoveKeyFrame(begin));

            // A left trim moves the keyframes with the content and keeps their engine positions in step.
            Edit(history, () => effect.Trim(true, 5));
            // A left trim of 5 gives duration 101 − 5 = 96, middle at 25 − 5 = 20, end at 95, and
            // middle's relative position 20 / 95.
            Assert.Equal(96, effect.Duration);
            Assert.Equal(20, middle.Position);
            Assert.True(middle.IsEnable);
            Assert.Equal(20 / 95.0, middle.RelativePosition, 6);
            Assert.Equal(95, effect.KeyFrameSet.EndStickyKeyFrame.Position);

            // After the remove, three Undos in turn revert the removal, the trim and the keyframe
            // creation.
            Edit(history, () => effect.RemoveKeyFrame(middle));
            Assert.Equal(2, effect.KeyFrameSet.KeyFrames.Count);
            history.Undo();
            Assert.Contains(middle, effect.KeyFrameSet.KeyFrames);
            history.Undo();
            Assert.Equal(25, middle.Position);
            Assert.Equal(0.25, middle.RelativePosition);
            Assert.Equal(101, effect.Duration);
            history.Undo();
            Assert.DoesNotContain(middle, effect.KeyFrameSet.KeyFrames);

            // Turning keyframes off keeps the begin keyframe alone.
            Edit(history, () => effect.IsKeyFrameEnable = false);
            Assert.Same(begin, Assert.Single(effect.KeyFrameSet.KeyFrames));
            // Undoing the disable brings back both begin and end.
            history.Undo();
            Assert.Equal(2, effect.KeyFrameSet.KeyFrames.Count);
        }

        [Fact]
        public void NestedItemRemovedFromTheMiddleOfACompositeComesBackInItsPlaceOnUndo()
        {
            EditItem movie = NewMovie(MovieMode.AdvancedMode);
            History history = movie.History;
            var composite = new CompositeItem(null, FrameRate);
            // The composite records its changes into the movie's History, so RemoveNestedItem can
            // be undone.
            composite.UndoHistory = history;
            EffectItem first = NewEffect(0, 25), middle = NewEffect(25, 25), last = NewEffect(50, 25);
            composite.InsertNestedItem(0, 0, first);
            composite.InsertNestedItem(0, 1, middle);
            composite.InsertNestedItem(0, 2, last);

            Edit(history, () => composite.RemoveNestedItem(middle));
            Assert.Equal(new VisualItem[] { first, last }, composite.NestedItems);
            // Undo puts middle back at index 1, between its neighbours, rather than at the end.
            history.Undo();
            Assert.Equal(new VisualItem[] { first, middle, last }, composite.NestedItems);
        }
    }
}
