using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using NEE;

using SelleVan.Common;
using SelleVan.MovieOption;
using SelleVan.MovieOption.Interface;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager;
using SelleVan.Movie.Interface;
using SelleVan.Editing.Interface;
using SelleVan.Editing.Extensions;
using SelleVan.Editing.Internal;

namespace SelleVan.Editing
{
    /// <summary>
    /// Every member is static, and the g_ fields are plain static state, so every conversion in the
    /// process reads and writes the same values.
    /// </summary>
    public static class NeeExtensions
    {
        #region TL2NeTimeline ItemId

        /// <summary>
        /// These GUIDs are keys into the engine objects' INeCustomData store. A value written with
        /// SetData by a To method is read back by the matching From method with HasData/GetData or
        /// GetCustomData, so the same key must be used in both directions.
        /// </summary>
        private static readonly Guid Guid_LinkId = new Guid(0x7590a985, 0x7e43, 0x4671, 0xb0, 0x8f, 0x8f, 0x51, 0x02, 0x21, 0x38, 0xc2);

        /// <summary>
        /// Set to true on image sources in MovieWizard mode by ImageItem.ToSourceCOM.
        /// </summary>
        private static readonly Guid Guid_Picture = new Guid(0xf14ae1c5, 0xbfd8, 0x48a8, 0xaa, 0x8f, 0x48, 0x42, 0xc9, 0xe5, 0xd8, 0x2e);

        /// <summary>
        /// Written only for MovieWizard sources whose GroupType is not Normal.
        /// SourceItem.FromSourceCOM reads both back and casts them straight to ItemGroupType and
        /// Guid, so the stored boxed types must match those.
        /// </summary>
        private static readonly Guid Guid_GroupID = new Guid("{2DC7064E-018C-41AA-9924-D51368082F75}");
        private static readonly Guid Guid_GroupType = new Guid("{89C516A3-A641-4738-94A1-988492172582}");

        /// <summary>
        /// Holds a thumbnail file path string for scene and composite sources. The loaders accept
        /// it only when it reads back as a string.
        /// </summary>
        private static readonly Guid Guid_Thumbnail = new Guid("{5987F3F5-06B5-4517-8372-E35A0F199EF6}");
        /// <summary>
        /// Its presence alone makes VideoTrack.FromTrackCOM classify a source as a placeholder
        /// before any media-name lookup. Its value is the placeholder's AssetIndex, unboxed as int
        /// on load.
        /// </summary>
        private static readonly Guid Guid_Placeholder = new Guid("{3A2D1F9B-8191-42a6-A73B-4DA55492CFB0}");

        /// <summary>
        /// Stores the source item's MarkerManager object itself in MovieWizard mode. FromSourceCOM
        /// casts it back with as, so a value of another type is ignored.
        /// </summary>
        private static readonly Guid Guid_ClipMarkerManagerId = new Guid("{42FCAE7D-8CE7-43dd-AE9D-ABA7B8384FBC}");

        /// <summary>
        /// Used as a boolean flag rather than an asset id. It is set true on fast/slow-motion
        /// effects in the MovieWizard group, and when a loader finds it true on a source or effect,
        /// it sets GroupType to MovieWizard.
        /// </summary>
        private static readonly Guid Guid_MovieThemeAssetID = new Guid("44655121-BD86-493D-985F-EF1BB6CEDAAF");

        // Metadata for zoomed clips
        private static readonly Guid Guid_IsApplyToAll = new Guid("{4019C199-850D-473C-B24D-357A38C65FF6}");
        /// <summary>
        /// The 1X and plain offsets are written only while the item IsZoomed. On load the 1X values
        /// default to the plain offsets, and the stored plain offsets are applied only after
        /// effects and transitions have been loaded and IsZoomed can be checked.
        /// </summary>
        private static readonly Guid Guid_LeftOffset1X = new Guid("{3F206F0E-9DB5-41DC-844D-8771711534DD}");
        private static readonly Guid Guid_RightOffset1X = new Guid("{A4683CE4-FBBC-4796-ACE2-79031383B538}");
        private static readonly Guid Guid_LeftOffset = new Guid("{7AD96E2D-88DD-4C9A-AABF-3D4B21DCAE51}");
        private static readonly Guid Guid_RightOffset = new Guid("{36179E2B-6B70-448D-9C94-92E379380A84}");
        /// <summary>
        /// When present, this replaces the native duration the loaders otherwise derive from the
        /// asset's stream length or from the nested group's duration.
        /// </summary>
        private static readonly Guid Guid_NativeDuration = new Guid("{61C42D82-8F90-4829-9356-8FDCA9AB5E23}");
        /// <summary>
        /// Carries a composite item's Name. The loader accepts it only as a string.
        /// </summary>
        private static readonly Guid Guid_Name = new Guid("{23EC7ABC-D5EA-40C1-82DD-51E4F39E0D19}");
        /// <summary>
        /// Written for composite sources in MovieWizard mode. No loader in this class reads it
        /// back.
        /// </summary>
        private static readonly Guid Guid_IsRidBlackEdge = new Guid("{96551908-EC4F-4B7C-92C5-20CDADB0FB3B}");
        /// <summary>
        /// Written for every VideoItem source whatever the sync type, but for composites only in
        /// MovieWizard mode. Readers cast it straight to long, so the boxed value must be a long.
        /// </summary>
        private static readonly Guid Guid_ThumbnailPos = new Guid("{D66B4AC0-F8FB-4E45-AC33-6994B89D0ADB}");
        /// <summary>
        /// Written for composites, or for a placeholder's composite proxy, in MovieWizard mode. The
        /// same flag selects the composite's output color space in ToCompositeTLVideoFormat.
        /// </summary>
        private static readonly Guid Guid_UseAlphaColorSpace = new Guid("{EE7A1527-DB87-49C2-B972-554C8BEC8C51}");
        /// <summary>
        /// Stores a placeholder's DefaultFullName whenever it is non-empty, whatever the sync type.
        /// PlaceholderItem.FromSourceCOM restores it onto the placeholder when loading a composite
        /// proxy.
        /// </summary>
        private static readonly Guid Guid_PlaceholderDefaultName = new Guid(0xe061d05c, 0xdb4f, 0x45c4, 0xa8, 0xe5, 0x54, 0xa0, 0xcc, 0x71, 0xda, 0xf3);

        #endregion

        /// <summary>
        /// Non-null only while CreateSelectedNeeXMLString converts one selection. While it is set,
        /// the track converters keep only the items whose ItemID is in ItemIds, ToSourceCOM shifts
        /// start times back by StartOffset, and timeline effects, transitions and mark-in/out
        /// clipping are left out.
        /// </summary>
        public static SelectItems g_selectItems = null;

        /// <summary>
        /// True if the item is in a composite clip. 
        /// </summary>
        public static bool g_compositeItem = false;

        /// <summary>
        /// Record the placeholder item's the leftoffset which is provided
        /// to compositeitem inside
        /// </summary>
        public static Dictionary<ItemId, long> g_placeHoderStartTime = new Dictionary<ItemId, long>();

        /// <summary>
        /// Record the placeholder's left offset
        /// </summary>
        public static long g_curPlaceHoderStartTime = 0;

        /// <summary>
        /// Written by ToTimelineCOM on every call and read by ConvertPreviewFormat and
        /// ToCompositeTLVideoFormat. Preview formats therefore depend on the size passed to the
        /// most recent ToTimelineCOM, not on any argument of their own.
        /// </summary>
        private static PreviewSize g_previewSize = PreviewSize.Large;

        #region convert VMDSetting into tlVideoFormat
        /// <summary>
        /// Rescales a format for preview. It keeps the aspect proportion, replaces Width with a
        /// fixed value chosen by g_previewSize, derives Height from the proportion, and sets
        /// PreviewQuality. TLVideoFormat is returned and reassigned by the caller, so only the
        /// returned value carries the change.
        /// </summary>
        private static TLVideoFormat ConvertPreviewFormat(TLVideoFormat vformat)
        {
            // System.Windows.Size holds doubles, so the height arithmetic below runs in floating
            // point and is truncated only by the (int) casts.
            Size si;

            // The overscan variants share the proportion of their plain ratio, because only the
            // shape matters here and not the pixel size.
            if (vformat.AspectRatio == TLAspectRatio.TLAspectRatio4x3 || vformat.AspectRatio == TLAspectRatio.TLAspectRatio4x3_OverScan)
            {
                si = new Size(4, 3);
            }
            else if (vformat.AspectRatio == TLAspectRatio.TLAspectRatio16x9 || vformat.AspectRatio == TLAspectRatio.TLAspectRatio16x9_0verScan)
            {
                si = new Size(16, 9);
            }
            else if (vformat.AspectRatio == TLAspectRatio.TLAspectRatio9x16)
            {
                si = new Size(9, 16);
            }
            else
            {
                // For any other ratio, the format's own pixel size gives the proportion, with 640
                // or 480 used for a zero or negative dimension. For example, Width 0 and Height
                // 300 give a proportion of 640:300.
                si = new Size(vformat.Width > 0 ? vformat.Width : 640, vformat.Height > 0 ? vformat.Height : 480);
            }

            // With Large and 16:9, Width becomes 768 and Height (int)(768 * 9 / 16) = 432. Normal
            // with 4:3 gives 640 x 480. HD with 9:16 gives 1920 x (int)(1920 * 16 / 9) = 3413,
            // because the fraction is truncated.
            switch (g_previewSize)
            {
                case PreviewSize.Normal:   // 640 * 480
                    vformat.Width = 640;
                    vformat.Height = (int)(640 * si.Height / si.Width);
                    vformat.PreviewQuality = TLPreviewQuality.Low;
                    break;
                case PreviewSize.Large:    // 768 * 576
                    vformat.Width = 768;
                    vformat.Height = (int)(768 * si.Height / si.Width);
                    vformat.PreviewQuality = TLPreviewQuality.Medium;
                    break;
                case PreviewSize.WideScreen:   // 1280 * 720
                    vformat.Width = 1280;
                    vformat.Height = (int)(1280 * si.Height / si.Width);
                    vformat.PreviewQuality = TLPreviewQuality.High;
                    break;
                case PreviewSize.HD:   // 1920 * 1080
                    vformat.Width = 1920;
                    vformat.Height = (int)(1920 * si.Height / si.Width);
                    vformat.PreviewQuality = TLPreviewQuality.High;
                    break;
                // An unknown size only logs. Width, Height and PreviewQuality then stay as the
                // incoming project format, though the 64-pixel floor below still applies.
                default:
                    NVTrace.ErrorOutput("Unexpected previewsize.");
                    break;
            }

            // Keeps very wide frames at least 64 high by deriving the width from the proportion
            // instead. A custom 2000x100 format under Normal first gets Height 32, then becomes
            // 1280 x 64.
            if (vformat.Height < 64)
            {
                vformat.Height = 64;
                vformat.Width = (int)(64 * si.Width / si.Height);
            }

            return vformat;
        }

        /// <summary>
        /// Same proportion logic as ConvertPreviewFormat, but for nested composite groups, and it
        /// takes the size as a parameter. It also caps the width lower than the top-level preview
        /// does.
        /// </summary>
        private static TLVideoFormat ConvertCompositeTLPreviewFormat(TLVideoFormat vformat, PreviewSize previewSize)
        {
            Size si;

            if (vformat.AspectRatio == TLAspectRatio.TLAspectRatio4x3 || vformat.AspectRatio == TLAspectRatio.TLAspectRatio4x3_OverScan)
            {
                si = new Size(4, 3);
            }
            else if (vformat.AspectRatio == TLAspectRatio.TLAspectRatio16x9 || vformat.AspectRatio == TLAspectRatio.TLAspectRatio16x9_0verScan)
            {
                si = new Size(16, 9);
            }
            else if (vformat.AspectRatio == TLAspectRatio.TLAspectRatio9x16)
            {
                si = new Size(9, 16);
            }
            else
            {
                si = new Size(vformat.Width > 0 ? vformat.Width : 640, vformat.Height > 0 ? vformat.Height : 480);
            }

            // WideScreen falls through to the Large settings, so a nested group never previews
            // wider than 768. HD is not listed, so it reaches default, which logs and keeps the
            // incoming width and height.
            switch (previewSize)
            {
                case PreviewSize.Normal:   // 640 * 480
                    vformat.Width = 640;
                    vformat.Height = (int)(640 * si.Height / si.Width);
                    vformat.PreviewQuality = TLPreviewQuality.Low;
                    break;
                case PreviewSize.Large:    // 768 * 576
                case PreviewSize.WideScreen:
                    vformat.Width = 768;
                    vformat.Height = (int)(768 * si.Height / si.Width);
                    vformat.PreviewQuality = TLPreviewQuality.Medium;
                    break;
                default:
                    NVTrace.ErrorOutput("Unexpected previewsize.");
                    break;
            }

            // Same 64-pixel floor as the top-level preview. For example, a 768-wide group at a
            // 20:1 proportion would get height 38 and is raised to 64 x 1280.
            if (vformat.Height < 64)
            {
                vformat.Height = 64;
                vformat.Width = (int)(64 * si.Width / si.Height);
            }

            return vformat;
        }
        #endregion

        /// <summary>
        /// Create a NeTimeline from the Timeline object
        /// </summary>
        /// <param name="timeline"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static NeTimeline ToTimelineCOM(this Timeline timeline, SyncType type, PreviewSize previewSize = PreviewSize.Large)
        {
            // Keeps subtitles in the output. The blank-subtitle option then has no effect, because
            // ToTimelineGroupCOM consults it only when subtitles are excluded.
            return ToTimelineCOM(timeline, type, previewSize, true);
        }

        /// <summary>
        /// Create a NeTimeline from the Timeline object
        /// </summary>
        /// <param name="timeline"></param>
        /// <param name="type"></param>
        /// <param name="includeSubtitles"></param>
        /// <returns></returns>
        public static NeTimeline ToTimelineCOM(this Timeline timeline, SyncType type, PreviewSize previewSize, bool includeSubtitles, bool allowBlankSubtitleTrack = true)
        {
            // This must be set before the groups are built. ToTLVideoFormat and
            // ToCompositeTLVideoFormat read it during those calls, and it stays set after return
            // for any later preview conversion.
            g_previewSize = previewSize;
            NeTimelineClass neTimelineCOM = new NeTimelineClass();

            // The video and audio groups are built independently from the same timeline, so their
            // durations can differ. The padding below evens them out.
            NeTimelineGroup neVideoGroupCOM = timeline.ToTimelineGroupCOM(true, type, includeSubtitles, allowBlankSubtitleTrack);
            NeTimelineGroup neAudioGroupCOM = timeline.ToTimelineGroupCOM(false, type, includeSubtitles, allowBlankSubtitleTrack);

            // Outside MovieWizard mode, the shorter group is extended with a media-less source
            // spanning the gap, so both groups end at the same time. MovieWizard timelines keep
            // their natural lengths.
            try
            {
                // Padding audio tracks.
                if (type != SyncType.MovieWizard)
                {
                    // Audio is longer, so the video side is padded.
                    if (neAudioGroupCOM.Duration > neVideoGroupCOM.Duration)
                    {
                        // The video group's first vtrack is the composition that
                        // ToTimelineGroupCOM added, and its tracks are nested one level deeper
                        // than in the audio group.
                        INeTimelineComposition neVideoTrackCOM = neVideoGroupCOM.GetVTrack(0) as INeTimelineComposition;
                        // Pads inside the composition's first track when it has one. Otherwise a
                        // new track is created and put into the group itself.
                        if (neVideoTrackCOM.VTracksCount > 0)
                        {
                            INeTimelineTrack neDescTrackCOM = neVideoTrackCOM.GetVTrack(0) as INeTimelineTrack;
                            if (neDescTrackCOM != null)
                            {
                                INeTimelineTrack neTimelineTrackCOM = neDescTrackCOM;
                                // This source has only a timeline span and no media. For example,
                                // video 100 and audio 120 in engine time give a filler from 100 to
                                // 120.
                                NeTimelineSourceClass sourceCOM = new NeTimelineSourceClass
                                {
                                    TimelineTime = new REFERENCE_TIME_SPAN()
                                    {
                                        StartTime = neVideoGroupCOM.Duration,
                                        StopTime = neAudioGroupCOM.Duration
                                    }
                                };
                                neTimelineTrackCOM.AddSource(sourceCOM);
                            }
                        }
                        else
                        {
                            // With no existing track, the filler runs from 0 to the audio
                            // duration, so it covers the whole length of the video group.
                            NeTimelineTrack tempTrack = new NeTimelineTrackClass();
                            NeTimelineTrack neTimelineTrackCOM = tempTrack;
                            NeTimelineSourceClass sourceCOM = new NeTimelineSourceClass
                            {
                                TimelineTime = new REFERENCE_TIME_SPAN()
                                {
                                    StartTime = 0,
                                    StopTime = neAudioGroupCOM.Duration
                                }
                            };
                            neTimelineTrackCOM.AddSource(sourceCOM);

                            neVideoGroupCOM.AddVTrackBefore(tempTrack as INeTimelineVTrack, -1);
                        }
                    }
                    else if (neAudioGroupCOM.Duration < neVideoGroupCOM.Duration)
                    {
                        // The audio group holds its tracks directly, with no composition, so its
                        // first vtrack is cast straight to a track.
                        if (neAudioGroupCOM.VTracksCount > 0)
                        {
                            INeTimelineTrack neDescTrackCOM = neAudioGroupCOM.GetVTrack(0) as INeTimelineTrack;
                            if (neDescTrackCOM != null)
                            {
                                INeTimelineTrack neTimelineTrackCOM = neDescTrackCOM;
                                NeTimelineSourceClass sourceCOM = new NeTimelineSourceClass
                                {
                                    TimelineTime = new REFERENCE_TIME_SPAN()
                                    {
                                        StartTime = neAudioGroupCOM.Duration,
                                        StopTime = neVideoGroupCOM.Duration
                                    }
                                };
                                neTimelineTrackCOM.AddSource(sourceCOM);
                            }
                        }
                        else
                        {
                            // As on the video side, a fresh filler track is used when the audio
                            // group has no tracks, spanning 0 to the video duration.
                            NeTimelineTrack tempTrack = new NeTimelineTrackClass();
                            NeTimelineTrack neTimelineTrackCOM = tempTrack;
                            NeTimelineSourceClass sourceCOM = new NeTimelineSourceClass
                            {
                                TimelineTime = new REFERENCE_TIME_SPAN()
                                {
                                    StartTime = 0,
                                    StopTime = neVideoGroupCOM.Duration
                                }
                            };
                            neTimelineTrackCOM.AddSource(sourceCOM);

                            neAudioGroupCOM.AddVTrackBefore(tempTrack as INeTimelineVTrack, -1);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure in padding is logged. Unless the debug flag is set, the groups are
                // still added and returned unpadded.
                NVTrace.ExceptionOutput(e);
                if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                {
                    throw e;
                }
            }

            // Video is added before audio. The readers in this class pick groups by their Type, so
            // they do not depend on this order.
            neTimelineCOM.AddGroup(neVideoGroupCOM);
            neTimelineCOM.AddGroup(neAudioGroupCOM);

            return neTimelineCOM;
        }

        /// <summary>
        /// From NeTimeline to Timeline
        /// </summary>
        /// <param name="timeline"></param>
        /// <param name="neTimelineCOM"></param>
        public static void FromTimelineCOM(this Timeline timeline, NeTimeline neTimelineCOM)
        {
            // Null input on either side leaves the timeline untouched. Otherwise each group is
            // loaded into the matching track kinds according to its Type.
            if (timeline != null && neTimelineCOM != null)
            {
                for (int i = 0; i < neTimelineCOM.GroupsCount; i++)
                {
                    timeline.FromTimelineGroupCOM(neTimelineCOM.GetGroup(i));
                }

                // This runs once, after every group is loaded, so items from both the video and
                // the audio groups exist when the linkage information is built.
                TimelineExtensions.BuildItemsLinkageInformation(timeline);
            }
        }

        /// <summary>
        /// Save the nee document to file.
        /// </summary>
        /// <param name="neTimelineCOM"></param>
        /// <param name="fullName"></param>
        public static void ToXMLFile(this NeTimeline neTimelineCOM, string fullName)
        {
            // A null timeline writes nothing and raises no error.
            if (neTimelineCOM != null)
            {
                INeTLParser neTLParserCOM = null;
                try
                {
                    neTLParserCOM = new NeTLParserClass();
                    // The parser is created per call. The finally block releases its COM wrapper
                    // whether or not serialization throws.
                    neTLParserCOM.Timeline2XMLFile(neTimelineCOM, fullName);
                }
                finally
                {
                    if (neTLParserCOM != null)
                    {
                        // Marshal.ReleaseComObject decrements the runtime-callable wrapper's
                        // count. The IsComObject check avoids the ArgumentException it raises for
                        // non-COM objects.
                        if (Marshal.IsComObject(neTLParserCOM)) Marshal.ReleaseComObject(neTLParserCOM);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the timeline as a movie theme through the same parser pattern. An empty string
        /// fills the parser's fifth argument, and packageId is cast to uint without a check, so -1
        /// would become 4294967295.
        /// </summary>
        public static void ToMovieThemeFile(this NeTimeline neTimelineCOM, string foldlName, string themeName, string categoryName, double introDur, double outroDur, int packageId)
        {
            if (neTimelineCOM != null)
            {
                INeTLParser neTLParserCOM = null;
                try
                {
                    neTLParserCOM = new NeTLParserClass();
                    neTLParserCOM.Timeline2MovieThemeFile(neTimelineCOM, foldlName, themeName, categoryName, "", introDur, outroDur, (uint)packageId);
                }
                finally
                {
                    if (neTLParserCOM != null)
                    {
                        if (Marshal.IsComObject(neTLParserCOM)) Marshal.ReleaseComObject(neTLParserCOM);
                    }
                }
            }
        }

        public static string ToNeeXMLString(this NeTimeline neTimelineCOM)
        {
            // Returns an empty string, not null, when no timeline is given.
            string strRet = string.Empty;

            if (neTimelineCOM != null)
            {
                INeTLParser neTLParserCOM = null;
                try
                {
                    neTLParserCOM = new NeTLParserClass();
                    strRet = neTLParserCOM.Timeline2XMLString(neTimelineCOM);
                }
                finally
                {
                    if (neTLParserCOM != null)
                    {
                        if (Marshal.IsComObject(neTLParserCOM)) Marshal.ReleaseComObject(neTLParserCOM);
                    }
                }
            }

            return strRet;
        }

        public static void FromNeeXMLString(this NeTimeline neTimelineCOM, string neeXMLString)
        {
            // A null target or an empty string skips parsing, so the timeline keeps its current
            // content.
            if (neTimelineCOM != null && !string.IsNullOrEmpty(neeXMLString))
            {
                INeTLParser neTLParserCOM = null;
                try
                {
                    neTLParserCOM = new NeTLParserClass();
                    neTLParserCOM.XMLString2Timeline(neTimelineCOM, neeXMLString);
                }
                finally
                {
                    if (neTLParserCOM != null)
                    {
                        if (Marshal.IsComObject(neTLParserCOM)) Marshal.ReleaseComObject(neTLParserCOM);
                    }
                }
            }
        }

        /// <summary>
        /// Fills only the movie settings from a NEE XML string. It parses into a throwaway engine
        /// timeline, reads the formats with FromTimelineCOM, and releases the temporary in finally.
        /// </summary>
        public static void FromNeeXMLString(this MovieSetting movieSetting, string neeXMLString)
        {
            if (movieSetting != null && !string.IsNullOrEmpty(neeXMLString))
            {
                NeTimeline neTemp = null;
                try
                {
                    // The temporary has to exist before FromNeeXMLString, because that extension
                    // does nothing when its target is null.
                    neTemp = new NeTimelineClass();
                    neTemp.FromNeeXMLString(neeXMLString);
                    movieSetting.FromTimelineCOM(neTemp);
                }
                finally
                {
                    if (neTemp != null)
                    {
                        if (Marshal.IsComObject(neTemp)) Marshal.ReleaseComObject(neTemp);
                    }
                }
            }
        }

        /// <summary>
        /// Copies output settings from the engine groups into movieSetting. The video group
        /// supplies the sample format, resolution, frame rate and aspect ratio; the audio group
        /// supplies the sampling rate and channels. Other group types are ignored.
        /// </summary>
        public static void FromTimelineCOM(this MovieSetting movieSetting, NeTimeline neTimelineCOM)
        {
            if (movieSetting != null && neTimelineCOM != null)
            {
                for (int i = 0; i < neTimelineCOM.GroupsCount; i++)
                {
                    NeTimelineGroup neTimelineGroupCOM = neTimelineCOM.GetGroup(i);
                    if (neTimelineGroupCOM.Type == TLGroupType.TLGroupVideo)
                    {
                        TLVideoFormat neVideoFormat = neTimelineGroupCOM.OutputFormat.VideoFormat;
                        // The sample format is classified from the exact frame-duration value by
                        // ToVMDSampleFormat.
                        movieSetting.SampleFormat = neVideoFormat.FrameDuration.ToVMDSampleFormat();
                        movieSetting.Resolution = VMDResolution.FromInt(neVideoFormat.Width, neVideoFormat.Height);
                        // This inverts FrameDuration = TenMillion / rate from ToTLVideoFormat.
                        // That value was truncated to an integer, so the double passed to
                        // FromDouble can differ slightly from the original rate.
                        movieSetting.FrameRate = VMDFrameRate.FromDouble(VMDFrameRate.TenMillion / neVideoFormat.FrameDuration);
                        // The overscan variants map back to the plain ratios. Whether overscan was
                        // on is not carried into the setting.
                        if (neVideoFormat.AspectRatio == TLAspectRatio.TLAspectRatio4x3 || neVideoFormat.AspectRatio == TLAspectRatio.TLAspectRatio4x3_OverScan)
                        {
                            movieSetting.AspectRatio = VMDAspectRatio.From4x3();
                        }
                        else if (neVideoFormat.AspectRatio == TLAspectRatio.TLAspectRatio16x9 || neVideoFormat.AspectRatio == TLAspectRatio.TLAspectRatio16x9_0verScan)
                        {
                            movieSetting.AspectRatio = VMDAspectRatio.From16x9();
                        }
                        else if (neVideoFormat.AspectRatio == TLAspectRatio.TLAspectRatio9x16)
                        {
                            movieSetting.AspectRatio = VMDAspectRatio.From9x16();
                        }
                        else
                        {
                            // A custom ratio is rebuilt from the pixel size using double division,
                            // so a Height of 0 yields infinity rather than an exception.
                            movieSetting.AspectRatio = VMDAspectRatio.FromDouble((double)neVideoFormat.Width / neVideoFormat.Height);
                        }
                    }
                    else if (neTimelineGroupCOM.Type == TLGroupType.TLGroupAudio)
                    {
                        TLAudioFormat neAudioFormat = neTimelineGroupCOM.OutputFormat.AudioFormat;
                        // The channel enum is cast to int. This relies on its numeric value
                        // matching a channel count that VMDAudioChannel.FromInt accepts.
                        movieSetting.SamplingRate = VMDSamplingRate.FromInt(neAudioFormat.SamplesPerSecond);
                        movieSetting.AudioChannel = VMDAudioChannel.FromInt((int)neAudioFormat.Channels);
                    }
                }
                // Only an empty name is replaced. The default is the localized timeline name
                // followed by TitleCount + 1, so a TitleCount of 2 gives a name ending in 3.
                if (string.IsNullOrEmpty(movieSetting.MovieName))
                {
                    movieSetting.MovieName = string.Format("{0}{1}", SelleVan.NVResources.Strings.EditingUIDefaultTimelineName, (EditingSolution.Manager.TitleCount + 1));
                }
            }
        }
        /// <summary>
        /// Subtitles are included.
        /// </summary>
        public static string ToNeeXMLString(this Timeline timeline, SyncType type)
        {
            return ToNeeXMLString(timeline, type, true);
        }

        public static string ToNeeXMLString(this Timeline timeline, SyncType type, bool includeSubtitles, bool allowBlankSubtitleTrack = true)
        {
            // Uses the Large preview size, which matters only for Preview conversions. The call
            // still overwrites g_previewSize for later preview work.
            return ToTimelineCOM(timeline, type, PreviewSize.Large, includeSubtitles, allowBlankSubtitleTrack).ToNeeXMLString();
        }
        /// <summary>
        /// Counts non-null items and returns true on reaching the second one. A track with exactly
        /// one non-null item therefore returns false, and null entries are skipped.
        /// </summary>
        public static bool HasMainVideoItem(this Timeline timeline)
        {
            int cnt = 0;
            foreach (var item in timeline.AllMainVideoTrackItems)
            {
                if (item != null)
                {
                    if (cnt > 0)
                    {
                        return true;
                    }
                    else
                    {
                        cnt++;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true on the first non-null item in AllTrackOtherItems, and false for an empty or
        /// all-null sequence.
        /// </summary>
        public static bool HasOtherItems(this Timeline timeline)
        {
            foreach (var item in timeline.AllTrackOtherItems)
            {
                if (item != null)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Includes subtitles in every selection timeline produced.
        /// </summary>
        public static void CreateSelectedNeeXMLString(this Timeline timeline, SyncType type, ref List<SelectedTimeline> result)
        {
            CreateSelectedNeeXMLString(timeline, type, ref result, true);
        }

        /// <summary>
        /// Splits the main video track into selections and produces one engine timeline per
        /// selection, appending its XML and duration to result, which is not cleared first. Each
        /// selection is a lone video item, or a video item together with its linked item when that
        /// linked item sits on the main video track's audio track.
        /// </summary>
        public static void CreateSelectedNeeXMLString(this Timeline timeline, SyncType type, ref List<SelectedTimeline> result, bool includeSubtitles)
        {
            // Records the ids already taken, so an item is never placed in two selections.
            List<ItemId> addedIds = new List<ItemId>();
            // Candidate selections are collected first, then sorted, then converted.
            List<SelectItems> temp = new List<SelectItems>();
            // Walks the items from last to first. The order of the final output is decided by the
            // Sort below, not by this loop.
            for (int i = timeline.MainVideoTrack.Items.Count - 1; i >= 0; --i)
            {
                SourceItem curItem = timeline.MainVideoTrack.Items[i] as SourceItem;
                // Only video assets start a selection. Image, text, placeholder and other items on
                // the main track are skipped.
                if (curItem != null && curItem.AssetType == AssetType.Video && !addedIds.Contains(curItem.ItemID))
                {
                    // A linked video item always forms a selection, even when its GroupID is set.
                    if (curItem.LinkedItem != null)
                    {
                        SelectItems tempSelectItems = new SelectItems();
                        // FindParent<Track> on the linked item identifies the track it lives on.
                        var track = curItem.LinkedItem.FindParent<Track>();
                        tempSelectItems.StartOffset = curItem.StartTime;
                        tempSelectItems.ItemIds.Add(curItem.ItemID);
                        addedIds.Add(curItem.ItemID);
                        // The linked item is joined only when it is on the main video track's
                        // attached audio track. Otherwise the video item is exported alone.
                        if (track == timeline.MainVideoTrack.AudioTrack)
                        {
                            // The selection starts at the earlier of the two items. For example,
                            // video at 50 and its audio at 40 give StartOffset 40, so the audio
                            // exports at 0 and the video at 10.
                            tempSelectItems.StartOffset = Math.Min(tempSelectItems.StartOffset, curItem.LinkedItem.StartTime);
                            tempSelectItems.ItemIds.Add(curItem.LinkedItem.ItemID);
                            addedIds.Add(curItem.LinkedItem.ItemID);
                        }

                        // The selection is recorded here and converted only after sorting.
                        temp.Add(tempSelectItems);
                    }
                    else if (curItem.GroupID == Guid.Empty)
                    {
                        // An unlinked item with an empty GroupID forms a selection on its own.
                        // Grouped, unlinked items fall to the else branch and produce nothing.
                        SelectItems tempSelectItems = new SelectItems();
                        tempSelectItems.StartOffset = curItem.StartTime;
                        tempSelectItems.ItemIds.Add(curItem.ItemID);
                        addedIds.Add(curItem.ItemID);

                        temp.Add(tempSelectItems);
                    }
                    else
                        continue;
                }
            }
            // SelectItems provides its own ordering for this sort.
            temp.Sort();
            foreach (var ss in temp)
            {
                // The static selection must be set before ToTimelineCOM, because every track and
                // source converter reads it during the call.
                g_selectItems = ss;
                // This is a full timeline build, but with the selection active only the listed
                // items survive. Their times are shifted by StartOffset.
                NeTimeline neTimelineCOM = timeline.ToTimelineCOM(type, PreviewSize.Large, includeSubtitles);
                SelectedTimeline tempSelectedTimeline = new SelectedTimeline();
                // The XML string is serialized from the engine timeline just built.
                tempSelectedTimeline.NeeStream = neTimelineCOM.ToNeeXMLString();
                // The duration is read from the engine timeline, so it reflects the shifted and
                // filtered content, including any padding added by ToTimelineCOM.
                tempSelectedTimeline.Duration = neTimelineCOM.Duration;
                result.Add(tempSelectedTimeline);
                // Cleared after each selection, so later whole-timeline conversions are no longer
                // filtered.
                g_selectItems = null;
            }
        }
        #region private
        // Convert Timeline to NeTimelineGroup
        internal static NeTimelineGroup ToTimelineGroupCOM(this Timeline timeline, bool isVideoGroup, SyncType type, bool includeSubtitles = true, bool allowBlankSubtitleTrack=true)
        {
            // Builds one engine group: video, with a single composition that holds effects, video
            // tracks and subtitle tracks, or audio, with tracks added directly to the group. On an
            // exception the partly filled group is still returned.
            NeTimelineGroup group = new NeTimelineGroupClass();

            try
            {
                // The output format comes from the timeline's settings. For the video group it is
                // rescaled when type is Preview.
                if (isVideoGroup)
                {
                    group.Type = TLGroupType.TLGroupVideo;
                    // ToTLVideoFormat reads g_previewSize, so ToTimelineCOM must have set it
                    // first.
                    group.OutputFormat = new TLOutputFormat()
                    {
                        Type = TLGroupType.TLGroupVideo,
                        VideoFormat = timeline.MySetting.ToTLVideoFormat(type)
                    };
                }
                else
                {
                    group.Type = TLGroupType.TLGroupAudio;
                    // Audio output uses the settings' channels and rate, with a fixed 32 bits per
                    // sample.
                    group.OutputFormat = new TLOutputFormat()
                    {
                        Type = TLGroupType.TLGroupAudio,
                        AudioFormat = timeline.MySetting.ToTLAudioFormat()
                    };
                }

                // The audio group's tracks go straight into the group, via this composition view
                // of it. The video branch replaces the reference with a new composition.
                NeTimelineComposition neVTrackCOM = (NeTimelineComposition)group;
                if (isVideoGroup)
                {
                    // Add effects if exist.
                    neVTrackCOM = new NeTimelineCompositionClass();
                    // Timeline effects are taken only from the first track, and only when that
                    // track is an EffectTrack that is visible and has visible items.
                    EffectTrack effectTrack = timeline.Tracks[0] as EffectTrack;
                    if (effectTrack != null && effectTrack.IsVisible && effectTrack.IsItemsVisible)
                    {
                        foreach (VisualItem item in effectTrack.Items)
                        {
                            EffectItem effectItem = item as EffectItem;
                            // Whole-timeline effects are left out of selection timelines, because
                            // g_selectItems must be null for them to be exported.
                            if (effectItem != null && effectItem.IsVisible && g_selectItems == null)
                            {
                                neVTrackCOM.AddEffectCOM(effectItem.ToEffectCOM(type));
                            }
                        }
                    }
                }

                // True only for the video group when some visible VideoTrack with visible items
                // holds at least one item. It decides whether blank subtitle tracks may be emitted
                // when subtitles are excluded.
                var containVideoItemInVideoTrack=isVideoGroup && timeline.Tracks.OfType<VideoTrack>().Any(t => t.IsVisible && t.IsItemsVisible && t.Items.Count > 0);
                // Tracks are visited from the last index to the first, so higher-index tracks are
                // handed to the composition first.
                for (int i = timeline.Tracks.Count - 1; i >= 0; i--)
                {
                    if (isVideoGroup)
                    {
                        // A track can match more than one of the type checks below, and each
                        // matching check adds its own conversion.
                        VideoTrack videoTrack = timeline.Tracks[i] as VideoTrack;
                        if (videoTrack != null && videoTrack.IsVisible && videoTrack.IsItemsVisible)
                        {
                            // Hidden tracks and tracks with hidden items are skipped. The
                            // composition's AddTrackCOM also drops tracks that end up with no
                            // sources.
                            neVTrackCOM.AddTrackCOM(videoTrack.ToTrackCOM(type) as INeTimelineTrack);
                        }

                        // The same IsVisible and IsItemsVisible conditions apply to subtitle
                        // tracks.
                        SubtitleTrack subtitleTrack = timeline.Tracks[i] as SubtitleTrack;
                        if (subtitleTrack != null && subtitleTrack.IsVisible && subtitleTrack.IsItemsVisible)
                        {
                            // When subtitles are excluded, a blank track is sent instead, but only
                            // if no visible video track has items and the caller allows it.
                            if (includeSubtitles)
                            {
                                neVTrackCOM.AddTrackCOM(subtitleTrack.ToTrackCOM(type) as INeTimelineTrack);
                            }
                            else if(!containVideoItemInVideoTrack & allowBlankSubtitleTrack)
                            {
                                // & evaluates both sides, which gives the same result as && here
                                // for two booleans.
                                neVTrackCOM.AddTrackCOM(subtitleTrack.ToBlankTrackCOM(type) as INeTimelineTrack);
                            }
                        }
                    }
                    else
                    {
                        // Stand-alone audio tracks come first at each index, then the audio track
                        // attached to a video track.
                        AudioTrack audioTrack = timeline.Tracks[i] as AudioTrack;
                        if (audioTrack != null && audioTrack.IsVisible && audioTrack.IsItemsVisible)
                        {
                            neVTrackCOM.AddTrackCOM(audioTrack.ToTrackCOM(type) as INeTimelineTrack);
                        }
                        VideoTrack videoTrack = timeline.Tracks[i] as VideoTrack;
                        // A video track's attached audio follows its own visibility flags,
                        // separately from the video track's.
                        if (videoTrack != null && videoTrack.AudioTrack != null && videoTrack.AudioTrack.IsVisible
                            && videoTrack.AudioTrack.IsItemsVisible)
                        {
                            neVTrackCOM.AddTrackCOM(videoTrack.AudioTrack.ToTrackCOM(type) as INeTimelineTrack);
                        }
                    }
                }

                // The composition is attached to the group even when it ended up empty.
                if (isVideoGroup)
                {
                    // Add video tracks to the group.
                    group.AddTrackCOM(neVTrackCOM as INeTimelineVTrack);
                }
            }
            catch (Exception e)
            {
                // Unless the debug flag is set, a failure is logged and the group returned may
                // lack some tracks or even its output format.
                NVTrace.ExceptionOutput(e);
                if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                {
                    throw e;
                }
            }
            return group;
        }


        // Convert NeTimelineGroup to Timeline
        internal static void FromTimelineGroupCOM(this Timeline timeline, NeTimelineGroup neTimelineGroupCOM)
        {
            // Loads one engine group into the timeline by group type. Each engine track fills an
            // empty model track, and video effects found on each top-level vtrack go to the
            // timeline's effect track. Audio effects at that level are not read.
            try
            {
                // Null arguments make this a no-op.
                if (timeline != null && neTimelineGroupCOM != null)
                {
                    if (neTimelineGroupCOM.Type == TLGroupType.TLGroupVideo)
                    {
                        // A vtrack may be a composition that holds tracks, as written by
                        // ToTimelineGroupCOM, or a plain track.
                        for (int vtrackIndex = 0; vtrackIndex < neTimelineGroupCOM.VTracksCount; vtrackIndex++)
                        {
                            INeTimelineVTrack neDescVTrackCOM = neTimelineGroupCOM.GetVTrack(vtrackIndex);
                            if (neDescVTrackCOM != null)
                            {
                                // Composition case: each nested track is loaded in order.
                                INeTimelineComposition neVTrackCOM = neDescVTrackCOM as INeTimelineComposition;
                                if (neVTrackCOM != null)
                                {
                                    for (int trackIndex = 0; trackIndex < neVTrackCOM.VTracksCount; trackIndex++)
                                    {
                                        // The as cast yields null for nested vtracks that are not
                                        // tracks, and those are skipped.
                                        NeTimelineTrack neTrackCOM = neVTrackCOM.GetVTrack(trackIndex) as NeTimelineTrack;
                                        if (neTrackCOM != null)
                                        {
                                            // GetEmptyVideoTrack supplies the model track to load
                                            // into, so each engine track lands in its own model
                                            // track.
                                            timeline.GetEmptyVideoTrack().FromTrackCOM(neTrackCOM);
                                        }
                                    }
                                }
                                else
                                {
                                    // Plain-track case, as produced when padding inserts a track
                                    // directly into the group.
                                    NeTimelineTrack neTrackCOM = neDescVTrackCOM as NeTimelineTrack;
                                    if (neTrackCOM != null)
                                    {
                                        timeline.GetEmptyVideoTrack().FromTrackCOM(neTrackCOM);
                                    }
                                }

                                // And then load video effect candidately.
                                timeline.EffectTrack.FromEffectableCOM(neDescVTrackCOM as INeEffectable);
                            }
                        }
                    }
                    else if (neTimelineGroupCOM.Type == TLGroupType.TLGroupAudio)
                    {
                        // Audio tracks come in the same two shapes as video tracks.
                        for (int vtrackIndex = 0; vtrackIndex < neTimelineGroupCOM.VTracksCount; vtrackIndex++)
                        {
                            INeTimelineVTrack neDescVTrackCOM = neTimelineGroupCOM.GetVTrack(vtrackIndex);
                            if (neDescVTrackCOM != null)
                            {
                                // A composition here is read the same way as on the video side.
                                INeTimelineComposition neVTrackCOM = neDescVTrackCOM as INeTimelineComposition;
                                if (neVTrackCOM != null)
                                {
                                    for (int trackIndex = 0; trackIndex < neVTrackCOM.VTracksCount; trackIndex++)
                                    {
                                        NeTimelineTrack neTrackCOM = neVTrackCOM.GetVTrack(trackIndex) as NeTimelineTrack;
                                        if (neTrackCOM != null)
                                        {
                                            // The first music track fills MusicTrack, but only
                                            // while MusicTrack is still empty (Duration 0). Later
                                            // music tracks go to ordinary audio tracks.
                                            if (timeline.MusicTrack.Duration == 0 && neTrackCOM.IsMusicTrack())
                                            {
                                                timeline.MusicTrack.FromTrackCOM(neTrackCOM);
                                            }
                                            else
                                            {
                                                // The nested track's index chooses the target audio
                                                // track.
                                                timeline.GetEmptyAudioTrackByIndex(trackIndex).FromTrackCOM(neTrackCOM);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A top-level plain track is read directly.
                                    NeTimelineTrack neTrackCOM = neDescVTrackCOM as NeTimelineTrack;
                                    if (neTrackCOM != null)
                                    {
                                        if (timeline.MusicTrack.Duration == 0 && neTrackCOM.IsMusicTrack())
                                        {
                                            timeline.MusicTrack.FromTrackCOM(neTrackCOM);
                                        }
                                        else
                                        {
                                            // For a top-level plain track, the vtrack index
                                            // chooses the target audio track.
                                            timeline.GetEmptyAudioTrackByIndex(vtrackIndex).FromTrackCOM(neTrackCOM);
                                        }
                                    }
                                }
                            }

                            // Ignore audio effect candidately.
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Unless the debug flag is set, tracks loaded before a failure stay in the
                // timeline.
                NVTrace.ExceptionOutput(e);
                if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Builds the nested video group for a composite item. Each NestedItemsMap entry becomes
        /// one engine track, and the group's media span comes from the composite's offsets and
        /// zoom. While each nested item converts, g_compositeItem is true, so ToSourceCOM uses
        /// placeholder-relative timing.
        /// </summary>
        public static NeTimelineGroupContent ToTimelineGroupContentCOM(this CompositeItem compositeItem, SyncType type)
        {
            // The content object is returned even for a null composite, just without a group or
            // media time.
            NeTimelineGroupContent neGroupContentCOM = new NeTimelineGroupContentClass();
            if (compositeItem != null)
            {
                NeTimelineGroup neVideoGroupCOM = new NeTimelineGroupClass();
                neVideoGroupCOM.Type = TLGroupType.TLGroupVideo;
                // The composite format can differ from the project format in resolution cap,
                // aspect ratio and color space. FindParent<Timeline> must find a timeline here.
                neVideoGroupCOM.OutputFormat = new TLOutputFormat()
                {
                    Type = TLGroupType.TLGroupVideo,
                    VideoFormat = compositeItem.FindParent<Timeline>().MySetting.ToCompositeTLVideoFormat(type, compositeItem)
                };

                // Each map entry is converted independently into its own track.
                foreach (var kv in compositeItem.NestedItemsMap)
                {
                    // tempTrack and neTrackCOM refer to the same object. One name is used to add
                    // sources, the other to insert the track as a vtrack.
                    NeTimelineTrack tempTrack = new NeTimelineTrackClass();
                    NeTimelineTrack neTrackCOM = tempTrack;

                    foreach (VisualItem item in kv.Value)
                    {
                        // Set per item and reset after it, so only sources built inside this loop
                        // see composite mode.
                        g_compositeItem = true;
                        // Records the current placeholder offset under the item's id the first
                        // time the id is seen. An id already present keeps its first recorded
                        // value, and entries stay in the dictionary after this call.
                        if (!g_placeHoderStartTime.ContainsKey(item.ItemID))
                        {
                            g_placeHoderStartTime.Add(item.ItemID, g_curPlaceHoderStartTime);
                        }

                        NeTimelineSource neSourceCOM;

                        // The type checks dispatch to the most specific ToSourceCOM. A null
                        // result, for example an item outside the marks, adds nothing.
                        if (item is VideoItem)
                        {
                            neSourceCOM = (item as VideoItem).ToSourceCOM(type);
                            if (neSourceCOM != null)
                            {
                                neTrackCOM.AddSource(neSourceCOM);
                            }
                        }
                        else if (item is AudioItem)
                        {
                            // Nested audio items are skipped, and the composite flag is reset
                            // before moving on.
                            g_compositeItem = false;
                            continue;
                        }
                        else if (item is ImageItem)
                        {
                            neSourceCOM = (item as ImageItem).ToSourceCOM(type);
                            if (neSourceCOM != null)
                            {
                                neTrackCOM.AddSource(neSourceCOM);
                            }
                        }
                        else if (item is TextItem)
                        {
                            neSourceCOM = (item as TextItem).ToSourceCOM(type);
                            if (neSourceCOM != null)
                            {
                                neTrackCOM.AddSource(neSourceCOM);
                            }
                        }
                        else if (item is PlaceholderItem)
                        {
                            neSourceCOM = (item as PlaceholderItem).ToSourceCOM(type);
                            if (neSourceCOM != null)
                            {
                                neTrackCOM.AddSource(neSourceCOM);
                            }
                        }
                        else if (item is CompositeItem)
                        {
                            neSourceCOM = (item as CompositeItem).ToSourceCOM(type);
                            if (neSourceCOM != null)
                            {
                                neTrackCOM.AddSource(neSourceCOM);
                            }
                        }
                        else
                        {
                            // An unsupported nested type throws. Nothing here catches it, so it
                            // reaches the caller's catch, and g_compositeItem is left true at that
                            // point.
                            throw new NotImplementedException("Please implement this function to avoid such exception!");
                        }

                        // A visible fade-out becomes a separate source that covers only the
                        // transition's span. VideoTrack.FromTrackCOM recognises that layout on
                        // load.
                        if (item is SourceItem && (item as SourceItem).FadeOutTransition != null
                            && (item as SourceItem).FadeOutTransition.IsVisible)
                        {
                            // A null transition, returned when it lies outside the marks, adds
                            // nothing.
                            NeTimelineTransition neTransitionCOM = (item as SourceItem).FadeOutTransition.ToTransitionCOM(type);
                            if (neTransitionCOM != null)
                            {
                                // The span is copied from the transition, so the carrier source
                                // starts and ends exactly with it.
                                NeTimelineSource sourceCOM = new NeTimelineSourceClass
                                {
                                    TimelineTime = new REFERENCE_TIME_SPAN()
                                    {
                                        StartTime = neTransitionCOM.TimelineTime.StartTime,
                                        StopTime = neTransitionCOM.TimelineTime.StopTime
                                    }
                                };
                                sourceCOM.AddTransitionCOM(neTransitionCOM);
                                neTrackCOM.AddSource(sourceCOM);
                            }
                        }
                        // Reset after each supported item.
                        g_compositeItem = false;
                    }

                    // Tracks with no sources are not added to the nested group.
                    if (neTrackCOM.SourcesCount > 0)
                    {
                        neVideoGroupCOM.AddVTrackBefore((INeTimelineVTrack)tempTrack, -1);
                    }
                }

                // The media span starts at the composite's LeftOffset and runs for its Duration in
                // model units.
                long videoLeftOffset = compositeItem.LeftOffset;
                long videoDuration = compositeItem.Duration;
                // In a whole-timeline export, mark-in/out trimming is applied to the span.
                // Selection exports keep the full span.
                if (type == SyncType.Export && g_selectItems == null)
                {
                    // Both values are passed by ref, so the helper can narrow them to the marks.
                    ItemHelper.HandleMediaTimeMarkInMarkOut(compositeItem, ref videoLeftOffset, ref videoDuration);
                }
                // Both ends are divided by ZoomRatio after conversion. For example, a converted
                // start of 800 with ZoomRatio 2 becomes 400, and a ratio of 0 would make the
                // double infinite before the cast.
                neGroupContentCOM.MediaTime = new REFERENCE_TIME_SPAN()
                {
                    StartTime = (long)(videoLeftOffset.ToMediaDuration(compositeItem.FrameRate) / compositeItem.ZoomRatio),
                    StopTime = (long)((videoLeftOffset + videoDuration).ToMediaDuration(compositeItem.FrameRate) / compositeItem.ZoomRatio)
                };
                // The group is attached only after it is fully built.
                neGroupContentCOM.TimelineGroup = neVideoGroupCOM;
            }
            return neGroupContentCOM;
        }

        /// <summary>
        /// Wraps a single source item in its own video group, using the project's output format
        /// rather than the composite format. It is otherwise the same single-track build as the
        /// composite overload.
        /// </summary>
        public static NeTimelineGroupContent ToTimelineGroupContentCOM(this SourceItem sourceItem, SyncType type)
        {
            NeTimelineGroupContent neGroupContentCOM = new NeTimelineGroupContentClass();
            if (sourceItem != null)
            {
                // The group uses the project's format: ToTLVideoFormat, with no cap and no
                // composite aspect ratio.
                NeTimelineGroup neVideoGroupCOM = new NeTimelineGroupClass();
                neVideoGroupCOM.Type = TLGroupType.TLGroupVideo;
                // FindParent<Timeline> must find a timeline for the output format to be built.
                neVideoGroupCOM.OutputFormat = new TLOutputFormat()
                {
                    Type = TLGroupType.TLGroupVideo,
                    VideoFormat = sourceItem.FindParent<Timeline>().MySetting.ToTLVideoFormat(type)
                };

                // Marks composite mode for this one item, so ToSourceCOM reads its placeholder
                // offset from g_placeHoderStartTime. That entry is not added here, so in an export
                // with marks the item must already have been recorded.
                g_compositeItem = true;

                NeTimelineTrack tempTrack = new NeTimelineTrackClass();
                NeTimelineTrack neTrackCOM = tempTrack;
                SourceItem item = sourceItem;
                NeTimelineSource neSourceCOM;

                // AudioItem and SceneItem have no branch here, so they fall to the throw.
                if (item is VideoItem)
                {
                    neSourceCOM = (item as VideoItem).ToSourceCOM(type);
                }
                else if (item is ImageItem)
                {
                    neSourceCOM = (item as ImageItem).ToSourceCOM(type);
                }
                else if (item is TextItem)
                {
                    neSourceCOM = (item as TextItem).ToSourceCOM(type);
                }
                else if (item is PlaceholderItem)
                {
                    neSourceCOM = (item as PlaceholderItem).ToSourceCOM(type);
                }
                else if (item is CompositeItem)
                {
                    neSourceCOM = (item as CompositeItem).ToSourceCOM(type);
                }
                else
                {
                    // This throw leaves g_compositeItem true, and it escapes to the caller because
                    // there is no catch in this method.
                    throw new NotImplementedException("Please implement this function to avoid such exception!");
                }
                // The item's source is added only when conversion produced one.
                if (neSourceCOM != null)
                {
                    neTrackCOM.AddSource(neSourceCOM);
                }
                // A visible fade-out is written as a transition-only carrier source, as in the
                // composite overload.
                if (item != null && item.FadeOutTransition != null
                    && item.FadeOutTransition.IsVisible)
                {
                    NeTimelineTransition neTransitionCOM = item.FadeOutTransition.ToTransitionCOM(type);
                    if (neTransitionCOM != null)
                    {
                        NeTimelineSource sourceCOM = new NeTimelineSourceClass
                        {
                            TimelineTime = new REFERENCE_TIME_SPAN()
                            {
                                StartTime = neTransitionCOM.TimelineTime.StartTime,
                                StopTime = neTransitionCOM.TimelineTime.StopTime
                            }
                        };
                        sourceCOM.AddTransitionCOM(neTransitionCOM);
                        neTrackCOM.AddSource(sourceCOM);
                    }
                }

                // Reset before the group is finished. Unlike the composite overload, it is reset
                // once for the single item.
                g_compositeItem = false;

                // Tracks with no sources are not added.
                if (neTrackCOM.SourcesCount > 0)
                {
                    neVideoGroupCOM.AddVTrackBefore((INeTimelineVTrack)tempTrack, -1);
                }

                // Media time is computed as in the composite overload: LeftOffset plus Duration,
                // trimmed for export, converted, then divided by ZoomRatio.
                long videoLeftOffset = sourceItem.LeftOffset;
                long videoDuration = sourceItem.Duration;
                // Selection exports skip mark-in/out trimming.
                if (type == SyncType.Export && g_selectItems == null)
                {
                    ItemHelper.HandleMediaTimeMarkInMarkOut(sourceItem, ref videoLeftOffset, ref videoDuration);
                }
                // Dividing by ZoomRatio maps model time onto the zoomed media.
                neGroupContentCOM.MediaTime = new REFERENCE_TIME_SPAN()
                {
                    StartTime = (long)(videoLeftOffset.ToMediaDuration(sourceItem.FrameRate) / sourceItem.ZoomRatio),
                    StopTime = (long)((videoLeftOffset + videoDuration).ToMediaDuration(sourceItem.FrameRate) / sourceItem.ZoomRatio)
                };

                neGroupContentCOM.TimelineGroup = neVideoGroupCOM;
            }
            return neGroupContentCOM;
        }
        #endregion

        #region MovieSetting TL2
        /// <summary>
        /// Convert the HardAspectRatio to TLAspectRatio.
        /// </summary>
        /// <param name="aspectRatio"></param>
        /// <returns></returns>
        internal static TLAspectRatio ToTLAspectRatio(this VMDAspectRatio aspectRatio, bool hasOverscan)
        {
            // Overscan is encoded only for 4:3 and 16:9. The 2:1, 9:16 and custom results ignore
            // hasOverscan.
            TLAspectRatio result;
            // Checks run in this order, so a ratio reporting more than one Is flag gets the first
            // match.
            if (aspectRatio.Is4x3)
            {
                result = hasOverscan ? TLAspectRatio.TLAspectRatio4x3_OverScan : TLAspectRatio.TLAspectRatio4x3;
            }
            else if (aspectRatio.Is16x9)
            {
                result = hasOverscan ? TLAspectRatio.TLAspectRatio16x9_0verScan : TLAspectRatio.TLAspectRatio16x9;
            }
            else if (aspectRatio.Is2x1)
            {
                // 2:1 has no overscan variant.
                result = TLAspectRatio.TLAspectRatio2x1;
            }
            else if (aspectRatio.Is9x16)
            {
                result = TLAspectRatio.TLAspectRatio9x16;
            }
            else
            {
                // Any other ratio becomes Custom, which the readers in this class resolve from the
                // pixel size.
                result = TLAspectRatio.TLAspectRatioCustom;
            }

            return result;
        }

        /// <summary>
        /// Convert HardAudioChannel TLAudioChannels.
        /// </summary>
        /// <param name="audioChannel"></param>
        /// <returns></returns>
        internal static TLAudioChannels ToTLAudioChannels(this VMDAudioChannel audioChannel)
        {
            // Maps a channel count to the engine's layout enum.
            TLAudioChannels result;
            // Example: 4 or 8 channels fall to default and become stereo, while 5 and 6 both
            // become 5.1.
            switch (audioChannel.NumOfChannel)
            {
                case 1:
                    result = TLAudioChannels.Mono_1_0;
                    break;
                case 2:
                    result = TLAudioChannels.Stereo_2_0;
                    break;
                // 5 and 6 channels share the 5.1 layout.
                case 5:
                case 6:
                    result = TLAudioChannels.Surround_5_1;
                    break;
                case 7:
                    result = TLAudioChannels.Surround_6_1;
                    break;
                // Any unlisted count, including 0, exports as stereo.
                default:
                    result = TLAudioChannels.Stereo_2_0;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Convert VMDSetting TLVideoFormat.
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        internal static TLVideoFormat ToTLVideoFormat(this IMovieSetting setting, SyncType type)
        {
            // A null setting returns a default-constructed format with zero fields.
            TLVideoFormat result = new TLVideoFormat();
            // The format is built from the project settings and rescaled only in Preview.
            if (setting != null)
            {
                // The color space is always the PAL YCbCr value for top-level output. Only
                // composites can switch it, in ToCompositeTLVideoFormat.
                result.Color = TLColorSpace.TLColorSpace_YCbrCb_PAL;
                result.Width = setting.Resolution.Width;
                result.Height = setting.Resolution.Height;
                // Frame duration is TenMillion divided by the frame rate, truncated to Int64.
                // FromTimelineCOM(MovieSetting) inverts it.
                result.FrameDuration = (Int64)(VMDFrameRate.TenMillion / setting.FrameRate.DoubleValue);
                // Overscan is decided from the resolution against the aspect ratio, then folded
                // into the enum.
                result.AspectRatio = setting.AspectRatio.ToTLAspectRatio(setting.Resolution.HasOverScan(setting.AspectRatio));

                // Only Preview rescales. Export and MovieWizard keep the project's full
                // resolution.
                if (type == SyncType.Preview)
                {
                    result = ConvertPreviewFormat(result);
                }
            }
            return result;
        }

        /// <summary>
        /// On the basis of the above method - ToTLVideoFormat, this method deal with some special case:
        /// image items that will applied:linear transformation(pan&amp;scan), flylines effect,  3D effect, 
        /// They will get weaker definition after applying effects, We need keep the raw definition. 
        /// Scenario({imageWidth,imageHeight}=>ProjectResolution:{tlvideoWidth,tlvidepHeight}.):
        /// 1. {720,480}=>480P({720,480})      (does not change)   
        /// 2. {720,480}=>540P({960,540})      ({720,432})
        /// 3. {720,480}=>720P({1280,720})     (does not change)   larger than 1080p we should change it.
        /// 4. {720,480}=>1080P({1920,1080})   ({1920,864})
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        internal static TLVideoFormat ToCompositeTLVideoFormat(this IMovieSetting setting, SyncType type,CompositeItem compositeItem)
        {
            // Builds a composite's nested format in four steps: start from the project format, cap
            // the resolution, apply the composite's own aspect ratio, then rescale for preview
            // with the shared preview size.
            TLVideoFormat result = new TLVideoFormat();
            if (setting != null)
            {
                // UseAlphaColorSpace switches the composite to the VGA YCrCb space. Otherwise it
                // uses the same PAL space as top-level output.
                result.Color = compositeItem.UseAlphaColorSpace ? TLColorSpace.TLColorSpace_YCrCb_VGA : TLColorSpace.TLColorSpace_YCbrCb_PAL;
                result.Width = setting.Resolution.Width;
                result.Height = setting.Resolution.Height;
                result.FrameDuration = (Int64)(VMDFrameRate.TenMillion / setting.FrameRate.DoubleValue);
                result.AspectRatio = setting.AspectRatio.ToTLAspectRatio(setting.Resolution.HasOverScan(setting.AspectRatio));
                // HD
                VMDResolution customResolution = VMDResolution.FromInt(result.Width, result.Height);
                // VMDResolution's comparison operator decides what counts as larger than
                // 1920x1080.
                VMDResolution maxResolution = VMDResolution.FromInt(1920, 1080);
                // When larger, the width is fixed at 1920 and the height scaled to keep the
                // proportion. For example, 3840x2160 becomes 1920 x (int)(1920 * 2160 / 3840) =
                // 1080.
                if (customResolution > maxResolution)
                {
                    int newResolutionWidth = 1920;
                    // Double arithmetic, truncated by the cast. For example, 2560x1600 gives 1920
                    // x 1200.
                    int newResolutionHeight = (int)((double)newResolutionWidth * result.Height / result.Width);
                    result.Width = newResolutionWidth;
                    result.Height = newResolutionHeight;
                }
                // When the given aspectratio is different with project aspect-ratio,splitscreen reset resolution&aspect-ratio.
                if (compositeItem.AspectRatio > 0 && !DoubleUtilities.AreClose(setting.AspectRatio.DoubleValue, compositeItem.AspectRatio))
                {
                    // Runs only when the composite has a positive ratio that differs from the
                    // project's ratio, as judged by DoubleUtilities.AreClose.
                    VMDAspectRatio newAspectRatio = VMDAspectRatio.FromDouble(compositeItem.AspectRatio);
                    int newWidth = result.Width;
                    // The width is kept and the height derived. For example, width 1920 with ratio
                    // 1.0 gives 1920 high, and with ratio 2.0 gives 960.
                    int newHeight = (int)(newWidth / compositeItem.AspectRatio);
                    result.Height = newHeight;
                    // Overscan is re-evaluated against the new pixel size, so the enum matches the
                    // reshaped frame.
                    result.AspectRatio = newAspectRatio.ToTLAspectRatio(VMDResolution.FromInt(newWidth, newHeight).HasOverScan(newAspectRatio));
                }

                // The preview rescale comes last, so it sees the capped and reshaped dimensions.
                if (type == SyncType.Preview)
                {
                    // Uses the static preview size set by the last ToTimelineCOM, not a parameter.
                    result = ConvertCompositeTLPreviewFormat(result, NeeExtensions.g_previewSize);
                }
            }

            return result;
        }
        #endregion

        #region VMDSetting TL2
        /// <summary>
        /// Convert VMDSetting TLAudioFormat.
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        internal static TLAudioFormat ToTLAudioFormat(this IMovieSetting setting)
        {
            // A null setting returns a default format with zero fields.
            TLAudioFormat result = new TLAudioFormat();
            if (setting != null)
            {
                result.Channels = setting.AudioChannel.ToTLAudioChannels();
                // Bits per sample is always 32, whatever the project settings hold.
                result.BitsPerSample = 32;
                // The sampling rate is copied unchanged from the settings.
                result.SamplesPerSecond = setting.SamplingRate.Value;
            }
            return result;
        }
        #endregion
        #region SampleFormat
        /// <summary>
        /// Classifies an exact frame duration as NTSC, PAL or custom. Only the listed values match,
        /// so a duration off by one unit becomes custom.
        /// </summary>
        internal static VMDSampleFormat ToVMDSampleFormat(this long frameDuration)
        {
            // Custom is the fallback for every value not listed below.
            VMDSampleFormat result = VMDSampleFormat.FromCUSTOM();
            // Exact equality is required. Rounding elsewhere that shifts a value by one unit
            // changes the result to custom.
            if (frameDuration == 166833 || frameDuration == 333667 || frameDuration == 417083 || frameDuration == 417188)
            {
                result = VMDSampleFormat.FromNTSC();
            }
            else if (frameDuration == 200000 || frameDuration == 400000 || frameDuration == 416666)
            {
                result = VMDSampleFormat.FromPAL();
            }

            return result;
        }
        #endregion
        #region TimelineTrack TL2
        /// <summary>
        /// Converts a video track's items into one engine track. Each item becomes a source, and a
        /// visible fade-out is added as an extra transition-only source after it.
        /// </summary>
        internal static NeTimelineTrack ToTrackCOM(this VideoTrack track, SyncType type)
        {
            NeTimelineTrack neTimelineTrackCOM = new NeTimelineTrackClass();

            try
            {
                // foreach with an explicit SourceItem type casts each item, so a non-SourceItem
                // throws InvalidCastException. The catch below ends the loop, keeping the sources
                // added so far.
                foreach (SourceItem item in track.Items)
                {
                    // Without a selection every item converts. With one, only the listed ids do.
                    if (g_selectItems == null || (g_selectItems != null && g_selectItems.ItemIds.Contains(item.ItemID)))
                    {
                        NeTimelineSource neSourceCOM = null;
                        // The type checks dispatch to the most specific ToSourceCOM overload. Any
                        // type not listed throws NotImplementedException, and the catch below ends
                        // the whole track.
                        if (item is VideoItem)
                        {
                            neSourceCOM = (item as VideoItem).ToSourceCOM(type);
                        }
                        else if (item is AudioItem)
                        {
                            neSourceCOM = (item as AudioItem).ToSourceCOM(type);
                        }
                        else if (item is ImageItem)
                        {
                            neSourceCOM = (item as ImageItem).ToSourceCOM(type);
                        }
                        else if (item is TextItem)
                        {
                            neSourceCOM = (item as TextItem).ToSourceCOM(type);
                        }
                        else if (item is PlaceholderItem)
                        {
                            neSourceCOM = (item as PlaceholderItem).ToSourceCOM(type);
                        }
                        else if (item is SceneItem)
                        {
                            neSourceCOM = (item as SceneItem).ToSourceCOM(type);
                        }
                        else if (item is CompositeItem)
                        {
                            neSourceCOM = (item as CompositeItem).ToSourceCOM(type);
                        }
                        else
                        {
                            // Ends the conversion of the rest of this track through the catch
                            // below.
                            throw new NotImplementedException("Please implement this function to avoid such exception!");
                        }

                        // A null source means the item was dropped, for example by falling outside
                        // the marks, and its fade-out is then skipped as well.
                        if (neSourceCOM != null)
                        {
                            neTimelineTrackCOM.AddSource(neSourceCOM);

                            // Fade-outs are not exported in selection timelines.
                            if (item.FadeOutTransition != null && item.FadeOutTransition.IsVisible && g_selectItems == null)
                            {
                                NeTimelineTransition neTransitionCOM = item.FadeOutTransition.ToTransitionCOM(type);
                                if (neTransitionCOM != null)
                                {
                                    // The carrier source spans exactly the transition's timeline
                                    // time, which VideoTrack.FromTrackCOM relies on when
                                    // reattaching it.
                                    NeTimelineSource sourceCOM = new NeTimelineSourceClass
                                    {
                                        TimelineTime = new REFERENCE_TIME_SPAN()
                                        {
                                            StartTime = neTransitionCOM.TimelineTime.StartTime,
                                            StopTime = neTransitionCOM.TimelineTime.StopTime
                                        }
                                    };
                                    sourceCOM.AddTransitionCOM(neTransitionCOM);
                                    neTimelineTrackCOM.AddSource(sourceCOM);
                                }
                            }
                        }
                    }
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

            return neTimelineTrackCOM;
        }
        /// <summary>
        /// Exports only the TextItems of a subtitle track. Transitions are not written for
        /// subtitles.
        /// </summary>
        internal static NeTimelineTrack ToTrackCOM(this SubtitleTrack track, SyncType type)
        {
            NeTimelineTrack neTimelineTrackCOM = new NeTimelineTrackClass();
            try
            {
                // Items are cast to SourceItem in the foreach, as in the video track converter.
                foreach (SourceItem item in track.Items)
                {
                    if (g_selectItems == null || (g_selectItems != null && g_selectItems.ItemIds.Contains(item.ItemID)))
                    {
                        // Non-text items on a subtitle track are skipped silently.
                        TextItem textItem = item as TextItem;
                        if (textItem != null)
                        {
                            NeTimelineSource neSourceCOM = textItem.ToSourceCOM(type);
                            if (neSourceCOM != null)
                            {
                                neTimelineTrackCOM.AddSource(neSourceCOM);
                            }
                        }
                    }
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

            return neTimelineTrackCOM;
        }

        /// <summary>
        /// send a empty subtitle string to nee, for timeline only has subtitle track.
        /// </summary>
        /// <param name="track"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        internal static NeTimelineTrack ToBlankTrackCOM(this SubtitleTrack track, SyncType type)
        {
            // Builds a subtitle track whose sources keep each text item's timing, but carry a
            // fresh text content that renders a single space with zero background opacity. The
            // item's own text content is left unchanged.
            NeTimelineTrack neTimelineTrackCOM = new NeTimelineTrackClass();
            try
            {
                foreach (SourceItem item in track.Items)
                {
                    if (g_selectItems == null || (g_selectItems != null && g_selectItems.ItemIds.Contains(item.ItemID)))
                    {
                        TextItem textItem = item as TextItem;
                        // Only items that are visible to the engine and already have text content
                        // are converted. Others are skipped.
                        if (textItem != null && textItem.IsNeeVisible && textItem.NeTextContentCOM != null)
                        {
                            // Calls the SourceItem overload directly, so the item's real text
                            // content is not attached. Only the timing, effects and transitions
                            // come from the item.
                            NeTimelineSource neSourceCOM = ((SourceItem)textItem).ToSourceCOM(type);
                            if (neSourceCOM != null)
                            {
                                // A new content object is built and its properties are copied from
                                // the item's config, so the edits below do not reach the item.
                                NeTextContent myConfig = new NeTextContentClass();
                                myConfig.TextEffectGUID = textItem.NeeGuid;
                                // CopyFrom brings over the text effect's full property set before
                                // the blank values are applied.
                                myConfig.TextPropertyConfig.CopyFrom(textItem.NeTextContentCOM.TextPropertyConfig);
                                // The cycle matches the source's span in engine time, as
                                // TextItem.ToSourceCOM also sets it.
                                myConfig.TextPropertyConfig.Cycle = neSourceCOM.TimelineTime.StopTime - neSourceCOM.TimelineTime.StartTime;
                                // The property set wraps the copied config. Changes made through
                                // it are meant to land on myConfig.
                                PropertySet propertySet = PropertySet.CreateTransitionPropertySet(myConfig.TextPropertyConfig, null);
                                FXPropertyText textProperty = propertySet.Properties.OfType<FXPropertyText>().FirstOrDefault();
                                if (textProperty != null)
                                {
                                    // The first text property becomes a single space with a
                                    // background opacity of 0.
                                    textProperty.SetValueAndBackgroundOpacity(" ", 0);
                                }
                                // Only the Subtitle effect also has its first long property set to
                                // 0.
                                if (textItem.NeeGuid == EffectGuids.Subtitle)
                                {
                                    // This takes the first FXPropertyLong in the set, whatever it
                                    // is named.
                                    FXPropertyLong visibility = propertySet.Properties.OfType<FXPropertyLong>().FirstOrDefault();
                                    if (visibility != null)
                                    {
                                        // TrySyncTemporaryValueToNee pushes the 0 into the
                                        // engine-side configuration.
                                        visibility.TrySyncTemporaryValueToNee(0);
                                    }
                                }
                                ((INeTimelineSourceEx)neSourceCOM).Content = (INeContent)myConfig;
                                // The blank source keeps the item's timing.
                                neTimelineTrackCOM.AddSource(neSourceCOM);
                            }
                        }
                    }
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

            return neTimelineTrackCOM;
        }

        /// <summary>
        /// Exports an audio track's AudioItems with their fade-outs, then the track's audio-level
        /// effect when it has been modified.
        /// </summary>
        internal static NeTimelineTrack ToTrackCOM(this AudioTrack track, SyncType type)
        {
            NeTimelineTrack neTimelineTrackCOM = new NeTimelineTrackClass();
            try
            {
                foreach (SourceItem item in track.Items)
                {
                    // Items that are not AudioItems are skipped before the selection filter.
                    AudioItem audioItem = item as AudioItem;
                    if (audioItem != null)
                    {
                        // The same selection filter as the video converter.
                        if ((g_selectItems == null) || (g_selectItems != null && g_selectItems.ItemIds.Contains(item.ItemID)))
                        {

                            NeTimelineSource neSourceCOM = audioItem.ToSourceCOM(type);
                            if (neSourceCOM != null)
                            {
                                neTimelineTrackCOM.AddSource(neSourceCOM);

                                // Unlike the video converter, fade-outs are exported here even in
                                // selection timelines.
                                if ((item.FadeOutTransition != null) && (item.FadeOutTransition.IsVisible))
                                {
                                    // In MovieWizard mode no fade-out is written when this track
                                    // is the same object that GetFirstNonEmptyVideoTrack returns.
                                    if (!((type == SyncType.MovieWizard) && ((object)track == track.FindParent<Timeline>().GetFirstNonEmptyVideoTrack())))
                                    {
                                        NeTimelineTransition neTransitionCOM = item.FadeOutTransition.ToTransitionCOM(type);
                                        if (neTransitionCOM != null)
                                        {
                                            NeTimelineSource sourceCOM = new NeTimelineSourceClass
                                            {
                                                TimelineTime = new REFERENCE_TIME_SPAN()
                                                {
                                                    StartTime = neTransitionCOM.TimelineTime.StartTime,
                                                    StopTime = neTransitionCOM.TimelineTime.StopTime
                                                }
                                            };
                                            sourceCOM.AddTransitionCOM(neTransitionCOM);
                                            neTimelineTrackCOM.AddSource(sourceCOM);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

				// An empty track gets no audio-level effect, except in MovieWizard mode.
				if ((type == SyncType.MovieWizard) || (track.Items.Count > 0))		// Don't export audio-level for "empty" tracks.
				{
	                // audio item level.
	                if (track.AudioLevel.IsModified)
	                {
	                    // The level effect is exported only after it has been modified, so an
	                    // untouched track carries no level effect.
	                    neTimelineTrackCOM.AddEffectCOM(track.AudioLevel.ToEffectCOM(type) as INeTimelineEffect);
	                }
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

            return neTimelineTrackCOM;
        }


        /// <summary>
        /// Rebuilds a video track from an engine track. Each source's asset type is worked out and
        /// the matching item created and inserted. A transition-only source becomes the fade-out of
        /// the item before it, and fade-ins are reconciled with the previous item into cross
        /// transitions.
        /// </summary>
        public static void FromTrackCOM(this VideoTrack videoTrack, NeTimelineTrack neTrack)
        {
            if (videoTrack == null)
                return;
            try
            {
                // Needs the timeline's library to resolve media names. Without a timeline or
                // library, nothing is loaded.
                Timeline timeline = videoTrack.FindParent<Timeline>();

                if (timeline == null)
                    return;
                // A track whose timeline has no library is left empty.
                if (timeline.MyLibrary == null)
                    return;

                // Item visibility comes from the engine vtrack's IsVisible flag.
                videoTrack.IsItemsVisible = (neTrack as INeTimelineVTrack).IsVisible;
                // The source count is read once, before the loop.
                int sourcesCount = neTrack.SourcesCount;
                for (int sourceIndex = 0; sourceIndex < sourcesCount; sourceIndex++)
                {
                    AssetType assetType = AssetType.None;
                    NeTimelineSource neSourceCOM = neTrack.GetSource(sourceIndex);
                    INeCustomData neCustomData = neSourceCOM as INeCustomData;
                    // The placeholder marker is checked first, so a placeholder with a media file
                    // is not treated as a plain image or video.
                    if (neCustomData != null && neCustomData.HasData(Guid_Placeholder))
                    {
                        assetType = AssetType.Placeholder;
                    }
                    else
                    {
                        // A media name means a file source, and its asset type comes from the
                        // library.
                        string name = neSourceCOM.MediaName;
                        if (name != null)
                        {
                            AssetId assetId = timeline.MyLibrary.GetMediaAsset(name);
                            // A source whose media is not in the library is skipped entirely,
                            // including any transition it carries.
                            if (assetId == null || assetId.MediaAsset == null)
                                continue;

                            assetType = assetId.MediaAsset.Type;
                        }
                        else
                        {
                            // Without a media name, the content interface decides the type: text,
                            // scene, bitmap or nested group.
                            INeTimelineSourceEx neSourceExCOM = neSourceCOM as INeTimelineSourceEx;
                            if (neSourceExCOM != null)
                            {
                                if (neSourceExCOM.Content is INeTextContent)
                                {
                                    assetType = AssetType.Text;
                                }
                                else if (neSourceExCOM.Content is INeSceneContent)
                                {
                                    assetType = AssetType.Scene;
                                }
                                else if (neSourceExCOM.Content is INeBMPHandleContent)
                                {
                                    assetType = AssetType.Image;
                                }
                                else if (neSourceExCOM.Content is INeTimelineGroupContent)
                                {
                                    assetType = AssetType.CompositeObject;
                                }
                            }
                        }
                    }

                    // Stays null for transition-only sources and for unrecognised content. Those
                    // fall through to the fade-out handling below.
                    SourceItem sourceItem = null;

                    // Each branch creates the item on this track at the track's frame rate, shares
                    // the track's undo history, and loads it from the source.
                    if (assetType == AssetType.Video)
                    {
                        VideoItem videoItem = new VideoItem(videoTrack, videoTrack.FrameRate);
                        // The undo history is assigned before loading, so changes made during load
                        // use the track's history.
                        videoItem.UndoHistory = videoTrack.UndoHistory;
                        videoItem.FromSourceCOM(neSourceCOM);
                        sourceItem = videoItem;
                    }
                    else if (assetType == AssetType.Image || assetType == AssetType.Graphics)
                    {
                        ImageItem imageItem = new ImageItem(videoTrack, videoTrack.FrameRate);
                        imageItem.UndoHistory = videoTrack.UndoHistory;
                        imageItem.FromSourceCOM(neSourceCOM);
                        sourceItem = imageItem;
                    }
                    else if (assetType == AssetType.Text)
                    {
                        TextItem textItem = new TextItem(videoTrack, videoTrack.FrameRate);
                        textItem.UndoHistory = videoTrack.UndoHistory;
                        textItem.FromSourceCOM(neSourceCOM);
                        sourceItem = textItem;
                    }
                    else if (assetType == AssetType.Scene)
                    {
                        SceneItem sceneItem = new SceneItem(videoTrack, videoTrack.FrameRate);
                        sceneItem.UndoHistory = videoTrack.UndoHistory;
                        sceneItem.FromSourceCOM(neSourceCOM);
                        sourceItem = sceneItem;
                    }
                    else if (assetType == AssetType.Placeholder)
                    {
                        PlaceholderItem placeholderItem = new PlaceholderItem(videoTrack, videoTrack.FrameRate);
                        placeholderItem.UndoHistory = videoTrack.UndoHistory;
                        placeholderItem.FromSourceCOM(neSourceCOM);
                        sourceItem = placeholderItem;
                    }
                    else if (assetType == AssetType.CompositeObject)
                    {
                        CompositeItem compositeItem = new CompositeItem(videoTrack, videoTrack.FrameRate);
                        compositeItem.UndoHistory = videoTrack.UndoHistory;
                        compositeItem.FromSourceCOM(neSourceCOM);
                        sourceItem = compositeItem;
                    }

                    if (sourceItem != null)
                    {
                        try
                        {
                            // A loaded fade-in is checked against the last item already on the
                            // track. It either becomes a cross transition, stays as a fade-in, or
                            // is dropped.
                            if (sourceItem.FadeInTransition != null)
                            {
                                // Sources are inserted in order, so GetLastItem is the item just
                                // before this one in time.
                                SourceItem lastSourceItem = videoTrack.GetLastItem() as SourceItem;
                                if (lastSourceItem != null)
                                {
                                    long endTimeItem = lastSourceItem.StartTime + lastSourceItem.Duration;
                                    // Overlap case: the previous item runs past this item's start.
                                    // The fade-in becomes a cross from the previous item and the
                                    // overlap is split between them.
                                    if (endTimeItem > sourceItem.StartTime)
                                    {
                                        sourceItem.FadeInTransition.TransitionType = TransitionType.Cross;
                                        sourceItem.FadeInTransition.CrossItem = lastSourceItem;
                                        // Example: the last item ends at 100 and the new one
                                        // starts at 90, so tempDuration is 10. The last item's
                                        // RightOffset grows by 5 and the new item's StartTime and
                                        // LeftOffset grow by 5, to 95. Integer halving means an
                                        // overlap of 11 moves each side by 5.
                                        long tempDuration = endTimeItem - sourceItem.StartTime;
                                        // Both edges are trimmed by half the overlap.
                                        lastSourceItem.RightOffset += (tempDuration / 2);
                                        sourceItem.StartTime += (tempDuration / 2);
                                        sourceItem.LeftOffset += (tempDuration / 2);
                                        lastSourceItem.UpdateEffectsDuration();
                                        sourceItem.UpdateEffectsDuration();
                                    }
                                    else if ((sourceItem.FadeInTransition.StartTime < sourceItem.StartTime) && (sourceItem.StartTime == endTimeItem))
                                    {
                                        // Abutting items with a fade-in that starts before this
                                        // item also become a cross, with no trimming.
                                        sourceItem.FadeInTransition.TransitionType = TransitionType.Cross;
                                        sourceItem.FadeInTransition.CrossItem = lastSourceItem;
                                        lastSourceItem.UpdateEffectsDuration();
                                        sourceItem.UpdateEffectsDuration();
                                    }
                                    else if ((sourceItem.StartTime < sourceItem.FadeInTransition.StartTime) ||
                                        ((sourceItem.FadeInTransition.StartTime < sourceItem.StartTime) && (endTimeItem < sourceItem.StartTime)))
                                    {
                                        // The fade-in is dropped when it starts after the item, or
                                        // when it starts earlier but a gap separates this item
                                        // from the previous one. A fade-in starting exactly at the
                                        // item start with no overlap is kept as it is.
                                        sourceItem.FadeInTransition = null;
                                    }
                                }
                                else
                                {
                                    // With no previous item, a fade-in survives only if it starts
                                    // exactly with the item.
                                    if (sourceItem.StartTime != sourceItem.FadeInTransition.StartTime)
                                    {
                                        sourceItem.FadeInTransition = null;
                                    }
                                }
                            }
                            // DropInsert places the item on the track. An NVInvalidNodeException
                            // from it skips only this source.
                            videoTrack.Insert(sourceItem, TrackOperateMode.DropInsert);
                        }
                        catch (NVInvalidNodeException exception)
                        {
                            // The failure is logged, and loading moves on to the next source.
                            NVTrace.TraceOutput("Video track exception: {0}", exception.Message);
                            continue;
                        }
                        // Item sources never go on to the fade-out handling below.
                        continue;
                    }

                    // A source with no item but with transitions is read as the fade-out of the
                    // previous item. Only its first transition is used.
                    INeTransitionable neTransitionableCOM = neSourceCOM as INeTransitionable;
                    // Transition-only sources are recognised by TransitionsCount on the source
                    // itself.
                    if (neTransitionableCOM != null && neTransitionableCOM.TransitionsCount > 0)
                    {
                        // Support only one transition on track
                        sourceItem = (videoTrack.GetLastItem() as SourceItem);
                        // A transition-only source arriving before any item has nothing to attach
                        // to and is ignored.
                        if (sourceItem != null)
                        {
                            // Index 0 is the only transition read.
                            NeTimelineTransition neTransitionCOM = neTransitionableCOM.GetTransition(0);
                            // Engine times are converted back to model units at the previous
                            // item's frame rate.
                            long startTime = (neTransitionCOM.TimelineTime.StartTime).ToFrameDuration(sourceItem.FrameRate);
                            long duration = (neTransitionCOM.TimelineTime.StopTime - neTransitionCOM.TimelineTime.StartTime).ToFrameDuration(sourceItem.FrameRate);
                            TransitionItem transitionItem = new TransitionItem(LibraryHelper.GetEffectAssetId((INeTimelineEffectBase)neTransitionCOM), startTime, duration, sourceItem.FrameRate);
                            transitionItem.FromTransitionCOM(neTransitionCOM);
                            transitionItem.TransitionType = TransitionType.FadeOut;
                            sourceItem.FadeOutTransition = transitionItem;
                            // The loaded transition is checked against the end of its item,
                            // because the fade-out must finish exactly when the item ends.
                            long transitionEndTime = sourceItem.FadeOutTransition.StartTime + sourceItem.FadeOutTransition.Duration;
                            long videoItemEndTime = sourceItem.StartTime + sourceItem.Duration;
                            // Example: item 0..100 with a transition loaded as 95..105 gives an
                            // excess of 5. It moves to 90..100 if it does not collide with the
                            // fade-in, or else shrinks to 95..100. A transition loaded as 80..90
                            // gives an excess of -10 and moves later, to 90..100.
                            if (transitionEndTime != videoItemEndTime)
                            {
                                // Shifting by the excess makes the transition end where the item
                                // ends.
                                long startTime1 = sourceItem.FadeOutTransition.StartTime - (transitionEndTime - videoItemEndTime);
                                // The shift is allowed only if the new start stays at or after the
                                // fade-in's end, or at or after the item start when there is no
                                // fade-in.
                                if (((sourceItem.FadeInTransition != null) &&
                                (sourceItem.FadeInTransition.StartTime + sourceItem.FadeInTransition.Duration <= startTime1)) ||
                                ((sourceItem.FadeInTransition == null) && (sourceItem.StartTime <= startTime1)))
                                {
                                    sourceItem.FadeOutTransition.StartTime = startTime1;

                                }
                                else
                                {
                                    // Otherwise the end is pulled in by the excess, keeping the
                                    // loaded start.
                                    sourceItem.FadeOutTransition.Duration -= transitionEndTime - videoItemEndTime;
                                }

                            }
                            // The fade-out shares the track's undo history, like the items.
                            sourceItem.FadeOutTransition.UndoHistory = videoTrack.UndoHistory;
                        }
                    }
                }
                // A second pass refreshes effect durations for both sides of every cross
                // transition, now that all neighbours are on the track.
                foreach (var item in videoTrack.Items)
                {
                    SourceItem tempItem = item as SourceItem;
                    // Only items whose fade-in is a cross need the refresh.
                    if (tempItem != null && tempItem.FadeInTransition != null && tempItem.FadeInTransition.TransitionType == TransitionType.Cross)
                    {
                        SourceItem fromItem = tempItem.FadeInTransition.CrossItem;
                        if (fromItem != null)
                        {
                            fromItem.UpdateEffectsDuration();
                        }
                        tempItem.UpdateEffectsDuration();
                    }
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
        /// Rebuilds an audio track. Media sources become AudioItems, overlapping neighbours are
        /// split, and transition-only sources become fade-outs of the previous item. The first
        /// audio-level effect on the engine track loads into the track's AudioLevel.
        /// </summary>
        public static void FromTrackCOM(this AudioTrack audioTrack, NeTimelineTrack neTrack)
        {
            try
            {
                // Visibility comes from the engine vtrack, as in the video loader.
                audioTrack.IsItemsVisible = (neTrack as INeTimelineVTrack).IsVisible;
                int sourcesCount = neTrack.SourcesCount;
                for (int sourceIndex = 0; sourceIndex < sourcesCount; sourceIndex++)
                {
                    NeTimelineSource neSourceCOM = neTrack.GetSource(sourceIndex);
                    // A media name marks an item source. A source without one is checked for
                    // transitions below.
                    if (neSourceCOM.MediaName != null)
                    {
                        try
                        {
                            // The item is built on this track at the track's frame rate.
                            AudioItem audioItem = new AudioItem(audioTrack, audioTrack.FrameRate);
                            audioItem.UndoHistory = audioTrack.UndoHistory;
                            audioItem.FromSourceCOM(neSourceCOM);
                            // AudioItem.FromSourceCOM catches its own load failures, so a missing
                            // or audio-less asset shows up here only as a null AssetID, and the
                            // source is skipped.
                            if (audioItem.AssetID == null)
                            {
                                continue;
                            }

                            // Overlap with the previous item is resolved before inserting.
                            SourceItem lastSourceItem = audioTrack.GetLastItem() as SourceItem;
                            if (lastSourceItem != null)
                            {
                                long endTimeItem = lastSourceItem.StartTime + lastSourceItem.Duration ;
                                // Only an actual overlap is adjusted. Abutting or separated items
                                // insert unchanged.
                                if (endTimeItem > audioItem.StartTime)
                                {
                                    // Special case: the previous item has no native media, a
                                    // Duration of 1, and overlaps the new one by exactly 1. The
                                    // new item is inserted one unit later, then its StartTime is
                                    // put back after Insert.
                                    if(lastSourceItem.NativeMediaDuration == 0 && lastSourceItem.Duration == 1 && endTimeItem ==  audioItem.StartTime + 1) {
                                        // 改变了时序时,引出了【量化精度误差】
                                        // 直接强制相邻item首位相连
                                        // 原来长度为1，变成2的item 前面的长度减少1
                                        audioItem.StartTime += 1;
                                        audioTrack.Insert(audioItem, TrackOperateMode.DropInsert);
                                        audioItem.StartTime -= 1;
                                        continue;
                                    } else {
                                        // The general case splits the overlap in halves, as the
                                        // video loader does, but without creating a cross
                                        // transition.
                                        long tempDuration = endTimeItem - audioItem.StartTime;
                                        lastSourceItem.RightOffset += (tempDuration / 2);
                                        audioItem.StartTime += (tempDuration / 2);
                                        audioItem.LeftOffset += (tempDuration / 2);
                                    }
                                }
                            }
                            // DropInsert places the item. An NVInvalidNodeException skips only
                            // this source.
                            audioTrack.Insert(audioItem, TrackOperateMode.DropInsert);
                        }
                        catch (NVInvalidNodeException exception)
                        {
                            // The failure is logged, and the loop continues with the next source.
                            NVTrace.TraceOutput("Audio track exception: {0}", exception.Message);
                            continue;
                        }
                        // Item sources never go on to the fade-out handling below.
                        continue;
                    }

                    // Transition-only sources attach their first transition as the fade-out of the
                    // item before them.
                    INeTransitionable neTransitionableCOM = neSourceCOM as INeTransitionable;
                    if (neTransitionableCOM != null && neTransitionableCOM.TransitionsCount > 0)
                    {
                        // Support only one transition on track
                        SourceItem sourceItem = (audioTrack.GetLastItem() as SourceItem);
                        // A transition-only source arriving before any item is ignored.
                        if (sourceItem != null)
                        {
                            NeTimelineTransition neTransitionCOM = neTransitionableCOM.GetTransition(0);
                            long startTime = (neTransitionCOM.TimelineTime.StartTime).ToFrameDuration(sourceItem.FrameRate);
                            long duration = (neTransitionCOM.TimelineTime.StopTime - neTransitionCOM.TimelineTime.StartTime).ToFrameDuration(sourceItem.FrameRate);
                            TransitionItem transitionItem = new TransitionItem(LibraryHelper.GetEffectAssetId((INeTimelineEffectBase)neTransitionCOM), startTime, duration, sourceItem.FrameRate);
                            transitionItem.FromTransitionCOM(neTransitionCOM);
                            // The asset id that FromTransitionCOM found is replaced by the lookup
                            // with second argument 2.
                            transitionItem.AssetID = LibraryHelper.GetEffectAssetId(neTransitionCOM.GUID, 2);
                            transitionItem.TransitionType = TransitionType.FadeOut;
                            // The same end alignment as the video loader: shift the transition to
                            // end with the item, or shrink it when the shift would overlap the
                            // fade-in.
                            long transitionEndTime = transitionItem.StartTime + transitionItem.Duration;
                            long audioItemEndTime = sourceItem.StartTime + sourceItem.Duration;
                            // Only a mismatched end triggers the adjustment. An exact match keeps
                            // the loaded transition object.
                            if (transitionEndTime != audioItemEndTime)
                            {
                                // For example, an item ending at 100 with a transition at 95..105
                                // gives startTime1 = 90.
                                long startTime1 = transitionItem.StartTime - (transitionEndTime - audioItemEndTime);
                                if (((sourceItem.FadeInTransition != null) &&
                                (sourceItem.FadeInTransition.StartTime + sourceItem.FadeInTransition.Duration <= startTime1)) ||
                                ((sourceItem.FadeInTransition == null) && (sourceItem.StartTime <= startTime1)))
                                {
                                    transitionItem.StartTime = startTime1;
                                }
                                else
                                {
                                    transitionItem.Duration -= transitionEndTime - audioItemEndTime;
                                }

                                // On a mismatch the loaded transition is replaced by a new default
                                // fade-out from TimelineHelper that copies only the adjusted start
                                // and duration. Properties read from the engine are therefore not
                                // kept.
                                TransitionItem fadeoutTransition = TimelineHelper.CreateFadeOutTransition(sourceItem.FrameRate);
                                fadeoutTransition.TransitionType = TransitionType.FadeOut;
                                fadeoutTransition.StartTime = transitionItem.StartTime;
                                fadeoutTransition.Duration = transitionItem.Duration;
                                sourceItem.FadeOutTransition = fadeoutTransition;
                            }
                            else
                            {
                                // With an exact end match, the loaded transition, with its
                                // properties, becomes the fade-out.
                                sourceItem.FadeOutTransition = transitionItem;
                            }

                        }
                    }
                }

                // Only the first AudioLevelEffect on the engine track is loaded. Other track-level
                // effects are ignored.
                INeEffectable neEffectableCOM = neTrack as INeEffectable;
                if (neEffectableCOM != null && neEffectableCOM.EffectsCount > 0)
                {
                    for (int i = 0; i < neEffectableCOM.EffectsCount; i++)
                    {
                        NeTimelineEffect effectCOM = neEffectableCOM.GetEffect(i);
                        // The loop stops at the first match, so a second level effect is never
                        // read.
                        if (effectCOM.GUID == EffectGuids.AudioLevelEffect)
                        {
                            audioTrack.AudioLevel.FromEffectCOM(effectCOM);
                            break;
                        }
                    }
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
        /// Loads timeline-wide effects from an engine effect container into the effect track.
        /// Effects whose data fails to load are skipped.
        /// </summary>
        public static void FromEffectableCOM(this EffectTrack effectTrack, INeEffectable neEffectableCOM)
        {
            try
            {
                if (effectTrack != null && neEffectableCOM != null)
                {
                    for (int i = 0; i < neEffectableCOM.EffectsCount; i++)
                    {
                        NeTimelineEffect neEffectCOM = neEffectableCOM.GetEffect(i);
                        // The asset is looked up by GUID with second argument -1.
                        AssetId effectId = LibraryHelper.GetEffectAssetId(neEffectCOM.GUID, -1);
                        long startTime = (neEffectCOM.TimelineTime.StartTime).ToFrameDuration(effectTrack.FrameRate);
                        long duration = (neEffectCOM.TimelineTime.StopTime - neEffectCOM.TimelineTime.StartTime).ToFrameDuration(effectTrack.FrameRate);
                        // Start and duration come from the engine timeline time, converted at the
                        // effect track's frame rate.
                        EffectItem effectItem = new EffectItem(effectId, neEffectCOM.GUID, startTime, duration, effectTrack.FrameRate);

                        // FromEffectCOM returns false when a custom effect's asset is missing, and
                        // then nothing is inserted.
                        if (effectItem.FromEffectCOM(neEffectCOM))
                        {
                            // NoOverwriting is the insert mode used for effects.
                            effectTrack.Insert(effectItem, TrackOperateMode.NoOverwriting);
                        }
                    }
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
        #endregion

        #region Item TL2
        #region ISourceItem -> NeTimelineSource
        /// <summary>
        /// Builds the base engine source for any item: its timeline span, basic and custom effects,
        /// fade-in, and MovieWizard metadata. Export trims the span to the workspace marks and
        /// makes it relative to mark-in. A null return means the item lies outside the marks. On an
        /// exception the partly built source is returned.
        /// </summary>
        internal static NeTimelineSource ToSourceCOM(this SourceItem sourceItem, SyncType type)
        {
            // The source is created before the null check, so a null item yields an empty source
            // rather than null.
            NeTimelineSource neSourceCOM = new NeTimelineSourceClass();
            try
            {
                // Set item position and duration.
                if (sourceItem != null)
                {
                    // Without a timeline, the mark-in/out logic and the workspace flag are
                    // skipped.
                    Timeline timeline = sourceItem.FindParent<Timeline>();
                    
                    long duration = sourceItem.Duration;
                    long startTime = sourceItem.StartTime;
                    long markIn = 0;

                    // Marks apply only when the workspace is enabled, a timeline is found, and no
                    // selection is active. Selection exports use the full range.
                    bool useMarkInMarkOut = timeline != null && timeline.IsWorkspaceEnabled && g_selectItems == null ;

                    // Only Export trims. Preview and MovieWizard keep the item's full span.
                    if (type == SyncType.Export && timeline != null)
                    {
                        // With marks off, the range is 0 to long.MaxValue, which leaves any item
                        // with positive time untouched.
                        long tempMarkIn = useMarkInMarkOut ? timeline.MarkIn : 0;
                        long tempMarkOut = useMarkInMarkOut ? timeline.MarkOut : long.MaxValue;

                        // Selection mode shifts the start back by StartOffset and clamps it at 0.
                        // Composite-nested items skip this, because their times are already
                        // relative.
                        if (g_selectItems != null && !g_compositeItem)
                        {
                            // For example, an item at 70 in a selection with StartOffset 50
                            // exports at 20.
                            startTime = Math.Max(0, startTime - g_selectItems.StartOffset);
                        }

                        // Nested items of a placeholder composite are measured in absolute time:
                        // placeholder start plus item start.
                        if ((type == SyncType.Export && g_compositeItem) && useMarkInMarkOut)
                        {
                            // The indexer throws KeyNotFoundException when
                            // ToTimelineGroupContentCOM has not recorded the item. That exception
                            // lands in the catch below.
                            long curPlaceHoderStartTime = g_placeHoderStartTime[sourceItem.ItemID];
                            // The item straddles both marks, so its span is cut to [MarkIn,
                            // MarkOut].
                            if (sourceItem.StartTime + curPlaceHoderStartTime < tempMarkIn
                                && curPlaceHoderStartTime + sourceItem.StartTime + sourceItem.Duration > tempMarkOut)
                            {
                                // innerDuration is the part before MarkIn plus the part after
                                // MarkOut.
                                long innerDuration = tempMarkIn - sourceItem.StartTime - curPlaceHoderStartTime
                                    + (curPlaceHoderStartTime + sourceItem.StartTime + sourceItem.Duration - tempMarkOut);
                                startTime = tempMarkIn;
                                duration = sourceItem.Duration - innerDuration;
                            }
                            else if (sourceItem.StartTime + curPlaceHoderStartTime < tempMarkIn
                                && sourceItem.StartTime + curPlaceHoderStartTime + sourceItem.Duration > tempMarkIn)
                            {
                                // The item starts before MarkIn and ends after it, so only its
                                // head is cut.
                                long localDuration = tempMarkIn - sourceItem.StartTime - curPlaceHoderStartTime;
                                startTime = tempMarkIn;
                                duration = sourceItem.Duration - localDuration;
                            }
                            else if (curPlaceHoderStartTime + sourceItem.StartTime + sourceItem.Duration > tempMarkOut)
                            {
                                // Only the tail past MarkOut is cut. The start is set to the
                                // placeholder's offset.
                                long localDuration = curPlaceHoderStartTime + sourceItem.StartTime + sourceItem.Duration - tempMarkOut;
                                startTime = curPlaceHoderStartTime;
                                duration = sourceItem.Duration - localDuration;
                            }
                            else
                            {
                                // Fully inside the marks: startTime equals the placeholder offset,
                                // which is also markIn below, so the exported TimelineTime starts
                                // at 0.
                                startTime = curPlaceHoderStartTime;
                            }

                            // Composite times are made relative to the placeholder's start rather
                            // than to MarkIn.
                            markIn = curPlaceHoderStartTime;
                        }
                        else
                        {
                            // An item entirely before MarkIn or at or after MarkOut is not
                            // exported, and the null tells callers to skip it.
                            if(sourceItem.StartTime + sourceItem.Duration <= tempMarkIn || sourceItem.StartTime >= tempMarkOut)
                            {
                                return null;
                            }
                            // Example with marks 100..200: an item at 80 lasting 150 straddles
                            // both. innerDuration is 20 + 30 = 50, so the item exports as start
                            // 100, duration 100.
                            if(sourceItem.StartTime < tempMarkIn &&  sourceItem.StartTime + sourceItem.Duration > tempMarkOut)
                            {
                                long innerDuration = tempMarkIn - sourceItem.StartTime + (sourceItem.StartTime + sourceItem.Duration - tempMarkOut);
                                startTime = tempMarkIn;
                                duration = sourceItem.Duration - innerDuration;
                            }
                            else if(sourceItem.StartTime < tempMarkIn && sourceItem.StartTime + sourceItem.Duration > tempMarkIn)
                            {
                                // Example with marks 100..200: an item 80..130 loses its first 20
                                // frames and becomes start 100, duration 30, which is 0..30 after
                                // subtracting markIn.
                                long localDuration = tempMarkIn - sourceItem.StartTime;
                                startTime = tempMarkIn;
                                duration = sourceItem.Duration - localDuration;
                            }
                            else if(sourceItem.StartTime + sourceItem.Duration > tempMarkOut)
                            {
                                // Example with marks 100..200: an item 180..230 keeps its start,
                                // and its duration drops to 20, giving 80..100 relative to markIn.
                                long localDuration = sourceItem.StartTime + sourceItem.Duration - tempMarkOut;
                                duration = sourceItem.Duration - localDuration;
                            }

                            // All exported times are shifted so that MarkIn becomes time 0.
                            markIn = tempMarkIn;
                        }
                    }

                    // Item transitions shoud be exported to preview and export tl.
                    if (type != SyncType.MovieWizard && g_selectItems == null)
                    {
                        // Transition length handling adjusts the span by ref, except in
                        // MovieWizard and selection timelines.
                        ItemHelper.HandleTransitionLength(sourceItem, ref startTime, ref duration);
                    }

                    // Times are converted from model units to engine time at the item's frame
                    // rate, after the mark-in shift.
                    neSourceCOM.TimelineTime = new REFERENCE_TIME_SPAN() { StartTime = (startTime - markIn).ToMediaDuration(sourceItem.FrameRate),
                        StopTime = (startTime - markIn + duration).ToMediaDuration(sourceItem.FrameRate) };

                    // Preview always exports basic effects. Other types export them only if at
                    // least one has been modified.
                    bool bHasModifiedEffects = (type == SyncType.Preview);
                    // The scan stops at the first modified effect.
                    foreach (EffectItem effectItem in sourceItem.BasicEffects)
                    {
                        if (effectItem.IsModified)
                        {
                            bHasModifiedEffects = true;
                            break;
                        }
                    }
                    if (bHasModifiedEffects)
                    {
                        // Basic effects that compare equal under the priority comparer are
                        // exported once.
                        foreach (EffectItem effectItem in sourceItem.BasicEffects.Distinct(new ItemHelper.EffectPriorityEqualityComparer()))
                        {
                            // In selection mode the item is passed along so ToEffectCOM can clip
                            // each effect to the item's shifted end. A null from ToEffectCOM is
                            // ignored by AddEffectCOM.
                            neSourceCOM.AddEffectCOM(effectItem.ToEffectCOM(type, g_selectItems != null ? sourceItem : null) as NeTimelineEffect);
                        }
                    }

                    // Custom effects export only when visible.
                    foreach (EffectItem effectItem in sourceItem.CustomEffects)
                    {
                        if (effectItem.IsVisible)
                        {
                            neSourceCOM.AddEffectCOM(effectItem.ToEffectCOM(type, g_selectItems != null ? sourceItem : null) as NeTimelineEffect);
                        }
                    }

                    // Priority is reset only for visual asset types, and not in MovieWizard mode.
                    // Audio sources keep their priorities as they are.
                    if(type != SyncType.MovieWizard && (sourceItem.AssetType & (AssetType.Video | AssetType.Image | AssetType.Text | AssetType.Scene | AssetType.Placeholder | AssetType.CompositeObject)) != 0)
                    {
                        ResetEffectsPriority(neSourceCOM);
                    }
                

                    // Finds the item that follows on the same track, if the item is on a track at
                    // all.
                    SourceItem sourceItemNext = null;
                    if (sourceItem.FindParent<Track>() != null)
                    {
                        sourceItemNext =sourceItem.FindParent<Track>().GetNextItem(sourceItem) as SourceItem;
                    }

                    // Correct BIA-665:
                    // sourceItem should use nextItem' fadeInTransition as its fadeOutTransition.
                    if (useMarkInMarkOut  && sourceItemNext != null && sourceItemNext.FadeInTransition != null && sourceItemNext.FadeInTransition.CrossItem == sourceItem)
                    {
                        // This writes to the item itself, not only to the exported source. In
                        // Export the item takes the next item's cross fade-in as its fade-out;
                        // otherwise its fade-out is cleared.
                        if (type == SyncType.Export)
                        {
                            sourceItem.FadeOutTransition = sourceItemNext.FadeInTransition;
                        }
                        else
                        {
                            // Applies only when marks are in use and the next item's fade-in
                            // crosses from this item.
                            sourceItem.FadeOutTransition = null;
                        }
                    }

                    // Item transitions shoud be exported to preview and export tl.
                    if (sourceItem.FadeInTransition != null && sourceItem.FadeInTransition.IsVisible && g_selectItems == null)
                    {
                        // Fade-ins are dropped in selection timelines. A null transition, when
                        // outside the marks, is ignored by AddTransitionCOM.
                        neSourceCOM.AddTransitionCOM(sourceItem.FadeInTransition.ToTransitionCOM(type));
                    }

                    // MovieWizard sources carry model objects and grouping in custom data, so
                    // SourceItem.FromSourceCOM can restore them.
                    if (type == SyncType.MovieWizard)
                    {
                        INeCustomData neCustomData = neSourceCOM as INeCustomData;
                        if (neCustomData != null)
                        {
                            if (sourceItem.LinkedItem != null)
                            {
                                // The linked item object itself is stored, not its id. The loader
                                // casts it back and links both directions.
                                neCustomData.SetData(Guid_LinkId, sourceItem.LinkedItem);
                            }
                            if (sourceItem.ClipMarkerManager != null)
                            {
                                neCustomData.SetData(Guid_ClipMarkerManagerId, sourceItem.ClipMarkerManager);
                            }

                            // Set it's group id and group type .
                            if (sourceItem.GroupType != ItemGroupType.Normal)
                            {
                                // The group type and id are written together, and only for
                                // non-Normal groups.
                                neCustomData.SetData(Guid_GroupType, sourceItem.GroupType);
                                neCustomData.SetData(Guid_GroupID, sourceItem.GroupID);
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Unless the debug flag is set, the source built so far is returned even after a
                // failure.
                NVTrace.ExceptionOutput(e);
                if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                {
                    throw e;
                }
            }
            // Reaching here with a null item returns an empty source.
            return neSourceCOM;
        }
        #endregion

        #region MediaItem -> NeTimelineSource
        /// <summary>
        /// Adds file identity to the base source: media name and stream index, plus zoom offsets
        /// and native duration in MovieWizard mode. Items without a FullName, and failures, return
        /// null.
        /// </summary>
        internal static NeTimelineSource ToSourceCOM(this MediaItem mediaItem, SyncType type)
        {
            try
            {
                // An empty FullName returns null, so the item produces no source.
                if (mediaItem != null && !string.IsNullOrEmpty(mediaItem.FullName))
                {
                    // A null from the base conversion, meaning outside the marks, is passed on.
                    NeTimelineSource neSourceCOM = ((SourceItem)mediaItem).ToSourceCOM(type) as NeTimelineSource;
                    if (neSourceCOM == null)
                        return null;

                    // The media name is what the loaders use to find the asset in the library.
                    neSourceCOM.MediaName = mediaItem.FullName;
                    // The stream index is carried over so the source reads the same stream on
                    // reload.
                    neSourceCOM.StreamIndex = mediaItem.StreamIndex;

                    // Zoom and duration metadata are written only in MovieWizard mode.
                    if (type == SyncType.MovieWizard)
                    {
                        INeCustomData neCustomData = neSourceCOM as INeCustomData;
                        if (neCustomData != null)
                        {
                            // Both the 1X and the plain offsets are stored only while the item is
                            // zoomed.
                            if (mediaItem.IsZoomed)
                            {
                                neCustomData.SetData(Guid_LeftOffset1X, mediaItem.LeftOffset1X);
                                neCustomData.SetData(Guid_RightOffset1X, mediaItem.RightOffset1X);
                                neCustomData.SetData(Guid_LeftOffset, mediaItem.LeftOffset);
                                neCustomData.SetData(Guid_RightOffset, mediaItem.RightOffset);
                            }
                            // The native duration is stored whether or not the item is zoomed.
                            neCustomData.SetData(Guid_NativeDuration, mediaItem.NativeMediaDuration);
                        }
                    }

                    return neSourceCOM;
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
            // Reached for a null or nameless item, or after a swallowed exception.
            return null;
        }
        #endregion

        #region AVFileItem -> NeTimelineSource
        /// <summary>
        /// Adds the media span on top of the file source: LeftOffset to LeftOffset + Duration,
        /// trimmed to the marks for export, adjusted for transition length, and scaled by
        /// ZoomRatio.
        /// </summary>
        internal static NeTimelineSource ToSourceCOM(this AVFileItem avFileItem, SyncType type)
        {
            try
            {
                if (avFileItem != null && !string.IsNullOrEmpty(avFileItem.FullName))
                {
                    // A null from the media conversion is passed on.
                    NeTimelineSource neSourceCOM = ((MediaItem)avFileItem).ToSourceCOM(type) as NeTimelineSource;
                    if (neSourceCOM == null)
                        return null;

                    // The span starts at the trimmed-in point of the media.
                    long mediaStartTime = avFileItem.LeftOffset;
                    long mediaDuration = avFileItem.Duration;

                    // Mark trimming applies only to whole-timeline exports.
                    if (type == SyncType.Export && g_selectItems == null)
                    {
                        ItemHelper.HandleMediaTimeMarkInMarkOut(avFileItem, ref mediaStartTime, ref mediaDuration);
                    }
                    // The transition adjustment is skipped in MovieWizard and selection timelines,
                    // as in the timeline-time calculation of the base source.
                    if (type != SyncType.MovieWizard && g_selectItems == null)
                    {
                        ItemHelper.HandleTransitionLength(avFileItem, ref mediaStartTime, ref mediaDuration);
                    }

                    // The engine values are divided by ZoomRatio. For example, a converted start
                    // of 600 with ZoomRatio 1.5 becomes 400.
                    neSourceCOM.MediaTime = new REFERENCE_TIME_SPAN()
                    {
                        StartTime = (long)(mediaStartTime.ToMediaDuration(avFileItem.FrameRate) / avFileItem.ZoomRatio),
                        StopTime = (long)((mediaStartTime + mediaDuration).ToMediaDuration(avFileItem.FrameRate) / avFileItem.ZoomRatio)
                    };

                    return neSourceCOM;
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
            return null;
        }
        #endregion

        #region VideoItem -> NeTimelineSource
        /// <summary>
        /// Writes ThumbnailPos for every video source, whatever the sync type. The as casts turn a
        /// null source into a skipped write.
        /// </summary>
        internal static NeTimelineSource ToSourceCOM(this VideoItem videoItem, SyncType type)
        {
            if (videoItem != null)
            {
                // This may be null, when the item is outside the marks or nameless.
                NeTimelineSource neSourceCOM = ((AVFileItem)videoItem).ToSourceCOM(type) as NeTimelineSource;
                INeCustomData neCustomData = neSourceCOM as INeCustomData;
                if (neCustomData != null)
                {
                    // The value is boxed as a long, which matches the long cast used by the
                    // loaders.
                    neCustomData.SetData(Guid_ThumbnailPos, videoItem.ThumbnailPos);
                }
                return neSourceCOM;
            }

            return null;
        }
        #endregion

        #region AudioItem -> NeTimelineSource
        /// <summary>
        /// Audio sources fall into three kinds: seamless music gets a media span equal to its
        /// timeline length, other music adds a native-duration entry, and everything else uses the
        /// plain file conversion.
        /// </summary>
        internal static NeTimelineSource ToSourceCOM(this AudioItem audioItem, SyncType type)
        {
            try
            {
                // An item without a media asset yields null.
                if (audioItem != null && audioItem.MediaAsset != null)
                {
                    // Music assets get special handling. Other assets go straight to the AV-file
                    // conversion.
                    if (audioItem.MediaAsset.Type == AssetType.Music)
                    {
                        // Seamless music skips the AV-file media span and its trimming.
                        if (audioItem.IsSeamless)
                        {
                            // The media conversion supplies timeline time, name and stream.
                            NeTimelineSource neSourceMusicCOM = ((MediaItem)audioItem).ToSourceCOM(type) as NeTimelineSource;
                            if (neSourceMusicCOM == null)
                                return null;
                            // media start time 保存下来
                            neSourceMusicCOM.MediaTime = new REFERENCE_TIME_SPAN()
                            {
                                StartTime = 0,
                                StopTime = neSourceMusicCOM.TimelineTime.StopTime - neSourceMusicCOM.TimelineTime.StartTime
                            };
                            return neSourceMusicCOM;
                        }
                        else
                        {
                            // Non-seamless music keeps the full AV-file media span.
                            NeTimelineSource neSourceCOM = ((AVFileItem)audioItem).ToSourceCOM(type) as NeTimelineSource;
                            if (neSourceCOM == null)
                                return null;

                            // This repeats the music check already made above.
                            if (audioItem.MediaAsset != null && audioItem.MediaAsset.Type == AssetType.Music)
                            {
                                if (type != SyncType.MovieWizard)
                                {
                                    INeCustomData neCustomData = neSourceCOM as INeCustomData;
                                    if (neCustomData != null)
                                    {
                                        // Outside MovieWizard mode, the native duration converted
                                        // from frames is stored under a GUID written inline here.
                                        // No loader in this class reads that key.
                                        neCustomData.SetData(new Guid("DC75338A-8452-4ded-8420-517CF94A27E2"), RefTime.FrameCountToDuration(audioItem.NativeMediaDuration, audioItem.FrameRate));
                                    }
                                }
                            }
                            return neSourceCOM;
                        }
                    }

                    // Non-music audio, such as a video file's audio stream.
                    return ((AVFileItem)audioItem).ToSourceCOM(type) as NeTimelineSource;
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
            // Reached for a null item or a missing media asset, or after a swallowed exception.
            return null;
        }
        #endregion

        #region ImageItem -> NeTimelineSouce
        /// <summary>
        /// Image sources have a media span equal to their on-timeline length, starting at 0. In
        /// MovieWizard mode they also carry a picture flag.
        /// </summary>
        internal static NeTimelineSource ToSourceCOM(this ImageItem imageItem, SyncType type)
        {
            try
            {
                // A nameless image yields null.
                if (imageItem != null && !string.IsNullOrEmpty(imageItem.FullName))
                {
                    NeTimelineSource neSourceCOM = ((MediaItem)imageItem).ToSourceCOM(type) as NeTimelineSource;
                    if (neSourceCOM == null)
                        return null;

                    // An image has no offsets, so media time runs from 0 to the source's timeline
                    // length in engine time.
                    neSourceCOM.MediaTime = new REFERENCE_TIME_SPAN()
                    {
                        StartTime = 0,
                        StopTime = neSourceCOM.TimelineTime.StopTime - neSourceCOM.TimelineTime.StartTime
                    };
                    // The picture flag is written only in MovieWizard mode.
                    if (type == SyncType.MovieWizard)
                    {
                        INeCustomData neCustomData = neSourceCOM as INeCustomData;
                        if (neCustomData != null)
                        {
                            bool bPicture = true;
                            // A boolean true is stored under the Guid_Picture key.
                            neCustomData.SetData(Guid_Picture, bPicture);
                        }
                    }

                    return neSourceCOM;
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
            return null;
        }
        #endregion

        #region TextItem -> NeTimelineSource
        /// <summary>
        /// Attaches the item's text content to the base source and sets the content's cycle to the
        /// source's length. Items not visible to the engine yield null.
        /// </summary>
        internal static NeTimelineSource ToSourceCOM(this TextItem textItem, SyncType type)
        {
            try
            {
                // Text the engine should not show produces no source.
                if (textItem != null && textItem.IsNeeVisible)
                {
                    // A null from the base conversion, meaning outside the marks, is passed on.
                    NeTimelineSource neSourceCOM = ((SourceItem)textItem).ToSourceCOM(type) as NeTimelineSource;
                    if (neSourceCOM == null)
                        return null;

                    // Without a timeline, the content is not attached, and the source goes out
                    // without text.
                    Timeline timeline = textItem.FindParent<Timeline>();
                    if (timeline != null)
                    {
                        // This mutates the item's own content. Its cycle now equals the length of
                        // this export's span, which can be shorter after mark trimming.
                        textItem.NeTextContentCOM.TextPropertyConfig.Cycle =
                            neSourceCOM.TimelineTime.StopTime - neSourceCOM.TimelineTime.StartTime;
                        ((INeTimelineSourceEx)neSourceCOM).Content = textItem.NeTextContentCOM as INeContent;
                    }

                    return neSourceCOM;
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
            return null;
        }
        #endregion

        #region SceneItem -> NeTimelineSource
        /// <summary>
        /// Scene sources carry their media span on the scene content rather than on the source,
        /// then attach that content.
        /// </summary>
        internal static NeTimelineSource ToSourceCOM(this SceneItem sceneItem, SyncType type)
        {
            try
            {
                if (sceneItem != null)
                {
                    NeTimelineSource neSourceCOM = ((SourceItem)sceneItem).ToSourceCOM(type) as NeTimelineSource;
                    if (neSourceCOM == null)
                        return null;

                    // The span starts at LeftOffset and runs for Duration, like AV files, but
                    // transition length is not applied.
                    long mediaStartTime = sceneItem.LeftOffset;
                    long mediaDuration = sceneItem.Duration;

                    if (type == SyncType.Export && g_selectItems == null)
                    {
                        ItemHelper.HandleMediaTimeMarkInMarkOut(sceneItem, ref mediaStartTime, ref mediaDuration);
                    }
                    // This is the item's own scene content, so setting MediaTime changes the
                    // item's content object.
                    INeSceneContent neContentCOM = sceneItem.NeSceneContentCOM;
                    // ZoomRatio divides both ends, as for AV files.
                    neContentCOM.MediaTime = new REFERENCE_TIME_SPAN()
                    {
                        StartTime = (long)(mediaStartTime.ToMediaDuration(sceneItem.FrameRate) / sceneItem.ZoomRatio),
                        StopTime = (long)((mediaStartTime + mediaDuration).ToMediaDuration(sceneItem.FrameRate) / sceneItem.ZoomRatio)
                    };
                    // Set scene.
                    ((INeTimelineSourceEx)neSourceCOM).Content = (INeContent)neContentCOM;
                    // The thumbnail path is stored only in MovieWizard mode, and only when set.
                    if (type == SyncType.MovieWizard && sceneItem.ThumbnailFile != null)
                    {
                        INeCustomData neCustomData = neSourceCOM as INeCustomData;
                        if (neCustomData != null)
                        {
                            neCustomData.SetData(Guid_Thumbnail, sceneItem.ThumbnailFile);
                        }
                    }
                    return neSourceCOM;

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
            return null;
        }
        #endregion

        #region PlaceholderItem -> NeTimelineSource
        /// <summary>
        /// A placeholder exports either as a media file, when it has a FullName, or as its
        /// composite proxy's nested group. Other proxy types throw and yield null. The media span
        /// and, in MovieWizard mode, the AssetIndex are added afterwards.
        /// </summary>
        internal static NeTimelineSource ToSourceCOM(this PlaceholderItem placeholderItem, SyncType type)
        {
            try
            {
                if (placeholderItem != null)
                {
                    NeTimelineSource neSourceCOM = null;
                    // A file name wins over any proxy.
                    if (!string.IsNullOrEmpty(placeholderItem.FullName))
                    {
                        // The MediaItem overload supplies the name, stream and MovieWizard zoom
                        // data.
                        neSourceCOM = ((MediaItem)placeholderItem).ToSourceCOM(type) as NeTimelineSource;
                    }
                    else if (placeholderItem.ProxyItem != null)
                    {
                        // Only composite proxies are supported.
                        if (placeholderItem.ProxyItem is CompositeItem)
                        {
                            // The base source gives timing and effects, and the proxy's group
                            // becomes its content.
                            neSourceCOM = ((SourceItem)placeholderItem).ToSourceCOM(type) as NeTimelineSource;
                            if (neSourceCOM != null)
                            {
                                INeTimelineSourceEx neSourceEx = (INeTimelineSourceEx)neSourceCOM;
                                // This must be set before the group content is built.
                                // ToTimelineGroupContentCOM records it for each nested item, and
                                // ToSourceCOM reads it back for placeholder-relative mark
                                // handling.
                                g_curPlaceHoderStartTime = placeholderItem.StartTime;
                                // The nested group is built from the proxy composite, not from the
                                // placeholder.
                                neSourceEx.Content = (INeContent)(placeholderItem.ProxyItem as CompositeItem).ToTimelineGroupContentCOM(type);
                                if (type == SyncType.MovieWizard)
                                {
                                    (neSourceCOM as INeCustomData).SetData(Guid_ThumbnailPos, (placeholderItem.ProxyItem as CompositeItem).ThumbnailPos);
                                    (neSourceCOM as INeCustomData).SetData(Guid_UseAlphaColorSpace, (placeholderItem.ProxyItem as CompositeItem).UseAlphaColorSpace);
                                }

                                // The default name is written whatever the sync type.
                                if (!string.IsNullOrEmpty(placeholderItem.DefaultFullName))
                                {
                                    (neSourceCOM as INeCustomData).SetData(Guid_PlaceholderDefaultName, placeholderItem.DefaultFullName);
                                }
                            }
                        }
                        else
                        {
                            // Caught below, so an unsupported proxy yields null unless the debug
                            // flag is set.
                            throw new NotImplementedException("Please implement this function to avoid such exception!");
                        }
                    }

                    // No name and no proxy, or a null conversion, gives no source.
                    if (neSourceCOM == null)
                        return null;

                    // The media span uses the placeholder's own offsets, even when the content is
                    // a proxy group.
                    long mediaStartTime = placeholderItem.LeftOffset;
                    long mediaDuration = placeholderItem.Duration;

                    if (type == SyncType.Export && g_selectItems == null)
                    {
                        ItemHelper.HandleMediaTimeMarkInMarkOut(placeholderItem, ref mediaStartTime, ref mediaDuration);
                    }

                    // Conversion first, then ZoomRatio scaling, the same arithmetic as AVFileItem
                    // in separate steps.
                    long mediaTimeStartTime = mediaStartTime.ToMediaDuration(placeholderItem.FrameRate);
                    long mediaTimeStopTime = (mediaStartTime + mediaDuration).ToMediaDuration(placeholderItem.FrameRate);
                    // For example, a converted stop of 900 with ZoomRatio 3 becomes 300.
                    mediaTimeStartTime = (long)(mediaTimeStartTime / placeholderItem.ZoomRatio);
                    mediaTimeStopTime = (long)(mediaTimeStopTime / placeholderItem.ZoomRatio);

                    neSourceCOM.MediaTime = new REFERENCE_TIME_SPAN()
                    {
                        StartTime = mediaTimeStartTime,
                        StopTime = mediaTimeStopTime
                    };

                    // The AssetIndex is written only in MovieWizard mode.
                    if (type == SyncType.MovieWizard)
                    {
                        INeCustomData neCustomData = neSourceCOM as INeCustomData;
                        if (neCustomData != null)
                        {
                            // Also marks the source as a placeholder for VideoTrack.FromTrackCOM
                            // on load.
                            neCustomData.SetData(Guid_Placeholder, placeholderItem.AssetIndex);
                        }
                    }
                    return neSourceCOM;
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
            return null;
        }
        #endregion

        #region CompositeItem -> NeTimelineSource
        /// <summary>
        /// Exports a composite as a base source whose content is the composite's nested group. In
        /// MovieWizard mode it also stores the thumbnail, zoom, naming and linked audio data.
        /// </summary>
        internal static NeTimelineSource ToSourceCOM(this CompositeItem compositeItem, SyncType type)
        {
            try
            {
                if (compositeItem != null)
                {
                    // A null from the base conversion, meaning outside the marks, is passed on.
                    NeTimelineSource neSourceCOM = ((SourceItem)compositeItem).ToSourceCOM(type) as NeTimelineSource;
                    if (neSourceCOM == null)
                        return null;

                    // The cast assumes the source supports the extended interface. If it does not,
                    // InvalidCastException is caught below and the result is null.
                    INeTimelineSourceEx neSourceEx = (INeTimelineSourceEx)neSourceCOM;
                    // Unlike the placeholder path, g_curPlaceHoderStartTime is not updated first,
                    // so nested items seen for the first time are recorded with whatever value it
                    // last held, initially 0.
                    neSourceEx.Content = (INeContent)compositeItem.ToTimelineGroupContentCOM(type);
                    if (type == SyncType.MovieWizard)
                    {
                        INeCustomData neCustomData = neSourceCOM as INeCustomData;
                        if (neCustomData != null)
                        {
                            // The thumbnail file, the zoom offsets and the native duration are
                            // written only when a thumbnail file is set.
                            if (compositeItem.ThumbnailFile != null)
                            {
                                neCustomData.SetData(Guid_Thumbnail, compositeItem.ThumbnailFile);
                                if (compositeItem.IsZoomed)
                                {
                                    neCustomData.SetData(Guid_LeftOffset1X, compositeItem.LeftOffset1X);
                                    neCustomData.SetData(Guid_RightOffset1X, compositeItem.RightOffset1X);
                                    neCustomData.SetData(Guid_LeftOffset, compositeItem.LeftOffset);
                                    neCustomData.SetData(Guid_RightOffset, compositeItem.RightOffset);
                                }
                                neCustomData.SetData(Guid_NativeDuration, compositeItem.NativeMediaDuration);
                            }
                            // These four values are written for every MovieWizard composite.
                            neCustomData.SetData(Guid_ThumbnailPos, compositeItem.ThumbnailPos);
                            neCustomData.SetData(Guid_UseAlphaColorSpace, compositeItem.UseAlphaColorSpace);
                            neCustomData.SetData(Guid_IsRidBlackEdge, compositeItem.IsRidBlackEdge);
                            neCustomData.SetData(Guid_Name, compositeItem.Name);
                            // Only the first audio item is stored, under the same link key that
                            // ordinary sources use for LinkedItem.
                            if (compositeItem.AudioItems != null && compositeItem.AudioItems.Count > 0)
                            {
                                neCustomData.SetData(Guid_LinkId, compositeItem.AudioItems[0]);
                            }
                        }
                    }

                    return neSourceCOM;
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
            return null;
        }
        #endregion
        #endregion

        #region Effect & Transition TL2

        /// <summary>
        /// Writes an effect's engine timing and priority onto the effect's own engine object and
        /// returns that object, not a copy. In Export it shifts for selections and clips to the
        /// marks. It returns null when the effect lies outside the marks.
        /// </summary>
        internal static NeTimelineEffect ToEffectCOM(this EffectItem effectItem, SyncType type, SourceItem pItem = null)
        {
            // Reusing NeEffectCOM means every export overwrites the same engine object's
            // TimelineTime.
            NeTimelineEffect neEffectCOM = effectItem.NeEffectCOM;
            try
            {
                // Without a timeline, the effect keeps its model times and no mark logic runs.
                Timeline timeline = effectItem.FindParent<Timeline>();
                long startTime = effectItem.StartTime;
                long duration = effectItem.Duration;
                long markIn = 0;

                // Only Export clips or shifts.
                if (type == SyncType.Export && timeline != null)
                {
                    // The same rule as ToSourceCOM: marks apply only when the workspace is on and
                    // no selection is active.
                    bool useMarkInMarkOut = timeline.IsWorkspaceEnabled && g_selectItems == null;

                    long tempMarkIn = useMarkInMarkOut ? timeline.MarkIn : 0;
                    long tempMarkOut = useMarkInMarkOut ? timeline.MarkOut : long.MaxValue;

                    // Selection mode shifts times back by StartOffset. Nested composite effects
                    // skip the shift.
                    if (g_selectItems != null && !g_compositeItem)
                    {
                        // For example, an effect at 40 lasting 30 with StartOffset 50 becomes -10.
                        startTime -= g_selectItems.StartOffset;
                        // A negative start is cut to 0, so that effect keeps 20 units, starting at
                        // 0.
                        if (startTime < 0)
                        {
                            duration += startTime;
                            startTime = 0;
                        }
                        // With pItem, the effect is also cut where the item ends. For example,
                        // item 50..90 with offset 50 ends at 40, so an effect running 30..60 is
                        // cut to 30..40.
                        if (pItem != null && startTime + duration > pItem.StartTime + pItem.Duration - g_selectItems.StartOffset)
                        {
                            duration -= (startTime + duration - (pItem.StartTime + pItem.Duration - g_selectItems.StartOffset));
                        }
                    }

                    // The range checks use the unshifted model times. In selection mode the range
                    // is 0..MaxValue, so these branches change nothing unless the effect ends at
                    // or before 0.
                    if(effectItem.StartTime + effectItem.Duration <= tempMarkIn || effectItem.StartTime >= tempMarkOut)
                    {
                        return null;
                    }
                    // Clipping mirrors ToSourceCOM. For example, marks 100..200 and an effect
                    // 50..250 give start 100, duration 100.
                    if(effectItem.StartTime < tempMarkIn &&  effectItem.StartTime + effectItem.Duration > tempMarkOut)
                    {
                        long innerDuration = tempMarkIn - effectItem.StartTime + (effectItem.StartTime + effectItem.Duration - tempMarkOut);
                        startTime = tempMarkIn;
                        duration = effectItem.Duration - innerDuration;
                    }
                    else if(effectItem.StartTime < tempMarkIn && effectItem.StartTime + effectItem.Duration > tempMarkIn)
                    {
                        long localDuration = tempMarkIn - effectItem.StartTime;
                        startTime = tempMarkIn;
                        duration = effectItem.Duration - localDuration;
                    }
                    else if(effectItem.StartTime + effectItem.Duration > tempMarkOut)
                    {
                        long localDuration = effectItem.StartTime + effectItem.Duration - tempMarkOut;
                        duration = effectItem.Duration - localDuration;
                    }

                    // Times become relative to MarkIn, or to 0 when marks are not used.
                    markIn = tempMarkIn;
                }

                // Conversion to engine time uses the effect's own frame rate.
                neEffectCOM.TimelineTime = new REFERENCE_TIME_SPAN()
                {
                    StartTime = (startTime - markIn).ToMediaDuration(effectItem.FrameRate),
                    StopTime = (startTime - markIn + duration).ToMediaDuration(effectItem.FrameRate)
                };
                // Priority is written here. ResetEffectsPriority may later renumber it on the
                // source.
                neEffectCOM.Priority = effectItem.Priority;

                if (type == SyncType.MovieWizard)
                {
                    // IsApplyToAll is stored only when true. On load it defaults to the item's
                    // current value.
                    if (effectItem.IsApplyToAll)
                    {
                        INeCustomData customData = neEffectCOM as INeCustomData;
                        if (customData != null)
                        {
                            customData.SetData(Guid_IsApplyToAll, effectItem.IsApplyToAll);
                        }
                    }

                    // Fast/slow-motion effects in the MovieWizard group are flagged, so
                    // FromEffectCOM can restore their group type.
                    if (effectItem.GroupType == ItemGroupType.MovieWizard
                        && EffectGuids.IsFastSlowMotion(effectItem.NeeGuid))
                    {
                        INeCustomData customData = neEffectCOM as INeCustomData;
                        if (customData != null)
                        {
                            customData.SetData(Guid_MovieThemeAssetID, true);
                        }
                    }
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

            return neEffectCOM;
        }
        /// <summary>
        /// Writes timing onto the transition's own engine object with the same selection shift and
        /// mark clipping as ToEffectCOM. It returns null outside the marks.
        /// </summary>
        internal static NeTimelineTransition ToTransitionCOM(this TransitionItem transitionItem, SyncType type, SourceItem pItem = null)
        {
            // As with effects, the returned object is the item's own engine transition.
            NeTimelineTransition neTransitionCOM = transitionItem.NeTransitionCOM;
            try
            {
                Timeline timeline = transitionItem.FindParent<Timeline>();
                long startTime = transitionItem.StartTime;
                long duration = transitionItem.Duration;
                long markIn = 0;

                // Only Export clips. Preview and MovieWizard transitions keep their model times.
                if (type == SyncType.Export && timeline != null)
                {
                    bool useMarkInMarkOut = timeline.IsWorkspaceEnabled && g_selectItems == null;

                    long tempMarkIn = useMarkInMarkOut ? timeline.MarkIn : 0;
                    long tempMarkOut = useMarkInMarkOut ? timeline.MarkOut : long.MaxValue;

                    if (g_selectItems != null && !g_compositeItem)
                    {
                        startTime -= g_selectItems.StartOffset;
                        if (startTime < 0)
                        {
                            duration += startTime;
                            startTime = 0;
                        }
                        if (pItem != null && startTime + duration > pItem.StartTime + pItem.Duration - g_selectItems.StartOffset)
                        {
                            duration -= (startTime + duration - (pItem.StartTime + pItem.Duration - g_selectItems.StartOffset));
                        }
                    }

                    
                    // Transitions entirely outside the marks are not exported, and callers skip
                    // the null.
                    if (transitionItem.StartTime + transitionItem.Duration <= tempMarkIn || transitionItem.StartTime >= tempMarkOut)
                    {
                        return null;
                    }
                    if (transitionItem.StartTime < tempMarkIn && transitionItem.StartTime + transitionItem.Duration > tempMarkOut)
                    {
                        long innerDuration = tempMarkIn - transitionItem.StartTime + (transitionItem.StartTime + transitionItem.Duration - tempMarkOut);
                        startTime = tempMarkIn;
                        duration = transitionItem.Duration - innerDuration;
                    }
                    else if (transitionItem.StartTime < tempMarkIn && transitionItem.StartTime + transitionItem.Duration > tempMarkIn)
                    {
                        long localDuration = tempMarkIn - transitionItem.StartTime;
                        startTime = tempMarkIn;
                        duration = transitionItem.Duration - localDuration;
                    }
                    else if (transitionItem.StartTime + transitionItem.Duration > tempMarkOut)
                    {
                        long localDuration = transitionItem.StartTime + transitionItem.Duration - tempMarkOut;
                        duration = transitionItem.Duration - localDuration;
                    }

                    markIn = tempMarkIn;
                }

                // The returned span is in engine time, relative to MarkIn when marks are used.
                neTransitionCOM.TimelineTime = new REFERENCE_TIME_SPAN()
                {
                    StartTime = (startTime - markIn).ToMediaDuration(transitionItem.FrameRate),
                    StopTime = (startTime - markIn + duration).ToMediaDuration(transitionItem.FrameRate)
                };
            }
            catch (Exception e)
            {
                NVTrace.ExceptionOutput(e);
                if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                {
                    throw e;
                }
            }
            return neTransitionCOM;
        }
        #endregion

        #region SourceItem TL2
        /// <summary>
        /// Loads a source's effects into an item. Basic effects are written onto the item's
        /// existing basic effect items; every other effect becomes a new custom effect that spans
        /// the item.
        /// </summary>
        internal static void FromEffectableCOM(this SourceItem sourceItem, INeEffectable neEffectableCOM)
        {
            try
            {
                if (sourceItem != null && neEffectableCOM != null)
                {
                    // The basic effect items must exist before the engine effects can be copied
                    // into them.
                    sourceItem.LoadBasicEffects();
                    if (neEffectableCOM.EffectsCount > 0)
                    {
                        // The count of LinearTransformEffect entries selects the matching mode
                        // below. A count of 2 is handled specially.
                        int effectCount = GetEffectCount(neEffectableCOM, EffectGuids.LinearTransformEffect);
                        // Tracks the basic items already filled, so a later engine effect does not
                        // overwrite them.
                        List<EffectItem> usedEffectItems = new List<EffectItem>(1); //using 1 as initial capacity, most of the time we just need 1
                        
                        //in some cases the nee effect list is not ordered by the priority value, and we have to order the list to keep the order of effects in the application
                        List<NeTimelineEffect> effects = new List<NeTimelineEffect>(neEffectableCOM.EffectsCount);
                        // The effects are copied into a list so they can be sorted without
                        // touching the engine container.
                        for (int j = 0; j < neEffectableCOM.EffectsCount; j++)
                        {
                            effects.Add(neEffectableCOM.GetEffect(j));
                        }
                        // Ascending priority. List.Sort is not stable, so effects with equal
                        // priority may change relative order.
                        effects.Sort((item1, item2) =>
                        {
                            if (item1.Priority < item2.Priority) return -1;
                            if (item1.Priority > item2.Priority) return 1;
                            return 0;
                        });
                            
                        foreach (NeTimelineEffect neEffectCOM in effects)
                        {
                            // The asset id is looked up up front but used only for custom effects.
                            AssetId effectId = LibraryHelper.GetEffectAssetId((INeTimelineEffectBase)neEffectCOM);
                            // Basic engine effects are matched to the item's basic items rather
                            // than added.
                            if (EffectGuids.IsBasicEffect(neEffectCOM.GUID))
                            {
                                foreach (EffectItem effect in sourceItem.BasicEffects)
                                {
                                    // While the count is 2, the engine effect fills only the first
                                    // unused Opacity item, and the count drops to 1.
                                    if (effectCount == 2)
                                    {
                                        // do not include the "Constant color" item added to ImageItem for the imagecomposite-visibility feature when video overlaps these images in a composite
                                        if (effect.EffectType == EffectType.Opacity && !usedEffectItems.Contains(effect))
                                        {
                                            effect.FromEffectCOM(neEffectCOM);
                                            effect.IsModified = true;
                                            usedEffectItems.Add(effect);
                                            effectCount--;
                                            break;
                                        }
                                    }
                                    else if(effectCount <= 1)
                                    {
                                        // Once the count is 1 or less, the engine effect is loaded
                                        // into every basic item not already used. For non-custom
                                        // types, FromEffectCOM copies only the dynamic property
                                        // manager for each item's own EffectType.
                                        if (!usedEffectItems.Contains(effect))
                                        {
                                            effect.FromEffectCOM(neEffectCOM);
                                            effect.IsModified = true;
                                        }                                       
                                    }
                                }
                            }
                            else
                            {
                                // Custom effects are created to span the item's start and
                                // duration, but FromEffectCOM then replaces that timing with the
                                // engine's timing.
                                EffectItem effectItem = new EffectItem(effectId, neEffectCOM.GUID, sourceItem.StartTime, sourceItem.Duration, sourceItem.FrameRate);
                                effectItem.UndoHistory = sourceItem.UndoHistory;
                                // Effects whose asset is missing are dropped, because
                                // FromEffectCOM returns false for them.
                                if (effectItem.FromEffectCOM(neEffectCOM))
                                {
                                    sourceItem.AddCustomEffect(effectItem);
                                }
                            }
                        }
                    }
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
        /// Loads the first transition of a source as the item's fade-in. Any further transitions
        /// are ignored.
        /// </summary>
        internal static void FromTransitionableCOM(this SourceItem sourceItem, INeTransitionable neTransitionableCOM)
        {
            try
            {
                // A source with no transitions leaves the existing fade-in unchanged.
                if (sourceItem != null && neTransitionableCOM != null && neTransitionableCOM.TransitionsCount > 0)
                {
                    // Support only one transition on item
                    NeTimelineTransition neTransitionCOM = neTransitionableCOM.GetTransition(0);
                    // Engine times are converted at the item's frame rate.
                    long startTime = (neTransitionCOM.TimelineTime.StartTime).ToFrameDuration(sourceItem.FrameRate);
                    long duration = (neTransitionCOM.TimelineTime.StopTime - neTransitionCOM.TimelineTime.StartTime).ToFrameDuration(sourceItem.FrameRate);
                    AssetId transitionId = LibraryHelper.GetEffectAssetId((INeTimelineEffectBase)neTransitionCOM);
                    // A new TransitionItem replaces any existing fade-in.
                    sourceItem.FadeInTransition = new TransitionItem(transitionId, startTime, duration, sourceItem.FrameRate);
                    sourceItem.FadeInTransition.FromTransitionCOM(neTransitionCOM);
                    sourceItem.FadeInTransition.TransitionType = TransitionType.FadeIn;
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
        #endregion
        
        #region FromSource TL2
        /// <summary>
        /// Restores the timing and custom data shared by every item type: start, duration, native
        /// length, links, clip markers and grouping. The subtype loaders call this and then add
        /// their own parts.
        /// </summary>
        internal static void FromSourceCOM(this SourceItem sourceItem, NeTimelineSource neSourceCOM)
        {
            try
            {
                // Start and stop are converted separately, and duration is their difference.
                REFERENCE_TIME_SPAN timelineTime = neSourceCOM.TimelineTime;
                // For example, if the start converts to 40 and the stop to 100, duration becomes
                // 60.
                sourceItem.StartTime = timelineTime.StartTime.ToFrameDuration(sourceItem.FrameRate);
                // Writes the private _duration field on VisualItem by reflection rather than
                // through a property.
                ReflectionHelpers.SetPrivateInstanceFieldValue<VisualItem>(sourceItem, "_duration", timelineTime.StopTime.ToFrameDuration(sourceItem.FrameRate) - sourceItem.StartTime);
                // The native length is a frame count of the source's timeline span, which the
                // subtype loaders usually overwrite.
                sourceItem.NativeMediaDuration = (timelineTime.StopTime - timelineTime.StartTime).DurationToFrameCount(sourceItem.FrameRate);

                INeCustomData neCustomData = neSourceCOM as INeCustomData;
                if (neCustomData != null)
                {
                    // A stored linked item is linked in both directions.
                    if (neCustomData.HasData(Guid_LinkId))
                    {
                        SourceItem linkedItem = neCustomData.GetData(Guid_LinkId) as SourceItem;
                        if (linkedItem != null)
                        {
                            sourceItem.LinkedItem = linkedItem;
                            // The reverse link means the partner does not need to be loaded
                            // separately to be linked.
                            linkedItem.LinkedItem = sourceItem;
                        }
                    }

                    // The MarkerManager object stored in MovieWizard mode is restored as is.
                    if (neCustomData.HasData(Guid_ClipMarkerManagerId))
                    {
                        MarkerManager clipMarkerManager = neCustomData.GetData(Guid_ClipMarkerManagerId) as MarkerManager;
                        if (clipMarkerManager != null)
                        {
                            sourceItem.ClipMarkerManager = clipMarkerManager;
                        }
                    }

                    // The theme flag sets the MovieWizard group first. An explicit GroupType entry
                    // read next takes precedence.
                    if (neCustomData.HasData(Guid_MovieThemeAssetID)
                        && (bool)neCustomData.GetData(Guid_MovieThemeAssetID))
                    {
                        sourceItem.GroupType = ItemGroupType.MovieWizard;
                    }

					// A stored group type overrides the one set from the theme flag just above.
					if (neCustomData.HasData(Guid_GroupType))
                    {
                        sourceItem.GroupType = (ItemGroupType)neCustomData.GetData(Guid_GroupType);
                    }
                    // The group id is restored only when present. It is unboxed straight to Guid.
                    if (neCustomData.HasData(Guid_GroupID))
                    {
                        sourceItem.GroupID = (Guid)neCustomData.GetData(Guid_GroupID);
                    }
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
        /// Base load plus the stream index. Null arguments are ignored.
        /// </summary>
        internal static void FromSourceCOM(this MediaItem mediaItem, NeTimelineSource neSourceCOM)
        {
            if (mediaItem != null && neSourceCOM != null)
            {
                ((SourceItem)mediaItem).FromSourceCOM(neSourceCOM);
                // The stream index restores which stream of the file the item uses.
                mediaItem.StreamIndex = neSourceCOM.StreamIndex;
            }
        }
        /// <summary>
        /// Loads a video source: library asset, base timing, native length, offsets, effects,
        /// fade-in and thumbnail position. Zoomed offsets are applied only after effects are
        /// loaded.
        /// </summary>
        internal static void FromSourceCOM(this VideoItem videoItem, NeTimelineSource neSourceCOM)
        {
            try
            {
                if (videoItem != null && neSourceCOM != null)
                {
                    AssetId assetId = null;
                    // Without a timeline, assetId stays null and the load fails.
                    Timeline timeline = videoItem.FindParent<Timeline>();
                    if (timeline != null)
                    {
                        // The library resolves the media name to an asset.
                        assetId = timeline.MyLibrary.GetMediaAsset(neSourceCOM.MediaName);
                    }

                    // This throw is caught by this method's own catch, so callers see it only when
                    // the debug flag is set.
                    if (assetId == null)
                        throw new NVInvalidNodeException("Load video file " + neSourceCOM.MediaName + " failed!");

                    ((MediaItem)videoItem).FromSourceCOM(neSourceCOM);
                    // The asset is assigned after the base load.
                    videoItem.AssetID = assetId;
                    IMediaAsset mediaAsset = videoItem.MediaAsset;
                    // The native length starts from the asset's video stream and is overridden by
                    // the stored value when one exists.
                    videoItem.NativeMediaDuration = mediaAsset.VideoStreamDuration.DurationToFrameCount(videoItem.FrameRate);
                    // GetCustomData falls back to the computed value when the key is absent or the
                    // source has no custom data.
                    videoItem.NativeMediaDuration = (neSourceCOM as INeCustomData).GetCustomData<long>(Guid_NativeDuration, videoItem.NativeMediaDuration);
                    // LeftOffset is the media start converted back to model units.
                    videoItem.LeftOffset =
                    neSourceCOM.MediaTime.StartTime.ToFrameDuration(videoItem.FrameRate);
                    // Without stored data, LeftOffset1X defaults to the LeftOffset just computed.
                    videoItem.LeftOffset1X = (neSourceCOM as INeCustomData).GetCustomData<long>(Guid_LeftOffset1X, videoItem.LeftOffset);
                    long stopTime = neSourceCOM.MediaTime.StopTime.ToFrameDuration(videoItem.FrameRate);
                    // RightOffset is set only when the media ends before the native length. For
                    // example, native length 300 and stop 250 give 50; otherwise it keeps its
                    // previous value.
                    if (videoItem.NativeMediaDuration > stopTime)
                    {
                        videoItem.RightOffset = videoItem.NativeMediaDuration - stopTime;
                    }
                    videoItem.RightOffset1X = (neSourceCOM as INeCustomData).GetCustomData<long>(Guid_RightOffset1X, videoItem.RightOffset);

                    // Effects and the fade-in load before IsZoomed is read.
                    videoItem.FromEffectableCOM(neSourceCOM as INeEffectable);
                    videoItem.FromTransitionableCOM(neSourceCOM as INeTransitionable);
                    // Zoomed items get their stored offsets last, replacing the values derived
                    // from the media time.
                    if(videoItem.IsZoomed)
                    {
                        videoItem.LeftOffset = (neSourceCOM as INeCustomData).GetCustomData<long>(Guid_LeftOffset, videoItem.LeftOffset);
                        videoItem.RightOffset = (neSourceCOM as INeCustomData).GetCustomData<long>(Guid_RightOffset, videoItem.RightOffset);
                    }

                    INeCustomData neCustomData = neSourceCOM as INeCustomData;
                    // Read as a long, matching the way VideoItem.ToSourceCOM writes it.
                    if (neCustomData != null && neCustomData.HasData(Guid_ThumbnailPos))
                    {
                        videoItem.ThumbnailPos = (long)neCustomData.GetData(Guid_ThumbnailPos);
                    }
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
        /// Loads an audio source. The asset must exist and carry audio. Seamless music takes only
        /// the base timing; other audio also restores offsets and native length from the media time
        /// or the asset.
        /// </summary>
        internal static void FromSourceCOM(this AudioItem audioItem, NeTimelineSource neSourceCOM)
        {
            try
            {
                AssetId assetId = null;
                // Unlike the other loaders, there is no null check on the arguments, so a null
                // here lands in the catch.
                Timeline timeline = audioItem.FindParent<Timeline>();
                if (timeline != null)
                {
                    assetId = timeline.MyLibrary.GetMediaAsset(neSourceCOM.MediaName);
                }

                // The missing-asset failure is caught below and shows up to FromTrackCOM only as a
                // null AssetID.
                if (assetId == null)
                    throw new NVInvalidNodeException("Load audio file " + neSourceCOM.MediaName + " failed!");

                audioItem.AssetID = assetId;
                IMediaAsset mediaAsset = audioItem.MediaAsset;
                // A video asset used as audio must have an audio stream.
                if (assetId.Type == AssetType.Video && !mediaAsset.HasAudioStream)
                {
                    throw new NVInvalidNodeException("Load audio file " + mediaAsset.FullName + " failed!, because of this video file doesn't contain audio stream.");
                }

                // Seamless music keeps only the base timing and stream, with no offsets.
                if (mediaAsset.Type == AssetType.Music && audioItem.IsSeamless)
                {
                    ((MediaItem)audioItem).FromSourceCOM(neSourceCOM);
                }
                else
                {
                    ((MediaItem)audioItem).FromSourceCOM(neSourceCOM);
                    // For other audio, LeftOffset comes from the media start.
                    audioItem.LeftOffset = neSourceCOM.MediaTime.StartTime.ToFrameDuration(audioItem.FrameRate);
                    audioItem.LeftOffset1X = (neSourceCOM as INeCustomData).GetCustomData<long>(Guid_LeftOffset1X, audioItem.LeftOffset);

                    // Music and other audio derive their native length differently.
                    if (mediaAsset.Type == AssetType.Music)
                    {
                        // For music, the stream length is taken from the media span in engine
                        // units, so it equals the exported span rather than the whole file.
                        audioItem.AudioStreamDuration = neSourceCOM.MediaTime.StopTime - neSourceCOM.MediaTime.StartTime;
                        audioItem.NativeMediaDuration = audioItem.AudioStreamDuration.DurationToFrameCount(audioItem.FrameRate);
                    }
                    else
                    {
                        // Other audio uses the asset's stream length, overridden by a stored
                        // native duration.
                        audioItem.NativeMediaDuration = mediaAsset.AudioStreamDuration.DurationToFrameCount(audioItem.FrameRate);
                        audioItem.NativeMediaDuration = (neSourceCOM as INeCustomData).GetCustomData<long>(Guid_NativeDuration, audioItem.NativeMediaDuration);

                        // The right offset is derived as in the video loader. It is set only when
                        // the media stops before the native length.
                        long stopTime = neSourceCOM.MediaTime.StopTime.ToFrameDuration(audioItem.FrameRate);
                        if (audioItem.NativeMediaDuration > stopTime)
                        {
                            audioItem.RightOffset = audioItem.NativeMediaDuration - stopTime;
                        }
                        audioItem.RightOffset1X = (neSourceCOM as INeCustomData).GetCustomData<long>(Guid_RightOffset1X, audioItem.RightOffset);
                    }
                }

                // Effects and the fade-in load for every kind of audio.
                audioItem.FromEffectableCOM(neSourceCOM as INeEffectable);
                audioItem.FromTransitionableCOM(neSourceCOM as INeTransitionable);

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
        /// Loads an image source. The file path comes from the media name or the bitmap content;
        /// the asset is resolved through the library, and effects and fade-in follow.
        /// </summary>
        internal static void FromSourceCOM(this ImageItem imageItem, NeTimelineSource neSourceCOM)
        {
            try
            {
                if (imageItem != null && neSourceCOM != null)
                {
                    // Media name first, then the bitmap content's path as a fallback.
                    string fileName = neSourceCOM.MediaName;
                    // A null name with non-bitmap content throws, and the catch below logs it.
                    if (fileName == null)
                    {
                        INeTimelineSourceEx neExSource = neSourceCOM as INeTimelineSourceEx;
                        if (neExSource != null && neExSource.Content is INeBMPHandleContent)
                        {
                            fileName = (neExSource.Content as INeBMPHandleContent).Path;
                        }
                        else
                        {
                            throw new NVInvalidNodeException("Load image file failed, the image file name is empty!");
                        }
                    }

                    AssetId assetId = null;
                    Timeline timeline = imageItem.FindParent<Timeline>();
                    if (timeline != null)
                    {
                        // The library is looked up by whichever path was found.
                        assetId = timeline.MyLibrary.GetMediaAsset(fileName);
                    }

                    // An unresolved image is reported through the catch.
                    if (assetId == null)
                        throw new NVInvalidNodeException("Load image file " + fileName + " failed!");

                    ((MediaItem)imageItem).FromSourceCOM(neSourceCOM);
                    imageItem.AssetID = assetId;

                    IMediaAsset mediaAsset = imageItem.MediaAsset;
                    // Case-insensitive compare: when the asset's FullName differs from the stored
                    // name other than by case, the timeline is flagged as modified.
                    if (string.Compare(fileName, mediaAsset.FullName, true) != 0)
                    {
                        timeline.IsModified = true;
                    }


                    // An effect-loading NVInvalidNodeException only logs, so the image itself
                    // stays loaded.
                    try
                    {
                        imageItem.FromEffectableCOM(neSourceCOM as INeEffectable);
                        imageItem.FromTransitionableCOM(neSourceCOM as INeTransitionable);
                    }
                    catch (NVInvalidNodeException e)
                    {
                        NVTrace.TraceOutput("The effect(s) applied to image({1}) load failed, exception: {0}", e.Message, fileName);
                    }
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
        /// Loads a text source. The content and its effect asset come first, and a missing effect
        /// GUID drops the item; then the base timing, effects and fade-in follow.
        /// </summary>
        internal static void FromSourceCOM(this TextItem textItem, NeTimelineSource neSourceCOM)
        {
            try
            {
                if (textItem != null && neSourceCOM != null)
                {
                    // A direct cast, so a source without the extended interface throws
                    // InvalidCastException, which is caught below.
                    INeTimelineSourceEx neExSource = (INeTimelineSourceEx)neSourceCOM;
                    // The engine's text content object becomes the item's own content.
                    textItem.NeTextContentCOM = neExSource.Content as NeTextContent;
                    // The asset is looked up by the text effect GUID with second argument -1.
                    textItem.AssetID = LibraryHelper.GetEffectAssetId(textItem.NeTextContentCOM.TextEffectGUID, -1);

                    // A missing asset throws before the base load, so the item keeps no timing
                    // from this source.
                    if (textItem.AssetID == null)
                    {
                        NVTrace.TraceOutput("The text effect GUID{{{0}}} is missing, it will be dropped.", textItem.NeTextContentCOM.TextEffectGUID);
                        throw new NVInvalidNodeException("The text effect " + textItem.NeTextContentCOM.Description + " GUID " + textItem.NeTextContentCOM.TextEffectGUID + "is missing, it will be dropped.");
                    }

                    ((SourceItem)textItem).FromSourceCOM(neSourceCOM);

                    textItem.FromEffectableCOM(neSourceCOM as INeEffectable);
                    textItem.FromTransitionableCOM(neSourceCOM as INeTransitionable);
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
        /// Loads a scene source. The asset is built from the scene content's description and
        /// template GUID rather than looked up in the library.
        /// </summary>
        internal static void FromSourceCOM(this SceneItem sceneItem, NeTimelineSource neSourceCOM)
        {
            try
            {
                if (sceneItem != null && neSourceCOM != null)
                {
                    ((SourceItem)sceneItem).FromSourceCOM(neSourceCOM);
                    // The content is read after the base load.
                    INeTimelineSourceEx neExSource = (INeTimelineSourceEx)neSourceCOM;
                    sceneItem.NeSceneContentCOM = neExSource.Content as INeSceneContent;

                    // The template is parsed with new Guid(string), so a malformed template throws
                    // FormatException, which the catch below logs.
                    sceneItem.AssetID = LibraryHelper.CreateEffectAsset(sceneItem.NeSceneContentCOM.Description,
                        AssetType.Scene, new Guid(sceneItem.NeSceneContentCOM.SceneTemplate));
                    sceneItem.Name = sceneItem.NeSceneContentCOM.Description;
                    // The template GUID is parsed a second time for NeeGuid.
                    sceneItem.NeeGuid = new Guid(sceneItem.NeSceneContentCOM.SceneTemplate);

                    INeCustomData neCustomData = neSourceCOM as INeCustomData;
                    if (neCustomData != null)
                    {
                        // thumbnail path.
                        if (neCustomData.HasData(Guid_Thumbnail))
                        {
                            string thumbnailPath = neCustomData.GetData(Guid_Thumbnail) as string;
                            if (thumbnailPath != null)
                            {
                                sceneItem.ThumbnailFile = thumbnailPath;
                            }
                        }
                    }

                    // Effects and the fade-in load last.
                    sceneItem.FromEffectableCOM(neSourceCOM as INeEffectable);
                    sceneItem.FromTransitionableCOM(neSourceCOM as INeTransitionable);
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
        /// Loads a placeholder source. Without a media name it loads bitmap content or builds a
        /// composite proxy from group content. With one, it resolves a hidden library asset,
        /// rebuilding the path when needed. Then the base load, AssetIndex, effects and fade-in
        /// follow.
        /// </summary>
        internal static void FromSourceCOM(this PlaceholderItem placeholderItem, NeTimelineSource neSourceCOM)
        {
            try
            {
                if (placeholderItem != null && neSourceCOM != null)
                {


                    // fileName keeps the original media name even if the source's MediaName is
                    // rewritten below.
                    string fileName = neSourceCOM.MediaName;
                    if (fileName == null)
                    {
                        // Without a media name the content decides the load path.
                        INeTimelineSourceEx neExSource = neSourceCOM as INeTimelineSourceEx;
                        if (neExSource != null)
                        {

                            // Bitmap content only provides a path. No asset is assigned in this
                            // branch.
                            if (neExSource.Content is INeBMPHandleContent)
                            {
                                fileName = (neExSource.Content as INeBMPHandleContent).Path;
                            }
                            else if (neExSource.Content is INeTimelineGroupContent)
                            {
                                // The proxy composite is created with the placeholder as its
                                // parent.
                                CompositeItem tempItem = new CompositeItem(placeholderItem, placeholderItem.FrameRate);
                                tempItem.LoadBasicEffects();
                                // Basic effects are loaded first. The nested tracks are then
                                // rebuilt through the private group loader.
                                tempItem.FromTimelineGroupCOM((neExSource.Content as INeTimelineGroupContent).TimelineGroup);
                                INeCustomData proxyCustomData = neSourceCOM as INeCustomData;
                                if (proxyCustomData != null)
                                {
                                    // The thumbnail position and color-space flag are restored
                                    // onto the proxy, not onto the placeholder.
                                    if (proxyCustomData.HasData(Guid_ThumbnailPos))
                                    {
                                        tempItem.ThumbnailPos = (long)proxyCustomData.GetData(Guid_ThumbnailPos);
                                    }

                                    if (proxyCustomData.HasData(Guid_UseAlphaColorSpace))
                                    {
                                        tempItem.UseAlphaColorSpace = (bool)proxyCustomData.GetData(Guid_UseAlphaColorSpace);
                                    }

                                    // The default name belongs to the placeholder itself.
                                    if (proxyCustomData.HasData(Guid_PlaceholderDefaultName))
                                    {
                                        placeholderItem.DefaultFullName = (string)proxyCustomData.GetData(Guid_PlaceholderDefaultName);
                                    }
                                }

                                // Assigned only after the proxy is fully built.
                                placeholderItem.ProxyItem = tempItem;
                            }

                        }
                        else
                        {
                            // A source with no name and no extended content cannot be loaded.
                            throw new NVInvalidNodeException("Load placeholder file failed, the image file name is empty!");
                        }
                    }
                    else
                    {
                        AssetId assetId = null;
                        // Without a timeline, assetId stays null and the load fails.
                        Timeline timeline = placeholderItem.FindParent<Timeline>();
                        if (timeline != null)
                        {
                            // Placeholders are looked up among the library's hidden assets, not
                            // among its media assets.
                            assetId = timeline.MyLibrary.GetHiddenAsset(neSourceCOM.MediaName);
                            // Contains is an ordinal, case-sensitive check on the full media name.
                            if (neSourceCOM.MediaName.Contains("Placeholder"))
                            {
                                // When the hidden asset is not found, the file name is looked up
                                // under Effect\Placeholders\ next to the running executable.
                                if (assetId == null)
                                {
                                    // LastIndexOf returns -1 when there is no backslash, and
                                    // Substring(0) then keeps the whole name. For example,
                                    // dir\Placeholder_A.png gives Placeholder_A.png.
                                    int lastIndex = neSourceCOM.MediaName.LastIndexOf("\\");
                                    string shortName = neSourceCOM.MediaName.Substring(lastIndex + 1);
                                    // The directory comes from the main module's file path, with
                                    // its trailing backslash kept.
                                    string appPath = Process.GetCurrentProcess().MainModule.FileName;
                                    int lastAppIndex = appPath.LastIndexOf("\\");
                                    string tempPath = appPath.Substring(0, lastAppIndex + 1);

                                    // This rewrites the engine source's MediaName. fileName still
                                    // holds the old value, so the compare below flags the timeline
                                    // as modified.
                                    neSourceCOM.MediaName = tempPath + "Effect\\Placeholders\\" + shortName;                  
                                    assetId = timeline.MyLibrary.GetHiddenAsset(neSourceCOM.MediaName);

                                }
                                // These placeholders get AssetIndex -1 unless a stored index
                                // overrides it further down.
                                placeholderItem.AssetIndex = -1;
                            }
                        }

                        // A placeholder that cannot be resolved is reported through the catch.
                        if (assetId == null)
                            throw new NVInvalidNodeException("Load image file " + fileName + " failed!");

                        // Multiplying by 1.0 forces double division. For example, 1920x1080 gives
                        // about 1.778.
                        placeholderItem.AspectRatio = (1.0 * assetId.MediaAsset.Resolution.Width / assetId.MediaAsset.Resolution.Height);
                        placeholderItem.AssetID = assetId;
                        IMediaAsset mediaAsset = placeholderItem.MediaAsset;

                        if (timeline != null)
                        {
                            // Case-insensitive compare. A rewritten or otherwise different
                            // resolved path marks the timeline as modified.
                            if (string.Compare(fileName, mediaAsset.FullName, true) != 0)
                            {
                                timeline.IsModified = true;
                            }
                        }
                    }

                    ((MediaItem)placeholderItem).FromSourceCOM(neSourceCOM);

                    // A stored AssetIndex, unboxed as int, overrides the -1 set above.
                    INeCustomData neCustomData = neSourceCOM as INeCustomData;
                    // The same key marks the source as a placeholder on load.
                    if (neCustomData != null && neCustomData.HasData(Guid_Placeholder))
                    {
                        placeholderItem.AssetIndex = (int)neCustomData.GetData(Guid_Placeholder);
                    }


                    // Effects and the fade-in load last.
                    placeholderItem.FromEffectableCOM(neSourceCOM as INeEffectable);
                    placeholderItem.FromTransitionableCOM(neSourceCOM as INeTransitionable);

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
        /// Loads a composite source: base timing, nested items from the group content, native
        /// length, offsets, MovieWizard metadata, effects and fade-in. Zoomed offsets are applied
        /// at the end.
        /// </summary>
        internal static void FromSourceCOM(this CompositeItem compositeItem, NeTimelineSource neSourceCOM)
        {
            try
            {
                if (compositeItem != null && neSourceCOM != null)
                {
                    ((SourceItem)compositeItem).FromSourceCOM(neSourceCOM);

                    // A source without group content still gets offsets and metadata, but no
                    // nested items.
                    INeTimelineGroupContent neGroupContentCOM = ((INeTimelineSourceEx)neSourceCOM).Content as INeTimelineGroupContent;
                    if (neGroupContentCOM != null)
                    {
                        // The private loader turns each nested track into an indexed list of
                        // items.
                        compositeItem.FromTimelineGroupCOM(neGroupContentCOM.TimelineGroup);

                        // The native length comes from the nested group's duration, unless a
                        // stored value overrides it.
                        compositeItem.NativeMediaDuration = ((INeTimelineGroup)neGroupContentCOM.TimelineGroup).Duration.DurationToFrameCount(compositeItem.FrameRate);
                        // As elsewhere, a missing key keeps the computed value.
                        compositeItem.NativeMediaDuration = (neSourceCOM as INeCustomData).GetCustomData<long>(Guid_NativeDuration, compositeItem.NativeMediaDuration);
                    }

                    // Offsets are derived from the media time, as in the video loader.
                    compositeItem.LeftOffset = neSourceCOM.MediaTime.StartTime.ToFrameDuration(compositeItem.FrameRate);
                    compositeItem.LeftOffset1X = (neSourceCOM as INeCustomData).GetCustomData<long>(Guid_LeftOffset1X, compositeItem.LeftOffset);
                    // The right offset is derived only when the media stops before the native
                    // length.
                    long stopTime = neSourceCOM.MediaTime.StopTime.ToFrameDuration(compositeItem.FrameRate);
                    // For example, native length 500 and stop 450 give a RightOffset of 50.
                    if (compositeItem.NativeMediaDuration > stopTime)
                    {
                        compositeItem.RightOffset = compositeItem.NativeMediaDuration - stopTime;
                    }
                    compositeItem.RightOffset1X = (neSourceCOM as INeCustomData).GetCustomData<long>(Guid_RightOffset1X, compositeItem.RightOffset);

                    INeCustomData neCustomData = neSourceCOM as INeCustomData;
                    if (neCustomData != null)
                    {
                        // thumbnail path.
                        if (neCustomData.HasData(Guid_Thumbnail))
                        {
                            string thumbnailPath = neCustomData.GetData(Guid_Thumbnail) as string;
                            if (thumbnailPath != null)
                            {
                                compositeItem.ThumbnailFile = thumbnailPath;
                            }
                        }

                        if (neCustomData.HasData(Guid_ThumbnailPos))
                        {
                            compositeItem.ThumbnailPos = (long)neCustomData.GetData(Guid_ThumbnailPos);
                        }

                        // default filter.
                        if (neCustomData.HasData(Guid_UseAlphaColorSpace))
                        {
                            compositeItem.UseAlphaColorSpace = (bool)neCustomData.GetData(Guid_UseAlphaColorSpace);
                        }

                        // name
                        if (neCustomData.HasData(Guid_Name))
                        {
                            string tmpVal = neCustomData.GetData(Guid_Name) as string;
                            if (tmpVal != null)
                            {
                                compositeItem.Name = tmpVal;
                            }
                        }

                        // linked item
                        if (neCustomData.HasData(Guid_LinkId))
                        {
                            // The audio object stored under the link key goes into the composite's
                            // own audio items.
                            AudioItem tmpItem = neCustomData.GetData(Guid_LinkId) as AudioItem;
                            if (tmpItem != null)
                            {
                                // The audio item is inserted into the composite.
                                compositeItem.InsertAudioItem(tmpItem);
                            }
                            // The base load may have set LinkedItem from this same key, and
                            // clearing it keeps the audio only in the composite's audio items.
                            compositeItem.LinkedItem = null;
                        }
                    }
                    // Effects and the fade-in load before IsZoomed is read.
                    compositeItem.FromEffectableCOM(neSourceCOM as INeEffectable);
                    compositeItem.FromTransitionableCOM(neSourceCOM as INeTransitionable);
                    // Zoomed composites get their stored offsets last, replacing the values
                    // derived from the media time.
                    if(compositeItem.IsZoomed)
                    {
                        compositeItem.LeftOffset = (neSourceCOM as INeCustomData).GetCustomData<long>(Guid_LeftOffset, compositeItem.LeftOffset);
                        compositeItem.RightOffset = (neSourceCOM as INeCustomData).GetCustomData<long>(Guid_RightOffset, compositeItem.RightOffset);
                    }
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
        #endregion

        #region From Item TL2
        /// <summary>
        /// Loads an engine effect into an effect item and returns false when the item cannot be
        /// used. Custom effects get their asset, timing, priority, properties and flags; basic
        /// types copy only their own dynamic property section. Key frames load in both cases.
        /// </summary>
        internal static bool FromEffectCOM(this EffectItem effectItem, NeTimelineEffect neEffectCOM)
        {
            try
            {
                if (effectItem != null && neEffectCOM != null)
                {
                    // Custom effects carry their own timing. Basic effects share their item's
                    // timing.
                    if (effectItem.EffectType == EffectType.Custom)
                    {
                        // A missing asset drops the effect. The callers then do not insert it.
                        effectItem.AssetID = LibraryHelper.GetEffectAssetId((INeTimelineEffectBase)neEffectCOM);
                        // This is the only path that returns false for non-null inputs.
                        if (effectItem.AssetID == null)
                        {
                            NVTrace.TraceOutput("The video/audio effect GUID {0} is missing, it will be dropped.", neEffectCOM.GUID);
                            return false;
                        }

                        REFERENCE_TIME_SPAN timelineTime = neEffectCOM.TimelineTime;
                        // Timing is converted as in SourceItem.FromSourceCOM, and the duration is
                        // written to the private field by reflection.
                        effectItem.StartTime = timelineTime.StartTime.ToFrameDuration(effectItem.FrameRate);
                        ReflectionHelpers.SetPrivateInstanceFieldValue<VisualItem>(effectItem, "_duration", 
                            timelineTime.StopTime.ToFrameDuration(effectItem.FrameRate) - effectItem.StartTime);

                        effectItem.NativeMediaDuration = (timelineTime.StopTime - timelineTime.StartTime).DurationToFrameCount(effectItem.FrameRate);


                        // The engine priority is kept, so the loaded order matches the sorted
                        // engine order.
                        effectItem.Priority = neEffectCOM.Priority;

                        // The full property config is copied, then ReSetEffectProperty applies it
                        // to the item.
                        effectItem.FXPropertyConfig.CopyFrom(neEffectCOM.PropertyConfig);
                        effectItem.ReSetEffectProperty();

                        // A missing key keeps the item's current IsApplyToAll value.
                        effectItem.IsApplyToAll = (neEffectCOM as INeCustomData).GetCustomData<bool>(Guid_IsApplyToAll, effectItem.IsApplyToAll);
                        INeCustomData customData = neEffectCOM as INeCustomData;

                        // The theme flag restores the MovieWizard group, matching what ToEffectCOM
                        // writes.
                        if((customData != null) && customData.HasData(Guid_MovieThemeAssetID) && (bool)customData.GetData(Guid_MovieThemeAssetID))
						{
							effectItem.GroupType = ItemGroupType.MovieWizard;
						}
                    }
                    else
                    {
                        try
                        {
                            // AudioLevel uses property manager 0, and every other basic type uses
                            // its numeric EffectType. Failures in this copy are ignored by the
                            // empty catch, and the method still loads key frames and returns true.
                            uint effectType = effectItem.EffectType == EffectType.AudioLevel ? 0 : (uint)effectItem.EffectType;
                            // Both sides are cast to the extended config interface to reach the
                            // per-type managers.
                            NFX.IFXDynamicPropertyManager pmgr =
                                ((NFX.IFXPropertyConfigEx)neEffectCOM.PropertyConfig).GetDynamicPropertyManager(effectType);
                            ((NFX.IFXPropertyConfigEx)effectItem.FXPropertyConfig).GetDynamicPropertyManager(effectType).CopyFrom(pmgr);

                        }
                        catch
                        {

                        }
                    }
                    // Key frames are rebuilt from the item's property config after either path.
                    effectItem.KeyFrameSet.LoadFromNee(effectItem.FXPropertyConfig);
                    // A sticky end key frame turns key frames on internally.
                    if (effectItem.KeyFrameSet.EndStickyKeyFrame != null)
                    {
                        effectItem.IsKeyFrameEnableInternal = true;
                    }
                    // Reached for both custom and basic effects once the load completes.
                    return true;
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

            // Returned for null inputs or after a swallowed exception.
            return false;
        }
        /// <summary>
        /// Loads a transition's timing, asset and properties into an existing transition item.
        /// Missing assets fall back rather than dropping the transition.
        /// </summary>
        internal static void FromTransitionCOM(this TransitionItem transitionItem, NeTimelineTransition neTransitionCOM)
        {
            try
            {
                if (transitionItem != null && neTransitionCOM != null)
                {
                    // Start and duration are converted at the transition's frame rate.
                    transitionItem.StartTime = (neTransitionCOM.TimelineTime.StartTime).ToFrameDuration(transitionItem.FrameRate);
                    transitionItem.Duration = (neTransitionCOM.TimelineTime.StopTime - neTransitionCOM.TimelineTime.StartTime).ToFrameDuration(transitionItem.FrameRate);
                    transitionItem.NativeMediaDuration = (neTransitionCOM.TimelineTime.StopTime - neTransitionCOM.TimelineTime.StartTime).DurationToFrameCount(transitionItem.FrameRate);
                    // Crossfade transitions look up their asset with a sub id derived from the
                    // item, while others look up by the effect's GUID.
                    if (neTransitionCOM.GUID == EffectGuids.CrossfadeEffect)
                    {
                        transitionItem.AssetID = LibraryHelper.GetEffectAssetId(neTransitionCOM.GUID, transitionItem.GetSubIdFromTransitionItem());
                    }
                    else
                    {
                        transitionItem.AssetID = LibraryHelper.GetEffectAssetId((INeTimelineEffectBase)neTransitionCOM);
                    }

                    // A missing asset is not fatal here, unlike missing custom effects in
                    // FromEffectCOM.
                    if (transitionItem.AssetID == null)
                    {
                        NVTrace.TraceOutput("The transition {0} is missing, it will be replaced with Cross-fade.", neTransitionCOM.GUID);
                        // Falls back to the asset for a fixed GUID with sub id -1, so the
                        // transition is kept rather than dropped.
                        transitionItem.AssetID = LibraryHelper.GetEffectAssetId(new Guid("D0599811-F6CA-4e9b-8D26-02A3C35C9559"), -1);
                    }

                    // Properties are copied into the item's own engine transition, which
                    // ToTransitionCOM later exports.
                    transitionItem.NeTransitionCOM.PropertyConfig.CopyFrom(neTransitionCOM.PropertyConfig);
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
        #endregion

        #region Private method
        /// <summary>
        /// Rebuilds a composite's nested items from its group. Each engine track is loaded into a
        /// temporary VideoTrack on the same timeline, then its items are added to the composite
        /// under a running index. Only video groups are read.
        /// </summary>
        private static void FromTimelineGroupCOM(this CompositeItem compositeItem, NeTimelineGroup neTimelineGroupCOM)
        {
            try
            {
                if (compositeItem != null && neTimelineGroupCOM != null)
                {
                    if (neTimelineGroupCOM.Type == TLGroupType.TLGroupVideo)
                    {
                        // The index counts only the tracks that produced items, so empty tracks
                        // leave no gap. For example, tracks with 2, 0 and 1 items fill indexes 0
                        // and 1.
                        int tempIndex = 0;
                        for (int vtrackIndex = 0; vtrackIndex < neTimelineGroupCOM.VTracksCount; vtrackIndex++)
                        {
                            INeTimelineVTrack neDescVTrackCOM = neTimelineGroupCOM.GetVTrack(vtrackIndex);
                            if (neDescVTrackCOM != null)
                            {
                                // Both composition and plain vtrack layouts are handled, as in the
                                // timeline loader.
                                INeTimelineComposition neVTrackCOM = neDescVTrackCOM as INeTimelineComposition;
                                if (neVTrackCOM != null)
                                {
                                    for (int trackIndex = 0; trackIndex < neVTrackCOM.VTracksCount; trackIndex++)
                                    {
                                        NeTimelineTrack neTrackCOM = neVTrackCOM.GetVTrack(trackIndex) as NeTimelineTrack;
                                        if (neTrackCOM != null)
                                        {
                                            // Without a timeline, this track's items are skipped.
                                            Timeline timeline = compositeItem.FindParent<Timeline>();
                                            if (timeline != null)
                                            {
                                                // The temporary track gets the timeline's frame rate
                                                // before loading, so item timing converts at that
                                                // rate.
                                                VideoTrack tempVTrack = new VideoTrack(string.Empty, timeline);
                                                tempVTrack.FrameRate = timeline.FrameRate;
                                                tempVTrack.FromTrackCOM(neTrackCOM);
                                                // A track that loaded no items does not advance the
                                                // index.
                                                if (tempVTrack.Items.Count > 0)
                                                {
                                                    foreach (VisualItem item in tempVTrack.Items)
                                                    {
                                                        // Every item from one engine track shares the same
                                                        // index.
                                                        compositeItem.Add(tempIndex, item);
                                                    }


                                                    // The index advances once per non-empty track.
                                                    tempIndex += 1;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // The plain-track layout uses the same temporary-track load.
                                    NeTimelineTrack neTrackCOM = neDescVTrackCOM as NeTimelineTrack;
                                    if (neTrackCOM != null)
                                    {
                                        Timeline timeline = compositeItem.FindParent<Timeline>();
                                        if (timeline != null)
                                        {
                                            VideoTrack tempVTrack = new VideoTrack(string.Empty, timeline);
                                            tempVTrack.FrameRate = timeline.FrameRate;
                                            tempVTrack.FromTrackCOM(neTrackCOM);
                                            if (tempVTrack.Items.Count > 0)
                                            {

                                                foreach (VisualItem item in tempVTrack.Items)
                                                {
                                                    compositeItem.Add(tempIndex, item);
                                                }
                                                tempIndex += 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                NVTrace.ExceptionOutput(exc);
                if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                {
                    throw exc;
                }
            }
        }
        /// <summary>
        /// Adds a timeline effect to a composition. A null effect, returned for effects outside the
        /// marks, is skipped.
        /// </summary>
        private static void AddEffectCOM(this NeTimelineComposition neTimelineComposition, NeTimelineEffect neTimelineEffect)
        {
            INeEffectable neEffectableCOM = neTimelineComposition as INeEffectable;
            if (neEffectableCOM != null && neTimelineEffect != null)
            {
                neEffectableCOM.AddEffect(neTimelineEffect);
            }
        }
        /// <summary>
        /// The track overload takes the interface, and the is check skips both null and
        /// non-NeTimelineEffect values.
        /// </summary>
        private static void AddEffectCOM(this NeTimelineTrack neTimelineTrackCOM, INeTimelineEffect neEffectCOM)
        {
            INeEffectable neEffectableCOM = neTimelineTrackCOM as INeEffectable;
            // A null from ToEffectCOM fails the is check and is ignored.
            if (neEffectableCOM != null && neEffectCOM is NeTimelineEffect)
            {
                neEffectableCOM.AddEffect((NeTimelineEffect)neEffectCOM);
            }
        }
        /// <summary>
        /// A null effect is skipped, so sources need no null checks at their call sites.
        /// </summary>
        private static void AddEffectCOM(this NeTimelineSource neSourceCOM, NeTimelineEffect neEffectCOM)
        {
            INeEffectable neEffectableCOM = neSourceCOM as INeEffectable;
            if (neEffectableCOM != null && neEffectCOM != null)
            {
                neEffectableCOM.AddEffect(neEffectCOM);
            }
        }
        /// <summary>
        /// A null transition, returned when outside the marks, is skipped.
        /// </summary>
        private static void AddTransitionCOM(this NeTimelineSource neSourceCOM, NeTimelineTransition neTransitionCOM)
        {
            INeTransitionable neTransitionableCOM = neSourceCOM as INeTransitionable;
            if (neTransitionableCOM != null && neTransitionCOM != null)
            {
                neTransitionableCOM.AddTransition(neTransitionCOM);
            }
        }
        /// <summary>
        /// Drops tracks with no sources, so filtered or empty tracks do not appear in the
        /// composition.
        /// </summary>
        private static void AddTrackCOM(this NeTimelineComposition neTimelineComposition, INeTimelineTrack neTimelineTrack)
        {
            // Only non-empty tracks are inserted, always at -1.
            if (neTimelineTrack.SourcesCount > 0)
            {
                neTimelineComposition.AddVTrackBefore((INeTimelineVTrack)neTimelineTrack, -1);
            }
        }
        /// <summary>
        /// Unlike the composition overload, the group overload adds the vtrack even when it is
        /// empty.
        /// </summary>
        private static void AddTrackCOM(this INeTimelineGroup neTimelineGroup, INeTimelineVTrack neTimelineTrack)
        {
            neTimelineGroup.AddVTrackBefore(neTimelineTrack, -1);
        }
        /// <summary>
        /// Treats a track as music when any source's media name ends in .nsla, compared
        /// case-insensitively.
        /// </summary>
        private static bool IsMusicTrack(this NeTimelineTrack neTimelineTrackCOM)
        {
            if (neTimelineTrackCOM != null)
            {
                int sourcesCount = neTimelineTrackCOM.SourcesCount;
                for (int sourceIndex = 0; sourceIndex < sourcesCount; sourceIndex++)
                {
                    NeTimelineSource neSourceCOM = neTimelineTrackCOM.GetSource(sourceIndex);
                    // Empty or null names are skipped. One match is enough.
                    if (!string.IsNullOrEmpty(neSourceCOM.MediaName) && neSourceCOM.MediaName.EndsWith(".nsla", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Reads a typed custom value or returns defaultValue. A null store or a missing key both
        /// return the default.
        /// </summary>
        private static CustomType GetCustomData<CustomType>(this INeCustomData neCustomDataCOM, Guid idData, CustomType defaultValue)
        {
            if (neCustomDataCOM != null && neCustomDataCOM.HasData(idData))
            {
                // (CustomType)object unboxes, so the stored type must match exactly. A boxed int
                // read as long throws InvalidCastException, which reaches the caller's catch.
                return (CustomType)neCustomDataCOM.GetData(idData);
            }

            return defaultValue;
        }
        /// <summary>
        /// Counts the effects whose GUID equals effectGuid. A null or empty container gives 0.
        /// </summary>
        private static int GetEffectCount(INeEffectable neEffectableCOM, Guid effectGuid)
        {
            int count = 0;
            if (neEffectableCOM != null && neEffectableCOM.EffectsCount > 0)
            {
                for (int i = 0; i < neEffectableCOM.EffectsCount; i++)
                {
                    if (neEffectableCOM.GetEffect(i).GUID == effectGuid)
                    {
                        count++;
                    }
                }
            }
            return count;
        }
        /// <summary>
        /// Renumbers effect priorities when top-most or bottom-most effects are present. Top-most
        /// effects come first, then the first linear transform found from index 1, then ordinary
        /// effects, then bottom-most; the container is then rebuilt in that order.
        /// </summary>
        private static void ResetEffectsPriority(NeTimelineSource neSourceCOM)
        {
            INeEffectable neEffectableCOM = neSourceCOM as INeEffectable;
            if (neEffectableCOM != null && neEffectableCOM.EffectsCount > 0)
            {
                try
                {
                    // Starts below every assigned priority.
                    int maxPriority = -1;

                    bool linearTrans = false;
                    bool hasTopMost = false;
                    bool hasBottomMost = false;
                    // The first pass only classifies the effects present.
                    for (int i = 0; i < neEffectableCOM.EffectsCount; i++)
                    {
                        NeTimelineEffect effectCOM = neEffectableCOM.GetEffect(i);
                        if (effectCOM.GUID == EffectGuids.LinearTransformEffect)
                        {
                            linearTrans = true;
                        }
                        else if (EffectGuids.IsTopMostEffects(effectCOM.GUID))
                        {
                            hasTopMost = true;
                        }
                        else if (EffectGuids.IsBottomMostEffects(effectCOM.GUID))
                        {
                            hasBottomMost = true;
                        }
                    }

                    // With neither top-most nor bottom-most effects, priorities and order are left
                    // as they are, and no rebuild happens.
                    if (!hasTopMost && !hasBottomMost)
                    {
                        return;
                    }

                    // Numbering starts after 0 when a linear transform exists, and at 0 otherwise.
                    int standardPriority = linearTrans ? 0 : -1;
                    maxPriority = standardPriority;

                    int curPriority = standardPriority;
                    // Example: with a linear transform at index 0 and effects A (ordinary), T
                    // (top-most) and B (bottom-most), T gets 1, A gets 2 and B gets 3. Without a
                    // linear transform, T gets 0, A 1 and B 2.
                    if (hasTopMost)
                    {
                        for (int i = 0; i < neEffectableCOM.EffectsCount; i++)
                        {
                            NeTimelineEffect effectCOM = neEffectableCOM.GetEffect(i);
                            if (EffectGuids.IsTopMostEffects(effectCOM.GUID))
                            {
                                effectCOM.Priority = ++curPriority;
                            }
                        }
                        maxPriority = curPriority;
                    }

                    if (linearTrans)
                    {
                        // The search starts at index 1, so a linear transform at index 0 keeps its
                        // existing priority, and only the first one found after it is renumbered.
                        for (int index = 1; index < neEffectableCOM.EffectsCount; index++)
                        {
                            NeTimelineEffect effect = neEffectableCOM.GetEffect(index);
                            if (effect.GUID == EffectGuids.LinearTransformEffect)
                            {
                                effect.Priority = ++maxPriority;
                                break;
                            }
                        }
                    }


                    // Ordinary effects, that is neither linear transform nor top-most nor
                    // bottom-most, are numbered next in container order.
                    if (maxPriority >= 0 || hasBottomMost)
                    {
                        for (int i = 0; i < neEffectableCOM.EffectsCount; i++)
                        {
                            NeTimelineEffect effectCOM = neEffectableCOM.GetEffect(i);
                            if (effectCOM.GUID != EffectGuids.LinearTransformEffect
                                && !EffectGuids.IsTopMostEffects(effectCOM.GUID)
                                && !EffectGuids.IsBottomMostEffects(effectCOM.GUID))
                            {
                                effectCOM.Priority = ++maxPriority;
                            }
                        }



                        // Bottom-most effects get the highest numbers, so they sort last.
                        if (hasBottomMost)
                        {
                            for (int i = 0; i < neEffectableCOM.EffectsCount; i++)
                            {
                                NeTimelineEffect effectCOM = neEffectableCOM.GetEffect(i);
                                if (EffectGuids.IsBottomMostEffects(effectCOM.GUID))
                                {
                                    effectCOM.Priority = ++maxPriority;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Runs even if renumbering threw, since that exception is swallowed.
                RebuildEffectsByPriority(neSourceCOM);
            }
        }

        /// <summary>
        /// Re-inserts a source's effects in ascending priority. Repeated fast/slow-motion or
        /// stabilize effects with the same GUID keep only their first occurrence.
        /// </summary>
        private static void RebuildEffectsByPriority(NeTimelineSource neSourceCOM)
        {
            INeEffectable neEffectableCOM = neSourceCOM as INeEffectable;
            if (neEffectableCOM != null && neEffectableCOM.EffectsCount > 0)
            {
                try
                {
                    // The effects are copied out first, because the container is cleared before
                    // re-adding.
                    List<NeTimelineEffect> tempEffects = new List<NeTimelineEffect>(neEffectableCOM.EffectsCount);
                    for (int i = 0; i < neEffectableCOM.EffectsCount; i++)
                    {
                        NeTimelineEffect effect = neEffectableCOM.GetEffect(i);
                        // Only these two kinds are deduplicated, by GUID. Other effects may appear
                        // several times.
                        if (EffectGuids.IsFastSlowMotion(effect.GUID) || EffectGuids.IsStablizeVideo(effect.GUID))
                        {
                            bool alreadyExported = false;
                            foreach (NeTimelineEffect tempEffect in tempEffects)
                            {
                                if (tempEffect.GUID == effect.GUID)
                                {
                                    alreadyExported = true;
                                    break;
                                }
                            }

                            if (alreadyExported)
                            {
                                continue;
                            }
                        }

                        tempEffects.Add(effect);
                    }

                    // Clears the container. The collected list is the only remaining reference to
                    // the effects.
                    neEffectableCOM.RemoveAllEffects();

                    // List.Sort is not stable, so effects sharing a priority may change relative
                    // order.
                    tempEffects.Sort((item1, item2) =>
                    {
                        if (item1.Priority < item2.Priority) return -1;
                        if (item1.Priority > item2.Priority) return 1;
                        return 0;
                    });

                    // Re-added in ascending priority, so the engine order matches the numbering
                    // from ResetEffectsPriority.
                    foreach (NeTimelineEffect effect in tempEffects)
                    {
                        neEffectableCOM.AddEffect(effect);
                    }

                }
                catch (Exception)
                {
                }
            }
        }

        #endregion
    }
}
