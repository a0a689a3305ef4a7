/*
 * Tests of shared product classes as the program uses them: undo and redo of a theme change with
 * the status and stack events it raises, model change notifications to live, removed and collected
 * listeners, FindParent on the track tree, and saving and loading a custom effect file. Tests that
 * change the shared EditingSolution state subscribe to its events and put handlers, the theme and
 * the title back in finally blocks. Being in the "EditingSolution" collection, these tests don't
 * run in parallel with other tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using SelleVan.Common;
using SelleVan.Editing.Interface;
using SelleVan.Editing.Serialization;
using SelleVan.Movie.Interface;
using SelleVan.Utilities;
using SelleVan.Utilities.UndoRedo;
using Xunit;

namespace SelleVan.Editing.Tests
{
    /// <summary>
    /// The shared product classes as the program uses them: EditingSolution's manager,
    /// configuration and events, the models' bases, and the files written from the data objects.
    /// </summary>
    [Collection("EditingSolution")]
    public class SharedTests
    {
        [Fact]
        public void UndoAndRedoOfAThemeChangeRunInUndoRedoStatusAndKeepTheConfigurationInStep()
        {
            // An edit item with its own history, as EditingLoader.PreLoad makes them.
            var title = new EditTitle();
            title.EasyMovie = new EditItem();
            title.EasyMovie.History = new History(Guid.NewGuid().ToString());
            EditingSolution.Manager.SetCurrentTitle(title);
            // CurrentEditId resolves to the current title's EasyMovie, the item the timeline below
            // is bound to.
            Assert.Same(title.EasyMovie, EditingSolution.GetEditingItem(EditingSolution.CurrentEditId));
            var timeline = new Timeline(MovieMode.ExpressMode, title.EasyMovie.EditId);
            History history = timeline.UndoHistory;

            var statuses = new List<EditingStatus>();
            int stackChanges = 0;
            Action<EditingStatusChangedEventArgs> onStatus = e => statuses.Add(e.NewStatus);
            Action<EventArgs> onStack = e => stackChanges++;
            EditingSolution.GetEvent<EditingStatusChangedEvent>().Subscribe(onStatus, true);
            EditingSolution.GetEvent<UndoRedoChangedEvent>().Subscribe(onStack, true);
            // The configuration theme is global, so it is restored in finally.
            Guid previousTheme = EditingSolution.ConfigurationThemeGuid;
            Guid theme = Guid.NewGuid();
            try
            {
                // The status before the step is the one expected back after each Undo and Redo.
                EditingStatus status = EditingSolution.CurrentStatus;
                history.Start("ApplyTheme");
                // Setting the theme inside the step also updates ConfigurationThemeGuid, and Undo
                // and Redo keep both in step.
                timeline.AppliedMovieThemeID = theme;
                history.Commit();
                Assert.Equal(theme, EditingSolution.ConfigurationThemeGuid);

                history.Undo();
                Assert.Equal(Guid.Empty, timeline.AppliedMovieThemeID);
                Assert.Equal(Guid.Empty, EditingSolution.ConfigurationThemeGuid);
                history.Redo();
                Assert.Equal(theme, timeline.AppliedMovieThemeID);
                Assert.Equal(theme, EditingSolution.ConfigurationThemeGuid);

                // Commit leaves the status alone; Undo and Redo each switch to IsInUndoRedo and
                // then back to the earlier status.
                Assert.Equal(new[] { EditingStatus.IsInUndoRedo, status, EditingStatus.IsInUndoRedo, status }, statuses.ToArray());
                Assert.Equal(status, EditingSolution.CurrentStatus);
                // Commit, Undo and Redo each announce the changed stack.
                Assert.Equal(3, stackChanges);
            }
            finally
            {
                EditingSolution.GetEvent<EditingStatusChangedEvent>().Unsubscribe(onStatus);
                EditingSolution.GetEvent<UndoRedoChangedEvent>().Unsubscribe(onStack);
                EditingSolution.ConfigurationThemeGuid = previousTheme;
                EditingSolution.Manager.RemoveEditTitle(title.TitleId);
            }
        }

        /// <summary>
        /// Counts Position changes in a shared array slot, so the count stays readable after the
        /// listener itself is collected.
        /// </summary>
        private sealed class PositionListener
        {
            private readonly int[] _calls;

            public PositionListener(int[] calls)
            {
                _calls = calls;
            }

            public void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Position")
                {
                    Interlocked.Increment(ref _calls[0]);
                }
            }
        }

        [Fact]
        public void ModelChangesReachLiveListenersButNotRemovedOrCollectedOnes()
        {
            var history = new History("markers");
            var marker = new Marker(10);
            marker.UndoHistory = history;

            var liveCalls = new int[1];
            var removedCalls = new int[1];
            var collectedCalls = new int[1];
            var live = new PositionListener(liveCalls);
            var removed = new PositionListener(removedCalls);
            marker.PropertyChanged += live.OnPropertyChanged;
            marker.PropertyChanged += removed.OnPropertyChanged;
            marker.PropertyChanged -= removed.OnPropertyChanged;
            // Made on a thread that then ends, so only the model refers to this listener.
            var thread = new Thread(() => marker.PropertyChanged += new PositionListener(collectedCalls).OnPropertyChanged);
            thread.Start();
            thread.Join();
            // Collecting, waiting for finalizers and collecting again lets the listener made on
            // the ended thread be reclaimed before the marker changes.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            history.Start("MoveMarker");
            // The set, the Undo and the Redo each raise one Position change, hence three calls for
            // the live listener.
            marker.Position = 20;
            history.Commit();
            history.Undo();
            Assert.Equal(10, marker.Position);
            history.Redo();
            Assert.Equal(20, marker.Position);

            Assert.Equal(3, liveCalls[0]);
            Assert.Equal(0, removedCalls[0]);
            Assert.Equal(0, collectedCalls[0]);
            // Keeping live and removed reachable until here means only the listener made on the
            // thread can have been collected.
            GC.KeepAlive(live);
            GC.KeepAlive(removed);
        }

        [Fact]
        public void FindParentReturnsTheNearestAncestorOfTheTypeAndNeverTheNodeItself()
        {
            var timeline = new Timeline(MovieMode.AdvancedMode, -1);
            var videoTrack = new VideoTrack(null);
            // The chain runs audio track to video track to timeline; the timeline has no parent.
            videoTrack.Parent = timeline;
            AudioTrack audioTrack = videoTrack.AudioTrack;
            audioTrack.Parent = videoTrack;

            // The search starts at the parent and matches subtypes: the VideoTrack is returned
            // when asking for Track.
            Assert.Same(videoTrack, audioTrack.FindParent<Track>());
            Assert.Same(videoTrack, audioTrack.FindParent<VideoTrack>());
            Assert.Same(timeline, audioTrack.FindParent<Timeline>());
            // The video track's only ancestor is a Timeline, not a Track, so the result is null.
            Assert.Null(videoTrack.FindParent<Track>());
            Assert.Null(timeline.FindParent<Timeline>());
            Assert.Null(new VideoTrack(null).FindParent<Timeline>());
        }

        [Fact]
        public void CustomEffectFileKeepsIdsVersionsAndPackedTrackerContentThroughSaveAndLoad()
        {
            // A 200-value text stands in as tracker content and is stored compressed in the frame.
            byte[] tracker = Encoding.UTF8.GetBytes(string.Join(";", Enumerable.Range(0, 200)));
            var frame = new Serialization.FXPropertyFrame();
            frame.Name = "Tracker";
            frame.MTContent = Compression.CompressBytes(tracker);
            var effectProperty = new EffectProperty();
            effectProperty.Properties = new Serialization.FXProperty[] { frame };
            var custom = new CustomProperty();
            custom.EffectProperty = effectProperty;
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                AssetsManager.CustomEffectHelper.SaveProperties(path, custom);

                // The file must hold exactly one Property element, carrying the frame's Id and its
                // DefinitionVersion as Version.
                XElement property = XDocument.Load(path).Descendants("Property").Single();
                Assert.Equal(frame.Id.ToString(), (string)property.Attribute("Id"));
                Assert.Equal(frame.DefinitionVersion.ToString(), (string)property.Attribute("Version"));

                // Loading gives back the same Id, a Version equal to the definition version, and
                // content that decompresses to the original bytes.
                var loaded = (Serialization.FXPropertyFrame)AssetsManager.CustomEffectHelper.LoadMyProperties(path).EffectProperty.Properties[0];
                Assert.Equal(frame.Id, loaded.Id);
                Assert.Equal(frame.DefinitionVersion, loaded.Version);
                Assert.Equal(tracker, Compression.DecompressStringToBytes(loaded.MTContent));

                // A file written by an older definition keeps its version, which is what readers
                // test (Version >= n).
                XDocument older = XDocument.Load(path);
                // Rewriting Version to 1 checks that loading keeps the file's version and doesn't
                // replace it with the current definition version.
                older.Descendants("Property").Single().SetAttributeValue("Version", 1);
                older.Save(path);
                Assert.Equal(1, AssetsManager.CustomEffectHelper.LoadMyProperties(path).EffectProperty.Properties[0].Version);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
