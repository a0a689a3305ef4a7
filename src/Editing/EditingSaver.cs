/*
 * Turns a loaded title into the data a TitleLoadInfo carries, and can also dump a title or a movie
 * theme to the app-data debug folder. That data is a NEE timeline stream, an NV project stream,
 * options, chapters, view mode, slideshow flag, menu id and object count. SaveTitle looks the
 * title up by id, picks the item of the active mode and fills info through the private converters.
 * The stream converters log exceptions and return an empty or fallback value, rethrowing only when
 * editing debug is enabled; chapter and object-count failures are logged and swallowed. ToNVStream
 * keeps its last full result on the title and falls back to it when a later serialization fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SelleVan.Common;
using SelleVan.Editing.Assets;
using SelleVan.Editing.Serialization;
using SelleVan.Editing.Interface;
using SelleVan.Movie.Interface;
using SelleVan.MovieOption.Interface;
using NEE;
using SelleVan.Utilities;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SelleVan.Editing
{
    public class EditingSaver
    {
        public EditingSaver() { }

        /// <summary>
        /// Save the title with de-tagged format (NVStream & NeeStream)
        /// </summary>
        public bool SaveTitle(int titleId, ref TitleLoadInfo info, bool selection = false)
        {
            // Forwards with subtitles included in the NEE stream, then on to the overload that
            // also keeps them in the project stream.
            return SaveTitle(titleId, ref info, selection, true);
        }

        /// <summary>
        /// Save the title with de-tagged format (NVStream & NeeStream)
        /// </summary>
        public bool SaveTitle(int titleId, ref TitleLoadInfo info, bool selection, bool includeSubtitles)
        {
            // Forwards with subtitles kept in the NV project stream as well.
            return SaveTitle(titleId, ref info, selection, includeSubtitles, true);
        }

        /// <summary>
        /// Save the title with de-tagged format (NVStream & NeeStream)
        /// </summary>
        public bool SaveTitle(int titleId, ref TitleLoadInfo info, bool selection, bool includeSubtitles, bool includeSubtitlesInProjectStream)
        {
            // When the manager has no title for this id, info is left as it was, an error is
            // traced and the method returns false.
            EditTitle title = EditingSolution.Manager.GetEditTitle(titleId);

            if (title != null)
            {
                // Only the active mode's item feeds the NEE stream, selection, options, chapters
                // and counts. ToNVStream, by contrast, serializes both the advanced and the
                // express item of the title.
                var item = title.ActiveMode == MovieMode.AdvancedMode ? title.AdvMovie : title.EasyMovie;

                info.TitleId = title.TitleId;
                // includeSubtitlesInProjectStream is passed on as allowBlankSubtitleTrack, so the
                // one flag governs both subtitles in the NV stream and blank subtitle tracks in
                // the NEE stream.
                info.NEEStream = ToNEEStream(item, includeSubtitles, includeSubtitlesInProjectStream);
                if (selection)
                {
                    // SelectedTimelines is only assigned when selection is true; otherwise
                    // whatever info already held there is kept.
                    info.SelectedTimelines = ToNEEStreamSelected(item, includeSubtitles);
                }
                // Passing false here leaves subtitles out of the project stream and also stops
                // LastGoodNVStream from being replaced.
                info.NVStream = ToNVStream(title, includeSubtitlesInProjectStream);
                info.Options = GetOptions(item);
                info.Chapters = GetChapters(item);
                info.ViewMode = title.ActiveMode == MovieMode.AdvancedMode ? TitleViewMode.Timeline : TitleViewMode.Storyboard;
                // These direct casts need the active item's movie to be a Timeline. No try block
                // surrounds them, so an exception here leaves SaveTitle after the earlier fields
                // of info were already set.
                info.IsSlideShow = ((Timeline)item.Movie).IsSlideshow;
                info.AssMenuId = ((Timeline)item.Movie).AssociatedAuthoringMenu;
                info.ObjectsNum = GetObjectsNumberInTimeline(item);
            }
            else
                NVTrace.ErrorOutput($"SaveTitle: title {titleId} is not loaded, nothing to save.");

            return title != null;
        }

        /// <summary>
        /// Convert ne eTimeline to NeeStream
        /// </summary>
        private List<SelectedTimeline> ToNEEStreamSelected(IEditItem item, bool includeSubtitles)
        {
            // The timeline fills this list through the ref parameter. A null item gives an empty
            // list, and a swallowed exception returns the list as it stood at the failure.
            var selectedTimelines = new List<SelectedTimeline>();
            if (item == null)
            {
                return selectedTimelines;
            }

            try
            {
                (item.Movie as Timeline).CreateSelectedNeeXMLString(SyncType.Export, ref selectedTimelines, includeSubtitles);

                return selectedTimelines;
            }
            catch (Exception ex)
            {
                NVTrace.ExceptionOutput(ex);
                // Rethrows only in editing debug mode; otherwise the failure is logged and the
                // list is returned below.
                if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                    throw ex;
            }

            return selectedTimelines;
        }

        /// <summary>
        /// Convert ne eTimeline to NeeStream
        /// </summary>
        private string ToNEEStream(IEditItem item, bool includeSubtitles, bool allowBlankSubtitleTrack = true)
        {
            // A null item yields an empty string, as does any exception outside debug mode.
            if (item == null) return string.Empty;

            try
            {
                // The movie is cast with as, so a movie that is not a Timeline causes a
                // NullReferenceException, which the catch below logs.
                return (item.Movie as Timeline).ToNeeXMLString(SyncType.Export, includeSubtitles, allowBlankSubtitleTrack);
            }
            catch (Exception ex)
            {
                NVTrace.ExceptionOutput(ex);
                if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                    throw ex;
            }

            return string.Empty;
        }

        /// <summary>
        /// Convert EditTitle to NVStream
        /// </summary>
        private string ToNVStream(EditTitle title, bool includeSubtitles = true)
        {
            if (title == null)
                return string.Empty;

            try
            {
                // Both mode items go into one EditingProject first, which EditingProjectStream
                // then turns into the stream text.
                var nvProject = SerializeTitle(title, includeSubtitles);
                var result = EditingProjectStream.Serialize(nvProject);
                // Only a save that includes subtitles is kept as the fallback, so a subtitle-free
                // stream never replaces LastGoodNVStream.
                if (includeSubtitles)
                {
                    title.LastGoodNVStream = result;
                }
                return result;
            }
            catch (Exception ex)
            {
                NVTrace.ExceptionOutput(ex);
                NVTrace.ErrorOutput($"ToNVStream failed for title {title.TitleId}, keeping the previous NV stream.");
                if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                    throw ex;
                // Outside debug mode a failure returns this title's last full stream, or an empty
                // string if none has been stored yet.
                return title.LastGoodNVStream ?? string.Empty;
            }
        }

        /// <summary>
        /// Seralize EditingProject to NvStream
        /// </summary>
        private EditingProject SerializeTitle(EditTitle title, bool includeSubtitles = true)
        {
            var editProj = new EditingProject();
            // Only AdvancedMode maps to the Timeline view; every other mode is written as
            // Storyboard.
            editProj.ActiveMode = title.ActiveMode == MovieMode.AdvancedMode ? EditingViewMode.Timeline : EditingViewMode.Storyboard;
            // This sets LastProjectMode in the shared timeline configuration as a side effect. A
            // mode that is neither express nor advanced is recorded as AdvancedMode, even though
            // the view mode above says Storyboard.
            if (title.ActiveMode == MovieMode.ExpressMode)
                EditingSolution.Configuration.Timeline.LastProjectMode = ProjectMode.ExpressMode;
            else
                EditingSolution.Configuration.Timeline.LastProjectMode = ProjectMode.AdvancedMode;
            // EasyMovie and AdvMovie are dereferenced without null checks, so both items must
            // exist. Only a missing Movie inside an item skips its section, which leaves
            // ExpressTimeline or Timeline unset in the project.
            if (title.EasyMovie.Movie != null)
            {
                // SerializeTo assigns the project field through out, so the lines after it fill in
                // media data, formats and name on the object it produced.
                title.EasyMovie.Movie.SerializeTo(out editProj.ExpressTimeline, includeSubtitles);
                editProj.ExpressTimeline.MediaData = title.EasyMovie.Library.Serialize();
                editProj.ExpressTimeline.VideoFormat = ToVideoFormat(title.EasyMovie.Setting);
                editProj.ExpressTimeline.AudioFormat = ToAudioFormat(title.EasyMovie.Setting);
                editProj.ExpressTimeline.Name = title.EasyMovie.Setting.MovieName;
            }
            if (title.AdvMovie.Movie != null)
            {
                title.AdvMovie.Movie.SerializeTo(out editProj.Timeline, includeSubtitles);
                editProj.Timeline.MediaData = title.AdvMovie.Library.Serialize();
                editProj.Timeline.VideoFormat = ToVideoFormat(title.AdvMovie.Setting);
                editProj.Timeline.AudioFormat = ToAudioFormat(title.AdvMovie.Setting);
                editProj.Timeline.Name = title.AdvMovie.Setting.MovieName;
            }

            return editProj;
        }

        /// <summary>
        /// Convert IMovieSetting to TimelineAudioFormat
        /// </summary>
        private TimelineAudioFormat ToAudioFormat(MovieOption.Interface.IMovieSetting setting)
        {
            // Carries only the channel layout and the sampling rate value from the setting.
            return new TimelineAudioFormat
            {
                Channel = setting.AudioChannel.ToAudioChannel(),
                SampleRate = setting.SamplingRate.Value
            };
        }

        /// <summary>
        /// Convert IMovieSetting to TimelineVideoFormat
        /// </summary>
        private TimelineVideoFormat ToVideoFormat(MovieOption.Interface.IMovieSetting setting)
        {
            // The custom aspect ratio is the raw resolution, not a reduced ratio. For example, a
            // 1920x1080 setting gives Width 1920, Height 1080 and a custom size of 1920x1080.
            return new TimelineVideoFormat
            {
                AspectRatio = setting.AspectRatio.ToAspectRatio(),
                Width = setting.Resolution.Width,
                Height = setting.Resolution.Height,
                TVFormat = FromSampleFormat(setting.SampleFormat),
                CustomAspectRatio = new System.Drawing.Size(setting.Resolution.Width, setting.Resolution.Height),
                CustomFps = setting.FrameRate.DoubleValue
            };
        }

        /// <summary>
        /// Convert VMDSampleFormat to TVFormat
        /// </summary>  
        private static TVFormat FromSampleFormat(VMDSampleFormat sampleFormat)
        {
            // Checks run PAL, then NTSC, then SECAM, and the first set flag wins. A format with
            // none of the three flags maps to Custom.
            if (sampleFormat.IsPAL)
            {
                return TVFormat.PAL;
            }
            else if (sampleFormat.IsNTSC)
            {
                return TVFormat.NTSC;
            }
            else if (sampleFormat.IsSECAM)
            {
                return TVFormat.SECAM;
            }
            else
            {
                return TVFormat.Custom;
            }
        }

        /// <summary>
        /// Convert ne eTimeline to TitleChapter
        /// </summary>
        private List<TitleChapter> GetChapters(IEditItem item)
        {
            List<TitleChapter> chapters = new List<TitleChapter>();

            if (item != null)
            {
                try
                {
                    var timeline = item.Movie as Timeline;
                    foreach( var cpt in timeline.ChapterManager.ReadOnlyChapters )
                    {
                        // Only chapters strictly between MarkIn and MarkOut are kept, so a chapter
                        // exactly on either mark is dropped.
                        if ( cpt.Position > timeline.MarkIn && cpt.Position < timeline.MarkOut )
                        {
                            var titleCpt = new TitleChapter();
                            titleCpt.Name = cpt.OutName;
                            // Positions become relative to MarkIn before conversion. For example,
                            // a chapter at frame 150 with MarkIn 30 is passed as 120 frames,
                            // converted at the item's frame rate.
                            titleCpt.Position = RefTime.FrameCountToDuration( cpt.Position - timeline.MarkIn, item.Setting.FrameRate.DoubleValue );
                            chapters.Add(titleCpt);
                        }
                    }
                }
                catch (Exception ex)
                {
                    NVTrace.ExceptionOutput(ex);
                    // Chapters collected before an exception are still returned, so the list may
                    // be partial.
                    return chapters;
                }
            }

            return chapters;
        }

        private TitleOptions GetOptions(IEditItem item)
        {
            TitleOptions options = new TitleOptions();
            if (item != null)
            {
                // Only MovieName is copied. A null item yields a TitleOptions with nothing set.
                options.MovieName = item.Setting.MovieName;
            }

            return options;
        }

        public void DumpTitle()
        {
            // Debug helper that writes the current title's project XML and the current item's NEE
            // timeline into the debug folder, replacing earlier dumps of the same names.
            if (EditingSolution.Manager.CurrentTitle == null)
            {
                NVTrace.ErrorOutput("No Title to dump");
                return;
            }

            // SerializeTitle runs outside the try block, so its exceptions leave this method. It
            // also updates LastProjectMode in configuration.
            var nvProject = SerializeTitle(EditingSolution.Manager.CurrentTitle);
            using (MemoryStream stream = new MemoryStream())
            {
                try
                {
                    // The project is serialized into memory first, so the file is only created
                    // after XML serialization has succeeded.
                    XmlSerializer dumpSerializer = new XmlSerializer(typeof(EditingProject));
                    dumpSerializer.Serialize(stream, nvProject);
                    stream.Seek(0, SeekOrigin.Begin);
                    if (!Directory.Exists(AppData.AppDataDebugFolder))
                    {
                        Directory.CreateDirectory(AppData.AppDataDebugFolder);
                    }
                    var dumpFile = Path.Combine(AppData.AppDataDebugFolder, "EditProjectStream.xml");
                    using (Stream file = new FileStream(dumpFile, FileMode.Create, FileAccess.ReadWrite))
                    {
                        file.Write(stream.ToArray(), 0, (int)stream.Length);
                    }

                    // Without a current item the project file is still written; only the NEE dump
                    // is skipped.
                    if (EditingSolution.Manager.CurrentItem == null)
                    {
                        NVTrace.ErrorOutput("No EditItem to dump");
                        return;
                    }
                    var neeFile = Path.Combine(AppData.AppDataDebugFolder, "EditNEEStream.xml");
                    (EditingSolution.Manager.CurrentItem.Movie as Timeline).ToTimelineCOM(SyncType.Export,(PreviewSize)VMDSampleFormatKind.Undefined).ToXMLFile(neeFile);

                    NVTrace.TraceOutput("Dump title successfully");
                }
                catch (Exception ex)
                {
                    NVTrace.ErrorOutput("Dump title failed");
                    NVTrace.ExceptionOutput(ex);
                }
            }
        }

        /// <summary>
        /// Dump movie theme
        /// </summary>
        public void DumpMovieTheme(string themeName, string categoryName, double introDur, double outroDur, int packageId)
        {
            // Writes the current item as a movie theme file, plus thumbnails, into a folder named
            // after the theme inside the debug folder, creating both folders when missing.
            try
            {
                if (!Directory.Exists(AppData.AppDataDebugFolder))
                {
                    Directory.CreateDirectory(AppData.AppDataDebugFolder);
                }

                var themeFolder = Path.Combine(AppData.AppDataDebugFolder, themeName);
                if (!Directory.Exists(themeFolder))
                {
                    Directory.CreateDirectory(themeFolder);
                }

                (EditingSolution.Manager.CurrentItem.Movie as Timeline).ToTimelineCOM(SyncType.MovieWizard, (PreviewSize)VMDSampleFormatKind.Undefined).ToMovieThemeFile(themeFolder, themeName, categoryName, introDur, outroDur, packageId);

                // Black video is skipped when the snapshot grabs frames.
                var ss = new Snapshot(EditingSolution.Manager.CurrentItem.Movie as Timeline);
                ss.IsSkipBlackVideo = true;

                var fileName = themeName;
                // Three passes produce the 16:9, 4:3 and 9:16 file names. Each pass encodes the
                // frame at index 0 from the same snapshot.
                for (int i = 0; i < 3; i++)
                {
                    if (i == 0)
                    {
                        fileName = themeName + "_thumbnail_16_9.png";
                    }
                    else if (i == 1)
                    {
                        fileName = themeName + "_thumbnail_4_3.png";
                    }
                    else
                    {
                        fileName = themeName + "_thumbnail_9_16.png";
                    }

                    var filePath = Path.Combine(themeFolder, fileName);

                    // A failed thumbnail is ignored, so the remaining thumbnails are still
                    // attempted.
                    try
                    {
                        var encoder = new PngBitmapEncoder();
                        BitmapEncoder be = encoder;
                        using (FileStream stream = new FileStream(filePath, FileMode.Create))
                        {
                            be.Frames.Add(ss.GetVideoFrame(0));
                            be.Save(stream);
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including the theme export itself, is logged and not
                // rethrown.
                NVTrace.ErrorOutput("Dump MovieTheme failed");
                NVTrace.ExceptionOutput(ex);
            }
        }

        /// <summary>
        /// Get the numbers of objects in a timeline
        /// </summary>
        private int GetObjectsNumberInTimeline(IEditItem item)
        {
            // Returns 0 for a null item, a movie that is not a Timeline, or an exception while
            // reading the count.
            int count = 0;

            int logTicksC = 0;

            // Timing is taken only when object-count logging is enabled.
            if (EditingSolution.Configuration.Debug.IsObjectsNumberLogged)
            {
                logTicksC = Environment.TickCount;
            }

            if (item != null)
            {
                try
                {
                    var timeline = item.Movie as Timeline;
                    if (timeline != null)
                    {
                        count = timeline.ObjectsNumberInTimeline;
                    }
                }
                catch (Exception ex)
                {
                    NVTrace.ExceptionOutput(ex);
                    return 0;
                }
            }

            if (EditingSolution.Configuration.Debug.IsObjectsNumberLogged)
            {
                // The cost is the difference of Environment.TickCount values; for example, a start
                // of 1000 and an end of 1045 logs 45 ms.
                NVTrace.TraceOutput("Objects in timeline \"{0}\": {1}, cost {2} ms.", item.Setting.MovieName, count, Environment.TickCount - logTicksC);
            }

            return count;
        }

    }
}
