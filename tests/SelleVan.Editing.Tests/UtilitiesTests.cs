/*
 * Tests shared utilities without a timeline: the SRT parser, the event aggregator with its thread
 * options, filters and weak subscriptions, frame and duration conversion at NTSC rates, merging of
 * property changes in History, list undo units, the per-user application folders and the SQLite
 * favourites table. Most tests build their own objects. The folder and database tests instead go
 * through AppData's static paths and an adapter made with no arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using SelleVan.Editing;
using SelleVan.Utilities;
using SelleVan.Utilities.UndoRedo;
using Xunit;

namespace SelleVan.Editing.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void SrtContentIsParsedIntoTimedEntriesWithoutMarkup()
        {
            // Two cues: the first has an italic tag and two text lines; the second uses a dot
            // before its milliseconds and starts with a {\an8} tag.
            var entries = SrtSubtitleParser.ParseContent(
                "1\r\n00:00:01,500 --> 00:00:03,000\r\n<i>Hello</i>\r\nworld\r\n\r\n2\r\n00:01:02.250 --> 00:01:04,000\r\n{\\an8}Bye\r\n");

            Assert.Equal(2, entries.Count);
            Assert.Equal(TimeSpan.FromMilliseconds(1500), entries[0].StartTime);
            Assert.Equal(TimeSpan.FromSeconds(3), entries[0].EndTime);
            // Tags are dropped, and the cue's lines are joined with Environment.NewLine.
            Assert.Equal("Hello" + Environment.NewLine + "world", entries[0].Text);
            // 00:01:02.250 is 62 s + 250 ms = 62250 ms, so a dot is read like a comma.
            Assert.Equal(TimeSpan.FromMilliseconds(62250), entries[1].StartTime);
            Assert.Equal("Bye", entries[1].Text);
            // Text with no timecode line throws FormatException.
            Assert.Throws<FormatException>(() => SrtSubtitleParser.ParseContent("no timecode here"));
        }

        [Fact]
        public void PublishedEventReachesPublisherAndUiThreadSubscribersThroughTheirFilters()
        {
            // GetEvent returns the same instance on every call for one event type.
            var aggregator = new EventAggregator();
            var ev = aggregator.GetEvent<UndoRedoRidBlackEdgeEvent>();
            Assert.Same(ev, aggregator.GetEvent<UndoRedoRidBlackEdgeEvent>());

            var onPublisher = new List<UndoRedoRidBlackEdgeEventArgs>();
            Action<UndoRedoRidBlackEdgeEventArgs> publisherHandler = onPublisher.Add;
            // The filter lets only events with IsUndo true reach this publisher-thread subscriber.
            ev.Subscribe(publisherHandler, ThreadOption.PublisherThread, true, e => e.IsUndo);

            int uiThread = Thread.CurrentThread.ManagedThreadId;
            int deliveredOn = -1;
            ev.Subscribe(e => deliveredOn = Thread.CurrentThread.ManagedThreadId, ThreadOption.UIThread, true);

            var undo = new UndoRedoRidBlackEdgeEventArgs(true, false);
            // Published from another thread, the publisher-thread handler runs there at once,
            // while the UI-thread handler waits.
            var publisher = new Thread(() => ev.Publish(undo));
            publisher.Start();
            publisher.Join();
            // This event has IsUndo false, so the filter keeps it out of onPublisher.
            ev.Publish(new UndoRedoRidBlackEdgeEventArgs(false, true));

            Assert.Equal(new[] { undo }, onPublisher);
            // The UI-thread subscriber waits for its dispatcher to be pumped.
            Assert.Equal(-1, deliveredOn);
            // Pushing a frame that ends when a Background-priority callback runs pumps this
            // thread's dispatcher, so the waiting delivery runs here.
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
            Assert.Equal(uiThread, deliveredOn);

            // Unsubscribing with the same delegate instance stops delivery, so onPublisher keeps
            // its single entry.
            ev.Unsubscribe(publisherHandler);
            ev.Publish(undo);
            Assert.Single(onPublisher);
        }

        /// <summary>
        /// Counts calls in a shared one-element array, so the count can still be read after the
        /// listener is collected; Interlocked makes the increment atomic across threads.
        /// </summary>
        private sealed class Listener
        {
            private readonly int[] _calls;

            public Listener(int[] calls)
            {
                _calls = calls;
            }

            public void OnEvent(UndoRedoRidBlackEdgeEventArgs e)
            {
                Interlocked.Increment(ref _calls[0]);
            }
        }

        [Fact]
        public void WeaklyHeldSubscriberStopsReceivingOnceCollectedWhileKeptAliveOneGoesOn()
        {
            var ev = new UndoRedoRidBlackEdgeEvent();
            var weakCalls = new int[1];
            var keptCalls = new int[1];
            var liveCalls = new int[1];
            var live = new Listener(liveCalls);
            // live stays reachable through this local, and GC.KeepAlive at the end keeps it so
            // until then.
            ev.Subscribe(live.OnEvent);

            // The listeners are made on a thread that then ends, so no stack slot keeps them alive.
            var thread = new Thread(() =>
            {
                ev.Subscribe(new Listener(weakCalls).OnEvent);
                ev.Subscribe(new Listener(keptCalls).OnEvent, true);
            });
            thread.Start();
            thread.Join();
            // Collecting, running finalizers and collecting again lets a weakly held listener be
            // reclaimed before the publish.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            ev.Publish(new UndoRedoRidBlackEdgeEventArgs(true, true));

            // Subscribed without true, the listener was collected and got nothing; the one
            // subscribed with true and the live one each got one call.
            Assert.Equal(0, weakCalls[0]);
            Assert.Equal(1, keptCalls[0]);
            Assert.Equal(1, liveCalls[0]);

            // Callers unsubscribe with a new delegate of the same method, as they subscribed.
            ev.Unsubscribe(live.OnEvent);
            ev.Publish(new UndoRedoRidBlackEdgeEventArgs(true, true));
            // After Unsubscribe, the count stays at 1.
            Assert.Equal(1, liveCalls[0]);
            GC.KeepAlive(live);
        }

        [Fact]
        public void FrameCountsAt2997MapToExactNtscDurationsAndBack()
        {
            // 30 frames at 30000/1001 fps last 1.001 s, whether the rate is given rounded or exact.
            Assert.Equal(10010000L, RefTime.FrameCountToDuration(30, 29.97));
            Assert.Equal(10010000L, RefTime.FrameCountToDuration(30, 30000 / 1001.0));
            // The same conversion is also callable as an extension on a long duration.
            Assert.Equal(30L, 10010000L.DurationToFrameCount(29.97));
            Assert.Equal(25L, RefTime.DurationToFrameCount(RefTime.ONESECOND, 25));

            // Every count below 3000 must survive a round trip to duration and back, so rounding
            // never drifts by a frame.
            for (long frames = 0; frames < 3000; frames++)
            {
                Assert.Equal(frames, RefTime.DurationToFrameCount(RefTime.FrameCountToDuration(frames, 29.97), 29.97));
            }
        }

        [Fact]
        public void ChangesOfOnePropertyWithinACommandCombineAndCancelOut()
        {
            var history = new History("markers");
            var marker = new Marker(10);
            marker.UndoHistory = history;

            // There and back again in one command: nothing is left to undo.
            history.Start("Nudge");
            marker.Position = 20;
            marker.Position = 10;
            history.Commit();
            // 20 and then back to 10 is no net change, so the commit leaves nothing to undo.
            Assert.False(history.CanUndo);

            // Runs once without and once with the optimize flag; the asserted results are the same
            // both times.
            foreach (bool optimize in new[] { false, true })
            {
                history.Start("Move", optimize);
                marker.Position = 30;
                marker.Position = 40;
                history.Commit();
                // Both changes in the command undo together, from 40 straight back to 10.
                history.Undo();
                Assert.Equal(10, marker.Position);
                history.Redo();
                Assert.Equal(40, marker.Position);

                // 25 and then 40 ends where it began, so this command adds nothing; the next Undo
                // reaches the "Move" command and restores 10.
                history.Start("MoveBack", optimize);
                marker.Position = 25;
                marker.Position = 40;
                history.Commit();
                history.Undo();
                Assert.Equal(10, marker.Position);
            }
        }

        /// <summary>
        /// Minimal list for ListUndoUnit. Batch inserts use the indexes in the order given, and
        /// batch removals go from the highest index down so that earlier removals don't shift later
        /// ones. It has no history, and moves throw.
        /// </summary>
        private sealed class TimeList : IUndoableList<long>
        {
            public readonly List<long> Items = new List<long>();
            public History UndoHistory => null;
            public void Insert(int index, long item) => Items.Insert(index, item);
            public void Insert(IList<int> indexes, IList<long> items) { for (int i = 0; i < indexes.Count; i++) Items.Insert(indexes[i], items[i]); }
            public void RemoveAt(int index) => Items.RemoveAt(index);
            public void RemoveAt(IList<int> indexes) { foreach (int i in indexes.OrderByDescending(x => x)) Items.RemoveAt(i); }
            public void Replace(int index, long item) => Items[index] = item;
            public void Replace(int startIndex, IList<long> items) { for (int i = 0; i < items.Count; i++) Items[startIndex + i] = items[i]; }
            public void Move(int newIndex, int oldIndex) => throw new NotSupportedException();
            public void Move(IList<int> newIndexes, IList<int> oldIndexes) => throw new NotSupportedException();
            public void Clear() => Items.Clear();
        }

        [Fact]
        public void BatchInsertIntoAListOfTimesIsUndoneAndRedoneWhole()
        {
            var list = new TimeList();
            list.Items.AddRange(new long[] { 1, 7, 8, 2, 3 });
            // Describes an insert of 7 and 8 at indexes 1 and 2, which are already in the list.
            var unit = new ListUndoUnit<long>(UndoListChangeType.Insert, list, new long[] { 7, 8 }, new[] { 1, 2 });

            // Undo removes indexes 2 and 1, leaving 1, 2, 3; Redo inserts 7 at 1 and 8 at 2 again.
            unit.Undo();
            Assert.Equal(new long[] { 1, 2, 3 }, list.Items);
            unit.Redo();
            Assert.Equal(new long[] { 1, 7, 8, 2, 3 }, list.Items);
        }

        [Fact]
        public void AppDataFoldersResolveUnderTheUserProfile()
        {
            // The data folder is three levels under the roaming application-data folder.
            string roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            Assert.Equal(Path.Combine(roaming, "Ellemex", "Ellemex 12", "Ellemex Vision"), AppData.AppDataFolder);
            // The temp and graphic-object cache folders exist once their paths have been read.
            Assert.True(Directory.Exists(AppData.AppTempFolder));
            Assert.True(Directory.Exists(AppData.AppGraphicObjectCacheFolder));
            // The database file sits directly in the data cache folder.
            Assert.Equal(AppData.AppDataCacheFolder, Path.GetDirectoryName(AppData.DatabaseFilePath));
        }

        [Fact]
        public void FavouriteAddedTwiceIsStoredOnceAndCanBeDeleted()
        {
            // A random file path under the temp folder keeps this row apart from any row already
            // in the table.
            const string table = SqliteDatabaseAdapter.PredefinedTableName;
            var item = new Dictionary<string, string>
            {
                { "FilePath", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4") },
                { "DisplayName", "Clip" },
                { "MarkIn", null },
            };

            using (var adapter = new SqliteDatabaseAdapter())
            {
                // LoadAll returns a list even before this test adds anything.
                Assert.NotNull(adapter.LoadAll(table));
                adapter.AddItem(table, item);
                // Adding the same item twice still stores one row, and a null value reads back as
                // null.
                adapter.AddItem(table, item);

                var stored = adapter.LoadAll(table).Where(row => row["FilePath"] == item["FilePath"]).ToList();
                Assert.Single(stored);
                Assert.Equal("Clip", stored[0]["DisplayName"]);
                Assert.Null(stored[0]["MarkIn"]);
                Assert.True(adapter.IsItemExist(table, item));

                // After DeleteItem, IsItemExist reports false, so no row is left behind.
                adapter.DeleteItem(table, item);
                Assert.False(adapter.IsItemExist(table, item));
            }
        }
    }
}
