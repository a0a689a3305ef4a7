/*
 * Tests the asset manager through its public helpers: favourite clips kept in a shared database,
 * presets of my effects and transitions saved as files, effect packs read from XML, the
 * sample-file creator fed through its metadata interface, and the file watcher's change events.
 * Each test names its data with a fresh GUID, so its entries can't be mistaken for entries left by
 * other tests or runs. Each test also removes what it wrote in a finally block, because the
 * database and the preset folders outlast the test. The favourite tests follow the same order:
 * add, check, then remove or replace, and check again.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager;
using Xunit;

namespace SelleVan.Editing.Tests
{
    /// <summary>Runs alone: the favourite database and the folder of my effects are shared with other tests.</summary>
    [Collection("Licence")]
    public class AssetsTests
    {
        /// <summary>
        /// Returns a path in the temp folder with a fresh GUID as its name. No file is created
        /// there: the path only serves as the favourite's ID.
        /// </summary>
        private static string NewMediaPath()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4");
        }

        [Fact]
        public void FavouriteClipsAreStoredInTheDatabaseListedByTypeAndRemovedByTheirData()
        {
            string file = NewMediaPath();
            // The whole file, from 0 to 50000000, not a sub-clip. The scene below has the same ID
            // and type but a narrower range and the sub-clip flag, and the test expects both to be
            // stored side by side.
            var wholeFile = new FavoriteData { Type = FavoriteType.Video, ID = file, MarkIn = 0, MarkOut = 50000000, IsSubClip = false };
            var scene = new FavoriteData { Type = FavoriteType.Video, ID = file, MarkIn = 10000000, MarkOut = 20000000, IsSubClip = true };

            try
            {
                // The whole file is added with false and the scene with true as the second
                // argument. Both must then be found by their data alone.
                FavoriteHelper.AddData(wholeFile, false);
                FavoriteHelper.AddData(scene, true);

                Assert.True(FavoriteHelper.IsExistInDatabase(wholeFile));
                Assert.True(FavoriteHelper.IsExistInDatabase(scene));
                // Filtering by this test's own ID leaves out favourites stored by anything else,
                // so the count of 2 covers only the two added here.
                var stored = FavoriteHelper.GetFavoriteFiles(FavoriteType.Video).Where(data => data.ID == file).ToList();
                Assert.Equal(2, stored.Count);
                var storedScene = stored.Single(data => data.IsSubClip);
                // The stored scene keeps the exact marks it was added with.
                Assert.Equal(10000000, storedScene.MarkIn);
                Assert.Equal(20000000, storedScene.MarkOut);
                // Listing by another type must not return these video favourites.
                Assert.DoesNotContain(FavoriteHelper.GetFavoriteFiles(FavoriteType.Audio), data => data.ID == file);

                // A scene is stored as a good scene, yet its data alone finds and removes it,
                // and removing it leaves the favourite of the whole file.
                FavoriteHelper.RemoveData(scene, 0);
                Assert.False(FavoriteHelper.IsExistInDatabase(scene));
                Assert.True(FavoriteHelper.IsExistInDatabase(wholeFile));
                // Assert.Single with a predicate needs exactly one match, so only the whole-file
                // entry is left for this ID.
                Assert.Single(FavoriteHelper.GetFavoriteFiles(FavoriteType.Video), data => data.ID == file);

                // Trimming the file's inner clip moves its favourite to the new range.
                var trimmed = new FavoriteData { Type = FavoriteType.Video, ID = file, MarkIn = 0, MarkOut = 30000000, IsSubClip = false };
                // The trim is done as remove-then-add. The old range is removed by its exact data
                // before the new range is added, and the old data must no longer be found
                // afterwards.
                FavoriteHelper.RemoveData(wholeFile);
                FavoriteHelper.AddData(trimmed, false);
                Assert.False(FavoriteHelper.IsExistInDatabase(wholeFile));
                // Single also proves that only one favourite remains for the file, and that it now
                // ends at 30000000.
                Assert.Equal(30000000, FavoriteHelper.GetFavoriteFiles(FavoriteType.Video).Single(data => data.ID == file).MarkOut);
            }
            finally
            {
                // These calls run whether or not an assert failed part way. They include data the
                // body has usually removed already, so the cleanup relies on RemoveData accepting
                // data that is not stored.
                FavoriteHelper.RemoveData(scene);
                FavoriteHelper.RemoveData(wholeFile);
                FavoriteHelper.RemoveData(new FavoriteData { Type = FavoriteType.Video, ID = file, MarkIn = 0, MarkOut = 30000000, IsSubClip = false });
            }
        }

        [Fact]
        public void AFavouriteReplacedOrClearedThroughItsIndexLeavesOnlyWhatWasSet()
        {
            string file = NewMediaPath();
            var whole = new FavoriteData { Type = FavoriteType.Video, ID = file, MarkIn = 0, MarkOut = 50000000, IsSubClip = false };
            var trimmed = new FavoriteData { Type = FavoriteType.Video, ID = file, MarkIn = 0, MarkOut = 30000000, IsSubClip = false };
            // The serialised favourite list, written directly through its indexer. The asserts
            // expect such writes to show up in IsExistInDatabase.
            var favorites = SelleVan.AssetsManager.Serialization.FavoriteAssets.Instance;
            // Looks up the position of this test's entry afresh on each call. Single throws if the
            // file has no entry or more than one.
            Func<int> indexOfFile = () => Enumerable.Range(0, favorites.Count).Single(i => favorites[i].FilePath == file);

            try
            {
                FavoriteHelper.AddData(whole, false);
                // The new item leaves MarkIn and the sub-clip state unset and sets MarkOut to
                // 30000000. Yet it must match trimmed, whose MarkIn is 0 and IsSubClip false, and
                // the whole-file data must no longer be found.
                favorites[indexOfFile()] = new SelleVan.AssetsManager.Serialization.FavoriteItem { CategoryType = FavoriteType.Video, FilePath = file, MarkOut = 30000000 };
                Assert.False(FavoriteHelper.IsExistInDatabase(whole));
                Assert.True(FavoriteHelper.IsExistInDatabase(trimmed));

                int count = favorites.Count;
                // Writing null at the index removes the entry rather than leaving an empty slot:
                // the count drops by one.
                favorites[indexOfFile()] = null;
                Assert.Equal(count - 1, favorites.Count);
                Assert.False(FavoriteHelper.IsExistInDatabase(trimmed));
            }
            finally
            {
                // Either entry may still be stored if an assert failed before it was replaced or
                // cleared.
                FavoriteHelper.RemoveData(whole);
                FavoriteHelper.RemoveData(trimmed);
            }
        }

        [Fact]
        public void MyEffectPresetIsSavedListedUnderItsEffectAndLoadedBack()
        {
            // The fresh effect GUID keeps this preset apart from all others in the listing. The
            // cleanup deletes the whole folder that holds the preset.
            Guid effect = Guid.NewGuid();
            string path = CustomEffectHelper.GetEffectPath(AssetType.AudioEffect, effect, "Echo 1");
            try
            {
                var preset = new Serialization.CustomProperty
                {
                    EffectProperty = new Serialization.EffectProperty { Properties = new Serialization.FXProperty[] { new Serialization.FXPropertyFrame { Value = "matte.png" } } }
                };
                // The preset carries a single frame property, so the load below can check that
                // both its value and its concrete type come back.
                CustomEffectHelper.SaveProperties(path, preset);

                var listed = CustomEffectHelper.GetCustomEffects(AssetType.AudioEffect);
                // The listing maps each effect key to its preset names, and the entry for this
                // GUID must hold exactly the saved name.
                Assert.Equal(new[] { "Echo 1" }, listed.Single(pair => pair.Key.ID == effect).Value);
                // With "Echo 1" taken, the next default name from the base "Echo" is "Echo 2".
                Assert.Equal("Echo 2", CustomEffectHelper.GetDefaultEffectName(false, AssetType.AudioEffect, effect, "Echo"));

                var loaded = CustomEffectHelper.LoadMyProperties(path);
                // The cast succeeds only if the property comes back as an FXPropertyFrame.
                Assert.Equal("matte.png", ((Serialization.FXPropertyFrame)loaded.EffectProperty.Properties.Single()).Value);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(path), true);
            }
        }

        [Fact]
        public void TransitionPresetsAreKeptApartByTheTransitionTheyWereMadeFrom()
        {
            Guid transition = Guid.NewGuid();
            // The same transition GUID and preset name, made from two different base transitions,
            // Fade and Wipe, must map to different folders.
            string fromFade = CustomEffectHelper.GetEffectPath(AssetType.VideoTransition, transition, "Soft", "Fade");
            string fromWipe = CustomEffectHelper.GetEffectPath(AssetType.VideoTransition, transition, "Soft", "Wipe");
            try
            {
                Assert.NotEqual(Path.GetDirectoryName(fromFade), Path.GetDirectoryName(fromWipe));
                // Only the Fade preset is saved, so the listing below has a single key for this
                // GUID.
                CustomEffectHelper.SaveProperties(fromFade, new Serialization.CustomProperty { EffectProperty = new Serialization.EffectProperty() });

                // Presets are saved by AssetType but listed here by CategoryType.
                var listed = CustomEffectHelper.GetCustomEffects(CategoryType.Transition);
                var key = listed.Keys.Single(k => k.ID == transition);
                // The listing's key carries the base transition's name, and the preset name is
                // listed under it.
                Assert.Equal("Fade", key.Name);
                Assert.Equal(new[] { "Soft" }, listed[key]);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(fromFade), true);
                // Nothing was saved under Wipe, yet Directory.Delete throws on a missing folder.
                // The test therefore relies on GetEffectPath having created it.
                Directory.Delete(Path.GetDirectoryName(fromWipe), true);
            }
        }

        [Fact]
        public void TransitionPresetSavedWithoutABaseTransitionIsListed()
        {
            Guid transition = Guid.NewGuid();
            // Unlike the test above, no base transition is given; the preset must still be listed
            // under its transition GUID.
            string path = CustomEffectHelper.GetEffectPath(AssetType.VideoTransition, transition, "Soft");
            try
            {
                CustomEffectHelper.SaveProperties(path, new Serialization.CustomProperty { EffectProperty = new Serialization.EffectProperty() });

                var listed = CustomEffectHelper.GetCustomEffects(CategoryType.Transition);
                Assert.Equal(new[] { "Soft" }, listed.Single(pair => pair.Key.ID == transition).Value);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(path), true);
            }
        }

        [Fact]
        public void EffectPackWithoutLocalizationFileIsReadWithItsOwnNames()
        {
            string pack = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // A minimal pack with no localization file beside it. The group's MetaInfo names the
            // category Soft, and the effect's Category element carries only index 1.
            File.WriteAllText(pack, "<EffectGroup name=\"Pack\">\n  <MetaInfo>\n    <PackID>7</PackID>\n    <Category>Soft</Category>\n  </MetaInfo>\n"
                + "  <Effect name=\"Blur\" guid=\"" + Guid.NewGuid() + "\" subid=\"1\">\n    <Category index=\"1\"/>\n  </Effect>\n</EffectGroup>\n");
            try
            {
                // With no localized text to use, the effect's name comes from the XML itself, and
                // its category index resolves to the pack's category name.
                EffectGroup group = new CustomEffects().ReadEffectsFrom(pack);
                CustomEffect effect = group.CustomEffects.Single();
                Assert.Equal("Blur", effect.Name);
                Assert.Equal("Soft", effect.Category);
            }
            finally
            {
                File.Delete(pack);
            }
        }

        [Fact]
        public void A16x9SampleVideoOfTheContentIsFiledUnderTheFormatA16x9MovieAsksFor()
        {
            // The creator of sample files is internal: it is fed through its interface, as AcmeAdapter
            // feeds it, and its entries are read through reflection.
            var creator = (IAcmeMetadataSink)Activator.CreateInstance(typeof(IAcmeMetadataSink).Assembly.GetType("SelleVan.AssetsManager.SampleFilesCreator"), true);
            // One asset is described between New and Done as 16:9, SD and NTSC. The test expects
            // these to combine into the format NTSC_16_9_SD.
            creator.MediaType = MediaTypes.Video;
            creator.New(Guid.NewGuid());
            creator.SetMetadata(VariantKeys.AspectRatio, AspectRatio.Fit_16x9);
            creator.SetMetadata(VariantKeys.Quality, PerformanceQuality.SD);
            creator.SetMetadata(VariantKeys.TvSystem, SampleFormat.NTSC);
            creator.Done();

            // SampleFileEntries is read by reflection as a plain IEnumerable, and Single requires
            // that Done left exactly one entry.
            object entry = ((System.Collections.IEnumerable)creator.GetType().GetProperty("SampleFileEntries").GetValue(creator)).Cast<object>().Single();
            Assert.Equal(AssetFormat.NTSC_16_9_SD, entry.GetType().GetProperty("Format").GetValue(entry));
        }

        [Fact]
        public void RemovalOfARegisteredMediaFileIsReportedUntilItIsUnregistered()
        {
            // Two files in a fresh folder, only one of them registered: deleting both must report
            // the registered one alone.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string watched = Path.Combine(folder, "clip.mp4");
            string other = Path.Combine(folder, "other.mp4");
            File.WriteAllText(watched, "a");
            File.WriteAllText(other, "b");

            var changes = new List<FileChangedEventArgs>();
            var changed = new ManualResetEventSlim();
            // The handler may run on another thread, so the list is locked. The event is set after
            // each change so the test can wait for the first one.
            FileChangedHandler handler = (sender, e) =>
            {
                lock (changes)
                {
                    changes.Add(e);
                }
                changed.Set();
            };
            FileWatcher.Instance.FileChanged += handler;
            try
            {
                FileWatcher.Instance.Register(watched);
                File.Delete(other);
                File.Delete(watched);
                // Waits up to 10 seconds for any change. The extra half second lets later changes,
                // such as one wrongly reported for the unregistered file, reach the list before it
                // is checked.
                Assert.True(changed.Wait(TimeSpan.FromSeconds(10)));
                Thread.Sleep(500);
                lock (changes)
                {
                    // A deletion is reported with the watched path in OldFilePath.
                    Assert.Contains(changes, e => e.ChangeType == WatcherChangeTypes.Deleted && e.OldFilePath == watched);
                    Assert.DoesNotContain(changes, e => e.OldFilePath == other);
                    changes.Clear();
                }

                FileWatcher.Instance.UnRegister(watched);
                changed.Reset();
                File.WriteAllText(watched, "c");
                // Once unregistered and with the event reset, writing the file again must raise
                // nothing within two seconds.
                Assert.False(changed.Wait(TimeSpan.FromSeconds(2)));
            }
            finally
            {
                // The handler is detached first, so deleting the folder adds nothing to this
                // test's list. UnRegister is repeated in case an assert failed before the first
                // call.
                FileWatcher.Instance.FileChanged -= handler;
                FileWatcher.Instance.UnRegister(watched);
                Directory.Delete(folder, true);
            }
        }
    }
}
