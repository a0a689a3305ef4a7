/*
 * Drives preview code without a UI. The audio stream parser runs on a dedicated dispatcher thread
 * while its events are recorded. A small advanced-mode movie is built as the current title and
 * converted into the engine's timeline for preview and export. The present helper and the range
 * comparer are checked directly. Parse posts all of its setup to ParserThread and blocks on
 * Stopped, so each call returns only after ParserStop fired and its handlers were detached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using NEE;
using SelleVan.Editing;
using SelleVan.Movie.Interface;
using SelleVan.MovieOption;
using SelleVan.Utilities;
using SelleVan.Utilities.UndoRedo;
using Xunit;

namespace SelleVan.Editing.Tests
{
    /// <summary>
    /// The parts of preview and playback that run without WPF's PresentationCore: the audio stream
    /// pre-parse, the conversion of a timeline into the engine's model for the preview and back,
    /// and the overlap comparer of the track operations.
    /// </summary>
    [Collection("EditingSolution")]
    public class PreviewTests
    {
        /// <summary>
        /// Frames per second for every movie and item made here. Frame counts such as 100 become
        /// durations through RefTime at this rate.
        /// </summary>
        private const double FrameRate = 25;
        /// <summary>
        /// The upper bound for waits on the parser and on the release thread, so a stall shows as a
        /// failed assert instead of a hung test.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        /// <summary>
        /// AudioStreamParser.Instance is bound to the thread that first makes it (its progress timer
        /// ticks there), so every parse runs on this one dispatcher thread, as the UI thread would.
        /// </summary>
        private static readonly Dispatcher ParserThread = DispatcherHelper.CreateDispatcher("PreviewTests.AudioStreamParser");

        /// <summary>
        /// Holds what one parse reports. The lists are written on the parser's thread and read by
        /// the test thread only after Stopped is set.
        /// </summary>
        private sealed class ParserRun
        {
            public readonly List<int> Progress = new List<int>();
            public readonly List<string> Events = new List<string>();
            public readonly ManualResetEvent Stopped = new ManualResetEvent(false);
            /// <summary>
            /// Counts calls of the cancel action passed to RunAsync.
            /// </summary>
            public int CancelActions;
        }

        /// <summary>
        /// Starts a parse of the file on the parser's thread as AudioItem does, with the cancel
        /// action counting its calls; cancel then cancels it right after it started.
        /// </summary>
        private static ParserRun Parse(string file, bool cancel)
        {
            var run = new ParserRun();
            ParserThread.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                AudioStreamParser parser = AudioStreamParser.Instance;
                EventHandler start = (s, e) => run.Events.Add("start");
                ProgressChangedEventHandler progress = (s, e) => run.Progress.Add(e.ProgressPercentage);
                EventHandler stop = null;
                // stop is first declared as null so the lambda can detach itself. Without the
                // detaching, the shared parser instance would keep feeding a later run's events
                // into this one.
                stop = (s, e) =>
                {
                    run.Events.Add("stop");
                    parser.ParserStart -= start;
                    parser.ProgressChanged -= progress;
                    parser.ParserStop -= stop;
                    run.Stopped.Set();
                };
                parser.ParserStart += start;
                parser.ProgressChanged += progress;
                parser.ParserStop += stop;

                // The cancel action only counts its calls, so each run shows whether the parser
                // invoked it.
                parser.RunAsync(file, 0, () => run.CancelActions++);
                if (cancel)
                {
                    // Called within the same dispatcher operation as RunAsync, so no timer tick on
                    // this thread can run before it.
                    parser.Cancel();
                }
            }));
            // Only the test thread blocks here, which leaves the dispatcher free to run the parse
            // and its timer.
            Assert.True(run.Stopped.WaitOne(Wait), "the parser never stopped");
            return run;
        }

        private static string NewAudioFile(long length)
        {
            string file = Path.Combine(Path.GetTempPath(), "PreviewTests_" + Guid.NewGuid().ToString("N") + ".wav");
            using (var stream = new FileStream(file, FileMode.CreateNew))
            {
                // The file gets its size from SetLength alone; no audio data is written.
                stream.SetLength(length);
            }
            return file;
        }

        [Fact]
        public void AudioStreamParseRunsToTheEndOrStopsAtOnceWhenCancelled()
        {
            // 256L << 20 is 268,435,456 bytes.
            string file = NewAudioFile(256L << 20);
            try
            {
                ParserRun done = Parse(file, false);
                Assert.Equal(new[] { "start", "stop" }, done.Events);
                Assert.Equal(100, done.Progress.Last());
                // Progress never goes backwards: the list equals its own sorted copy.
                Assert.Equal(done.Progress.OrderBy(p => p), done.Progress);
                // A parse left to finish never calls the cancel action.
                Assert.Equal(0, done.CancelActions);

                ParserRun cancelled = Parse(file, true);
                Assert.Equal(new[] { "start", "stop" }, cancelled.Events);
                // A cancelled run still raises start and stop once each, and it calls the cancel
                // action exactly once.
                Assert.Equal(1, cancelled.CancelActions);
                // the progress timer is stopped: nothing more is reported after the stop
                Thread.Sleep(600);
                Assert.Empty(cancelled.Progress);
                Assert.Equal(new[] { "start", "stop" }, cancelled.Events);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// A movie of the current title, made as the timeline tests make it.
        /// </summary>
        private static EditItem NewMovie(MovieSetting setting)
        {
            var title = new EditTitle();
            title.ActiveMode = MovieMode.AdvancedMode;
            var item = new EditItem();
            item.History = new History(Guid.NewGuid().ToString());
            item.Setting = setting;
            title.AdvMovie = item;
            // Makes this title the current one of the editing solution, replacing whatever an
            // earlier test set.
            EditingSolution.Manager.SetCurrentTitle(title);

            // The timeline is tied to the item by its EditId, and it is set on the item before
            // Initialize runs.
            var timeline = new Timeline(MovieMode.AdvancedMode, item.EditId);
            item.Movie = timeline;
            timeline.Initialize();
            return item;
        }

        [Fact]
        public void PreviewTimelineCarriesTheMovieFormatToTheEngineAndBack()
        {
            var setting = new MovieSetting(null);
            setting.FrameRate = VMDFrameRate.FromDouble(FrameRate);
            // Six channels at 48000 Hz at the class frame rate, each checked in the engine
            // timeline and again after reading back.
            setting.AudioChannel = VMDAudioChannel.FromInt(6);
            setting.SamplingRate = VMDSamplingRate.FromInt(48000);
            EditItem movie = NewMovie(setting);
            var timeline = (Timeline)movie.Movie;
            var effect = new EffectItem(null, new Guid("6C1B3E0A-5D7F-4C1E-9A51-3F2B7D9E0C41"), 0, 100, FrameRate);
            // The insertion is wrapped in a History Start/Commit pair.
            movie.History.Start("edit");
            timeline.EffectTrack.Insert(effect, TrackOperateMode.Overwrite);
            movie.History.Commit();

            NeTimeline engine = timeline.ToTimelineCOM(SyncType.Preview);

            Assert.Equal(2, engine.GroupsCount);
            NeTimelineGroup video = engine.GetGroup(0);
            NeTimelineGroup audio = engine.GetGroup(1);
            Assert.Equal(TLGroupType.TLGroupVideo, video.Type);
            Assert.Equal(TLGroupType.TLGroupAudio, audio.Type);
            // Six channels come out as 5.1 surround, and one frame at 25 fps becomes the video's
            // frame duration.
            Assert.Equal(TLAudioChannels.Surround_5_1, audio.OutputFormat.AudioFormat.Channels);
            Assert.Equal(RefTime.FrameCountToDuration(1, FrameRate), video.OutputFormat.VideoFormat.FrameDuration);
            // the effect track's effect lies over the video tracks for its frames; the audio is padded to the video's length
            var effects = (INeEffectable)video.GetVTrack(0);
            // The effect is reached through the first video track cast to INeEffectable. It stops
            // at frame 100, which is also the video's length.
            Assert.Equal(1, effects.EffectsCount);
            Assert.Equal(effect.NeeGuid, effects.GetEffect(0).GUID);
            Assert.Equal(RefTime.FrameCountToDuration(100, FrameRate), effects.GetEffect(0).TimelineTime.StopTime);
            Assert.Equal(RefTime.FrameCountToDuration(100, FrameRate), video.Duration);
            Assert.Equal(video.Duration, audio.Duration);

            var back = new MovieSetting(null);
            // Reads the format back from the engine timeline into a fresh setting, closing the
            // round trip.
            back.FromTimelineCOM(engine);
            Assert.Equal(6, back.AudioChannel.NumOfChannel);
            Assert.Equal(48000, back.SamplingRate.Value);
            Assert.Equal(FrameRate, back.FrameRate.DoubleValue);
        }

        [Fact]
        public void ExportOfTheWorkAreaLeavesOutAnEffectThatStartsAtTheMarkOut()
        {
            var setting = new MovieSetting(null);
            setting.FrameRate = VMDFrameRate.FromDouble(FrameRate);
            EditItem movie = NewMovie(setting);
            var timeline = (Timeline)movie.Movie;
            var guid = new Guid("6C1B3E0A-5D7F-4C1E-9A51-3F2B7D9E0C41");
            movie.History.Start("edit");
            timeline.EffectTrack.Insert(new EffectItem(null, guid, 0, 100, FrameRate), TrackOperateMode.Overwrite);
            // Two effects back to back, frames 0 to 100 and 100 to 200. With the work area on and
            // MarkOut at 100, the second one starts exactly at the mark-out.
            timeline.EffectTrack.Insert(new EffectItem(null, guid, 100, 100, FrameRate), TrackOperateMode.Overwrite);
            timeline.IsWorkspaceEnabled = true;
            timeline.MarkOut = 100;
            movie.History.Commit();

            NeTimeline engine = timeline.ToTimelineCOM(SyncType.Export);

            var effects = (INeEffectable)engine.GetGroup(0).GetVTrack(0);
            // Only the first effect is exported, so an effect starting at MarkOut counts as
            // outside the work area.
            Assert.Equal(1, effects.EffectsCount);
        }

        [Fact]
        public void PresentSurfaceReturnedLetsAWaitingReleaseFinish()
        {
            var helper = new PresentHelper(1);
            // The surface is still out when Release starts on another thread.
            SurfaceInfo surface = helper.LockPresent();
            var release = new Thread(helper.Release) { IsBackground = true };
            release.Start();
            // The pause gives Release time to begin waiting before the surface comes back.
            Thread.Sleep(200);

            helper.UnLockPresent(surface);

            // Release must finish once UnLockPresent returns the surface; a hang shows as a failed
            // join after the wait.
            Assert.True(release.Join(Wait), "Release never saw the surface come back");
        }

        [Fact]
        public void RangeCompareMatchesItemsThatOverlapInTime()
        {
            // Each item covers its start frame up to start plus duration, with an empty GUID.
            Func<long, long, VisualItem> item = (start, duration) => new EffectItem(null, Guid.Empty, start, duration, FrameRate);
            var compare = new VisualItemRangeCompare();
            VisualItem a = item(0, 100);

            // Partial and full overlap both match, in either order. An item that begins where a
            // ends (0-100 against 100-150) does not match, and null never does.
            Assert.True(compare.Equals(a, item(50, 100)));
            Assert.True(compare.Equals(item(50, 100), a));
            Assert.True(compare.Equals(a, item(20, 10)));
            Assert.True(compare.Equals(item(20, 10), a));
            Assert.False(compare.Equals(a, item(100, 50)));
            Assert.False(compare.Equals(item(100, 50), a));
            Assert.False(compare.Equals(a, null));

            // as the timeline uses it: the main-track item under a given one
            var track = new List<VisualItem> { a, item(100, 50), item(150, 100) };
            // Intersect hashes with the comparer before calling Equals, so overlapping items must
            // also share a hash. Here 120-130 lies in 100-150, and 249-309 overlaps 150-250 at
            // frame 249 only. 250-310 starts where the last item ends, so nothing matches it.
            Assert.Same(track[1], track.Intersect(new[] { item(120, 10) }, compare).FirstOrDefault());
            Assert.Same(track[2], track.Intersect(new[] { item(249, 60) }, compare).FirstOrDefault());
            Assert.Null(track.Intersect(new[] { item(250, 60) }, compare).FirstOrDefault());
        }
    }
}
