/*
 * Turns picture-in-picture layouts into timeline items and inserts them, and computes the scale
 * percentages used to size a clip against the project frame. A template file is read as text, and
 * PipStringParser rewrites its PiP-specific attributes into the names and absolute values the NEE
 * timeline reader accepts. LoadItemsFromPipTemplate then walks the parsed COM timeline and builds
 * a map from layer index to item lists. GetRidBlackBarsItems builds a map of the same shape from
 * one existing clip instead of a template. ApplyPiPToTimeline places either map on the timeline:
 * in express mode as one composite item, and otherwise as grouped items spread over successive
 * video tracks. The text helpers near the end work on track index Count − 4, which is where
 * ApplyPiPToTimeline puts the composite's text copy when it inserts at Count − 3.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using SelleVan.AssetsManager;
using SelleVan.Assets.Interface;
using SelleVan.Common;
using SelleVan.Editing.Extensions;
using SelleVan.Movie.Interface;
using NEE;

namespace SelleVan.Editing
{
    /// <summary>
    /// All members are static. PipStringParser is the only stateful part, and a new instance is
    /// built for each template load, so no parsing state carries over from one call to the next.
    /// </summary>
    public static class PiPHelper
    {
        public const string CommandUndoRidBlackBars = "UndoRidBlackBars";
        public const string CommandRidBlackBars = "RidBlackBars";

        /// <summary>
        /// IsUnnecessaryEffect compares these ids against EffectItem.NeeGuid. Each string is parsed
        /// into a Guid at comparison time, so the letter case of the hex digits makes no
        /// difference.
        /// </summary>
        private static string[] mArrUnnecessaryEffect = new string[] { "9cf8a448-8b98-4040-b50c-1c45ec13b459", "6b2891fe-55b6-4475-b928-7671208876c2", "8340D354-4256-40e5-9988-2E0DB5B98E80" }; //stop, empty, monochrome
        #region private class
        /// <summary>
        /// To better organize pipRegex behaviors, I decided to put them all in a class and
        /// changed some var names to fit in better with other Editing code from Vista
        /// </summary>
        private class PipStringParser
        {
            #region Constants

            /// <summary>
            /// Each PIP_ constant is a name that appears in template files. The NEE_ constant after
            /// it is the name MatchHandler writes in its place in the rewritten XML.
            /// </summary>
            private const string PIP_TIMELINE = "PiP_Timeline";
            private const string NEE_TIMELINE = "Timeline";
            private const string PIP_METAINFO = "<MetaInfo";

            private const string PIP_START_TIMESTAMP = "start_PiP_TimeStamp";
            private const string NEE_START_TIMESTAMP = "start";

            private const string PIP_STOP_TIMESTAMP = "stop_PiP_TimeStamp";
            private const string NEE_STOP_TIMESTAMP = "stop";

            /// <summary>
            /// The m-prefixed names use a capital S. Regex matching here is case-sensitive, so the
            /// start_/stop_ alternatives of the pattern can never match inside mStart_/mStop_
            /// attributes.
            /// </summary>
            private const string PIP_MSTART_TIMESTAMP = "mStart_PiP_TimeStamp";
            private const string NEE_MSTART_TIMESTAMP = "mStart";

            private const string PIP_MSTOP_TIMESTAMP = "mStop_PiP_TimeStamp";
            private const string NEE_MSTOP_TIMESTAMP = "mStop";

            /// <summary>
            /// This name has no NEE counterpart. MatchHandler records its value and then removes
            /// the whole attribute from the output.
            /// </summary>
            private const string PIP_ASSET_IDX = "PiP_AssetIdx";
            private const string PIP_PLACEHOLDERNAME = "PiP_PlaceHolderName";
            private const string NEE_PLACEHOLDERNAME = "name";

            private const string PIP_KEYPOSITION = "position_PiP_KeyPosition";
            private const string NEE_KEYPOSITION = "position";

            /// <summary>
            /// One alternation covers every construct that gets rewritten. In the timestamp
            /// alternatives, (.\d+)+ takes one arbitrary character and then digits, repeatedly.
            /// Starting at the opening quote, this accepts values such as "1+250", and the closing
            /// quote ends the match. The asset-index alternative allows exactly one character
            /// between the name and the quote (normally '='), with no surrounding spaces, followed
            /// by digits and/or B, F or G letters. The placeholder alternative is lazy, so it stops
            /// at the first closing quote.
            /// </summary>
            private const string PIP_REGEX_PATTERN = @"(" + PIP_TIMELINE + ")" +
                                                     @"|" + PIP_START_TIMESTAMP + @"[\s]*=[\s]*(.\d+)+""" +
                                                     @"|" + PIP_STOP_TIMESTAMP + @"[\s]*=[\s]*(.\d+)+""" +
                                                     @"|(" + PIP_ASSET_IDX + @".""[\d]*[BG]*[FG]*"")" +
                                                     @"|(" + PIP_PLACEHOLDERNAME + @"[\s]*=[\s]*"".*?"")" +
                                                     @"|" + PIP_MSTART_TIMESTAMP + @"[\s]*=[\s]*(.\d+)+""" +
                                                     @"|" + PIP_MSTOP_TIMESTAMP + @"[\s]*=[\s]*(.\d+)+""" +
                                                     @"|" + PIP_KEYPOSITION + @"[\s]*=[\s]*(.\d+)+""";

            /// <summary>
            /// These are sentinel indexes for the "BG" and "FG" tokens of PiP_AssetIdx. Numbered
            /// assets use their parsed number instead.
            /// </summary>
            private const int BG_ASSETINDEX = 255;
            private const int FG_ASSETINDEX = 254;

            #endregion

            #region Members

            /// <summary>
            /// The insert position is in duration units and offsets every start_/stop_ value.
            /// _overallPipDuration is the template length that the x multiplier of each timestamp
            /// scales.
            /// </summary>
            private long _insertPosition;
            /// <summary>
            /// These hold the start and stop of the most recent start_/stop_ attributes.
            /// GetKeyframePositionValue reads them, so each keyframe position is measured against
            /// whichever clip's start and stop came before it in the file.
            /// </summary>
            private long _currentStartTime;
            private long _currentStopTime;
            private long _overallPipDuration;
            private string _pipXmlPath;
            /// <summary>
            /// This is the template's directory with a trailing separator. GetNeeXMLString sets it
            /// before any replacement runs, and NormalizeFilePath uses it to resolve relative
            /// placeholder paths.
            /// </summary>
            private string _pipBaseDir;
            /// <summary>
            /// When non-empty, this file replaces the path of the placeholder tagged BG.
            /// </summary>
            private string _backgroundPicture;

            /// <summary>
            /// The last PiP_AssetIdx attribute sets this, and the next placeholder name reads it.
            /// It is never reset, so a placeholder without its own index uses the previous one, or
            /// 0 before any index has been seen.
            /// </summary>
            private int _currentAssetIndex;

            /// <summary>
            /// Maps each asset index to the resolved path of numbered placeholders. BG placeholders
            /// are also recorded when no background picture was supplied. Only the first path for
            /// each index is stored.
            /// </summary>
            private IDictionary<int, string> _assetIndex2PathMap;
            /// <summary>
            /// Holds the paths of the supplied background and of FG files. LoadItemsFromPipTemplate
            /// builds ImageItems for these instead of PlaceholderItems.
            /// </summary>
            private List<string> _normalFiles;

            #endregion

            #region Constructors

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="pipXmlPath"></param>
            /// <param name="overallPipDuration"></param>
            /// <param name="insertPosition"></param>
            internal PipStringParser(string pipXmlPath, string backgroundPicture, long overallPipDuration, long insertPosition)
            {
                // The constructor only stores its inputs. Nothing is read from disk until
                // GetNeeXMLString runs.
                this._pipXmlPath = pipXmlPath;
                this._overallPipDuration = overallPipDuration;
                this._insertPosition = insertPosition;
                this._backgroundPicture = backgroundPicture;

                this._assetIndex2PathMap = new Dictionary<int, string>();
                this._normalFiles = new List<string>();
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Gets the offset value of a timestamp and adds it to the current insert position.
            /// Timestamps can either be in the form of x.y where x is a multiplier for the overall duration
            /// of the timeline and .y is an offset value in ms to fine tune the timestamp.
            /// Example: "0.5+1000" => nee-time = inserted-time + overallPipDuration * 0.5 + 1000
            /// </summary>
            /// <param name="expression">Timestamp expression to evaluate</param>
            /// <param name="insertPosition">Position to insert (relative to _overallPipDuration)</param>
            /// <returns>Evaluated timestamp</returns>
            private long GetTimestampValue(string expression, long insertPosition)
            {
                // The result starts from insertPosition so that both parsed parts are added as
                // offsets to it.
                double newTime = insertPosition;

                // The attribute names contain no digits or dots, so the search lands inside the
                // quoted value. X greedily takes digits and dots, then Y needs any one character
                // followed by digits. For "1+250", X is "1" and Y is "+250", which gives
                // insertPosition + overall duration + 250.
                Match timeMatcher = Regex.Match(expression, @"(?<X>[\d.\d]+)+(?<Y>.\d+)+");

                if (timeMatcher.Success)
                {
                    double x = 0.0;
                    double y = 0.0;

                    // NumberStyles.Any accepts the leading sign that Y carries. A part that fails
                    // to parse is skipped. If the regex finds nothing, the result is
                    // insertPosition alone.
                    if (double.TryParse(timeMatcher.Groups["X"].Value.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out x))
                    {
                        newTime += x * this._overallPipDuration;
                    }

                    if (double.TryParse(timeMatcher.Groups["Y"].Value.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out y))
                    {
                        newTime += y;
                    }
                }

                // The cast truncates toward zero. For example, 0.3333 × 1000 + 0 becomes 333.
                return (long)newTime;
            }

            /// <summary>
            /// Converts a keyframe position, written like a timestamp, into a fraction of the
            /// current clip's span. With overall 10000 and insert 2000, a start of "0+0" gives 2000
            /// and a stop of "1+0" gives 12000. A position of "0.5+0" then gives (2000 + 5000 + 0 −
            /// 2000) / 10000 = 0.5.
            /// </summary>
            private double GetKeyframePositionValue(string expression)
            {
                double pos = this._insertPosition;

                // This guards the division below. When stop is not after start, no parsing happens
                // and _insertPosition is returned as it is. The same value is returned when the
                // regex finds no match.
                if (this._currentStopTime - this._currentStartTime > 0)
                {
                    Match timeMatcher = Regex.Match(expression, @"(?<X>[\d.\d]+)+(?<Y>.\d+)+");

                    if (timeMatcher.Success)
                    {
                        double x = 0.0;
                        double y = 0.0;

                        if (double.TryParse(timeMatcher.Groups["X"].Value.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out x))
                        {
                            pos += x * this._overallPipDuration;
                        }

                        if (double.TryParse(timeMatcher.Groups["Y"].Value.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out y))
                        {
                            // The clip start is subtracted after the insert position and x ×
                            // overall were added. What remains is the offset from the clip's own
                            // start, which is then divided by the clip span.
                            pos += (y - this._currentStartTime);
                        }

                        pos /= (this._currentStopTime - this._currentStartTime);
                    }
                }

                return pos;

            }

            /// <summary>
            /// Gets the index number of an asset
            /// </summary>
            /// <param name="expression">Asset number</param>
            /// <returns>Asset index on success, -1 otherwise</returns>
            private int GetAssetIndex(string expression)
            {
                // The value stays -1 only when the regex finds no token at all.
                int value = -1;

                // The name PiP_AssetIdx contains no digits and no B, F or G, so the first hit is
                // the value itself. Only the exact tokens "BG" and "FG" map to the sentinels.
                Match indexMatcher = Regex.Match(expression, @"(?<INDEX>[\d]+|[BG]+|[FG]+)");

                if (indexMatcher.Success)
                {
                    string tmp = indexMatcher.Groups["INDEX"].Value.Trim();

                    if (tmp == "BG")
                    {
                        value = PipStringParser.BG_ASSETINDEX;
                    }
                    else if (tmp == "FG")
                    {
                        value = PipStringParser.FG_ASSETINDEX;
                    }
                    else
                    {
                        // TryParse writes 0 when it fails. A letter token other than BG or FG,
                        // such as "G" or "GB", therefore ends up as index 0, not -1.
                        int.TryParse(tmp, NumberStyles.Any, CultureInfo.InvariantCulture, out value);

                    }
                }

                return value;
            }

            /// <summary>
            /// Normalizes a filepath. Replaces relative paths by fully qualified ones.
            /// </summary>
            /// <param name="expression">Filepath to process</param>
            /// <returns>fully qualified filepath on success, original filepath otherwise</returns>
            private string NormalizeFilePath(string expression)
            {
                StringBuilder tmp = new StringBuilder();

                // PATH is the text between the first pair of quotes in the matched attribute. When
                // there are no quotes, the attribute is copied through unchanged.
                Match placeHolderNameMatcher = Regex.Match(expression, @"""(?<PATH>.*?)""");

                if (placeHolderNameMatcher.Success)
                {
                    // For a BG placeholder with a supplied background, that file is substituted
                    // and listed as a normal file. The template's own path is discarded and
                    // nothing is added to the index map.
                    if (this._currentAssetIndex == PipStringParser.BG_ASSETINDEX && !string.IsNullOrEmpty(this._backgroundPicture))
                    {
                        tmp.Append(@"" + NEE_PLACEHOLDERNAME + "=\"" + this._backgroundPicture + "\"");
                        this._normalFiles.Add(this._backgroundPicture);
                    }
                    else if (this._currentAssetIndex == PipStringParser.FG_ASSETINDEX)
                    {
                        // FG paths are resolved against the template directory. Building a Uri
                        // normalizes segments such as "." and "..", and LocalPath turns the result
                        // back into a file-system path.
                        Uri path = new Uri(this._pipBaseDir + placeHolderNameMatcher.Groups["PATH"].Value.Trim());
                        tmp.Append(@"" + NEE_PLACEHOLDERNAME + "=\"" + path.LocalPath + "\"");
                        this._normalFiles.Add(path.LocalPath);
                    }
                    else
                    {
                        Uri path = null;
                        // This branch handles numbered assets, and BG when no background was
                        // given. If the package installation path is set, leading '.' and '\'
                        // characters are trimmed before appending, so ".\a.png" becomes "a.png".
                        // Otherwise the path is resolved against the template directory, as for
                        // FG.
                        if (!string.IsNullOrEmpty(EllemexSolution.Instance.BasicPiPPackageInstallationPath))
                        {
                            path = new Uri(EllemexSolution.Instance.BasicPiPPackageInstallationPath + (placeHolderNameMatcher.Groups["PATH"].Value.TrimStart(new char[] { '.', '\\' })));
                        }
                        else
                        {
                            path = new Uri(this._pipBaseDir + placeHolderNameMatcher.Groups["PATH"].Value.Trim());
                        }

                        tmp.Append(@"" + NEE_PLACEHOLDERNAME + "=\"" + path.LocalPath + "\"");

                        // A later placeholder with an index already in the map still has its
                        // attribute rewritten, but its path is not recorded. QueryAssetIndex
                        // therefore knows only the first path for each index.
                        if (!this._assetIndex2PathMap.ContainsKey(this._currentAssetIndex))
                        {
                            this._assetIndex2PathMap.Add(this._currentAssetIndex, path.LocalPath);
                        }
                    }

                }
                else
                {
                    tmp.Append(expression);
                }

                return tmp.ToString();
            }

            /// <summary>
            /// Callback method for regex pattern matching/replace
            /// </summary>
            /// <param name="theMatch">RegEx Group containing all the matches</param>
            /// <returns>string containing the replacement for a match. Empty on fail</returns>
            private string MatchHandler(Match theMatch)
            {
                // Regex.Replace calls this once per match, in document order. State set here
                // (start/stop times and asset index) therefore applies only to attributes that
                // come later in the file. The other checks use StartsWith because each alternative
                // begins with its attribute name.
                if (theMatch.Value.Contains(PIP_TIMELINE))
                {
                    return theMatch.Value.Replace(PIP_TIMELINE, NEE_TIMELINE);
                }

                // start_/stop_ values are offset by the insert position. They are also stored so
                // that later keyframe positions can be measured against this clip.
                if (theMatch.Value.StartsWith(PIP_START_TIMESTAMP))
                {
                    this._currentStartTime = this.GetTimestampValue(theMatch.Value, this._insertPosition);
                    return theMatch.Value.Replace(theMatch.Value, NEE_START_TIMESTAMP + @"=""" + this._currentStartTime + @"""");
                }

                if (theMatch.Value.StartsWith(PIP_STOP_TIMESTAMP))
                {
                    this._currentStopTime = this.GetTimestampValue(theMatch.Value, this._insertPosition);
                    return theMatch.Value.Replace(theMatch.Value, NEE_STOP_TIMESTAMP + @"=""" + this._currentStopTime + @"""");
                }

                if (theMatch.Value.StartsWith(PIP_ASSET_IDX))
                {
                    // The recorded index is consumed by the next PiP_PlaceHolderName in the file,
                    // and returning empty deletes this attribute.
                    this._currentAssetIndex = this.GetAssetIndex(theMatch.Value);
                    //remove asset_index tag 
                    return string.Empty;
                }

                if (theMatch.Value.StartsWith(PIP_PLACEHOLDERNAME))
                {
                    return this.NormalizeFilePath(theMatch.Value);
                }

                // mStart/mStop are evaluated with an insert position of 0. Their values carry only
                // x × overall + y, without the timeline insert offset.
                if (theMatch.Value.StartsWith(PIP_MSTART_TIMESTAMP))
                {
                    return theMatch.Value.Replace(theMatch.Value, @"" + NEE_MSTART_TIMESTAMP + @"=""" + this.GetTimestampValue(theMatch.Value, 0).ToString(CultureInfo.InvariantCulture) + @"""");
                }

                if (theMatch.Value.StartsWith(PIP_MSTOP_TIMESTAMP))
                {
                    return theMatch.Value.Replace(theMatch.Value, @"" + NEE_MSTOP_TIMESTAMP + @"=""" + this.GetTimestampValue(theMatch.Value, 0).ToString(CultureInfo.InvariantCulture) + @"""");
                }
                if (theMatch.Value.StartsWith(PIP_KEYPOSITION))
                {
                    // The invariant culture keeps '.' as the decimal separator of the fractional
                    // position whatever the current culture is.
                    return theMatch.Value.Replace(theMatch.Value, @"" + NEE_KEYPOSITION + @"=""" + this.GetKeyframePositionValue(theMatch.Value).ToString(CultureInfo.InvariantCulture) + @"""");
                }

                // This line is reached only when a match fits none of the checks above, and the
                // matched text is then deleted.
                return string.Empty;
            }

            /// <summary>
            /// Returns true only when a BG path was recorded in the index map, which happens only
            /// when no background picture was supplied. The comparison ignores case under the
            /// current culture.
            /// </summary>
            internal bool IsBackgroundPicture(string filePath)
            {
                string value = string.Empty;
                if (this._assetIndex2PathMap.TryGetValue(PipStringParser.BG_ASSETINDEX, out value))
                {
                    if (string.Compare(value, filePath, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// An exact, case-sensitive membership test against the background and FG paths
            /// gathered during GetNeeXMLString.
            /// </summary>
            internal bool IsNormalPicture(string filePath)
            {
                return this._normalFiles.Contains(filePath);
            }

            /// <summary>
            /// A reverse lookup over the index map, ignoring case. It returns -1 when no numbered
            /// or BG placeholder resolved to that path, and it is only meaningful after
            /// GetNeeXMLString has run.
            /// </summary>
            internal int QueryAssetIndex(string filePath)
            {
                foreach (var item in this._assetIndex2PathMap)
                {
                    if (string.Compare(item.Value, filePath, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        return item.Key;
                    }
                }

                return -1;
            }

            #endregion
            #region Internal Methods

            /// <summary>
            /// Gets the Nee-Xml string for an original PiP-Xml file
            /// </summary>
            /// <returns>string containing the nee-xml text, emtpy string on fail</returns>
            internal string GetNeeXMLString()
            {
                // TrimEnd drops a trailing backslash so that GetDirectoryName returns the folder
                // containing the file. For example, C:\t\pip.xml gives C:\t, and appending the
                // separator gives C:\t\. This must happen before the replace because
                // NormalizeFilePath reads it.
                this._pipBaseDir = Path.GetDirectoryName(this._pipXmlPath.TrimEnd('\\'));
                this._pipBaseDir += Path.DirectorySeparatorChar;

                string fullText = null;

                // The file is read outside the try block, so a missing or unreadable file throws
                // to the caller instead of producing an empty string.
                using (StreamReader reader = new StreamReader(this._pipXmlPath))
                {

                    fullText = reader.ReadToEnd();

                }

                string outStr = string.Empty;

                try
                {
                    Regex regex = new Regex(PIP_REGEX_PATTERN, RegexOptions.Multiline);
                    // Every match goes through MatchHandler. Besides producing the rewritten text,
                    // this fills the maps that IsNormalPicture and QueryAssetIndex read later.
                    // Only ArgumentNullException is caught, and in that case the empty string is
                    // returned.
                    outStr = regex.Replace(fullText, delegate (Match m) { return MatchHandler(m); });

                }
                catch (ArgumentNullException ex)
                {
                    NVTrace.ExceptionOutput(ex);
                }

                return outStr;
            }

            #endregion
        }
        #endregion
        public static IDictionary<int, IList<VisualItem>> ParsePIPWizard(string pipXmlPath, string backgroundPicture, long overallPipDuration, long currentInsertTime, Timeline timeline)
        {
            // Returns null for an empty path or a null timeline, before any file is touched.
            if (string.IsNullOrEmpty(pipXmlPath) || timeline == null)
            {
                return null;
            }

            // currentInsertTime is a frame count and is converted to duration units at the
            // timeline's frame rate. overallPipDuration is passed on unchanged.
            long relFrameTime = RefTime.FrameCountToDuration(currentInsertTime, timeline.FrameRate);
            IDictionary<int, IList<VisualItem>> ret = LoadItemsFromPipTemplate(pipXmlPath, backgroundPicture, overallPipDuration, relFrameTime, timeline);

            return ret;
        }

        /// <summary>
        /// Places a layer map on the timeline at currentTime. In express mode all layers become one
        /// CompositeItem on a single video track, and its first text and audio items are placed on
        /// the neighbouring tracks. Otherwise each non-empty layer goes to its own video track, one
        /// index lower per layer, and all items share one new group id.
        /// </summary>
        public static void ApplyPiPToTimeline(Timeline timeline, IDictionary<int, IList<VisualItem>> pipItemMap, string backgroundPicture, string pipThumbnail, long overallPipDuration, long currentTime, TrackOperateMode mode, string groupName = "", bool isRidBlackEdge = false, LabelType label = LabelType.Transparent)
        {
            // This is the starting track index. If it is 0 or less, or the track there is not a
            // VideoTrack, a new track is added and TopVideoTrack is used instead.
            int trackToInsert = timeline.Tracks.Count - 3;

            // The keys are copied into a list so the professional branch can walk the layers by
            // position while it retries on other tracks.
            IList<int> indexKeys = new List<int>(pipItemMap.Keys.Count);
            foreach (var index in pipItemMap.Keys)
            {
                indexKeys.Add(index);
            }

            if (timeline.MovieMode == MovieMode.ExpressMode)
            {
                #region 快速模式
                // Ripple opens space first by shifting later content by overallPipDuration. The
                // insertion then switches to Overwrite so the space is not opened a second time.
                if (mode == TrackOperateMode.Ripple)
                {
                    // Only the first Count − 2 tracks are shifted, and locked tracks and effect
                    // tracks are skipped. A video track's audio track is shifted whenever it is
                    // itself unlocked, even if the video track is locked.
                    for (int i = 0; i < timeline.Tracks.Count - 2; i++)
                    {
                        Track track = timeline.Tracks[i];
                        if (!track.IsItemsLocked && !(track is EffectTrack))
                        {
                            track.Shift(currentTime, overallPipDuration);
                        }

                        VideoTrack videoTrack = track as VideoTrack;
                        if (videoTrack != null && !videoTrack.AudioTrack.IsItemsLocked)
                        {
                            videoTrack.AudioTrack.Shift(currentTime, overallPipDuration);
                        }
                    }
                    // With a movie theme, each theme music item is lengthened by the PiP duration.
                    // Other music items that come after the first theme item move later by the
                    // same amount, and the first effect-track item is lengthened too.
                    if (timeline.HasMovieThemeItem)
                    {
                        bool isShift = false;
                        foreach (var item in timeline.MusicTrack.Items)
                        {
                            if (item.GroupType == ItemGroupType.MovieWizard && item.AssetType == AssetType.Music)
                            {
                                AudioItem audioItem = item as AudioItem;
                                if (audioItem != null)
                                {
                                    AudioItemOperation.UpdateNativeDuration(audioItem, overallPipDuration + audioItem.Duration);
                                }
                                isShift = true;
                            }
                            else if (isShift)
                            {
                                item.StartTime = item.StartTime + overallPipDuration;
                            }
                        }
                        ExpressTrackOperation.UpdateMovieThemeMusic(timeline, 0);

                        if (timeline.EffectTrack.Items.Count > 0)
                        {
                            VisualItem movieThemeEffect = timeline.EffectTrack.Items[0];
                            movieThemeEffect.NativeMediaDuration = overallPipDuration + movieThemeEffect.Duration;
                        }
                    }
                    else
                    {
                        // Without a theme, the music track is re-synced around the inserted span
                        // using the main video track's duration. The narration track is re-synced
                        // in both cases.
                        ExpressTrackOperation.AVSync(timeline.MusicTrack, currentTime, overallPipDuration, timeline.MainVideoTrack.Duration);
                    }
                    ExpressTrackOperation.AVSync(timeline.NarrationTrack, currentTime, overallPipDuration, timeline.MainVideoTrack.Duration);
                    mode = TrackOperateMode.Overwrite;
                }

                VideoTrack videoTrackToInsert = null;
                // The loop ends once videoTrackToInsert is non-null after the body. If the chosen
                // track is hidden, has hidden items or is locked, the loop ends without inserting
                // anything.
                do
                {
                    if (trackToInsert > 0)
                    {
                        videoTrackToInsert = timeline.Tracks[trackToInsert] as VideoTrack;
                    }
                    if (videoTrackToInsert == null)
                    {
                        timeline.AddTrack(true, false);
                        videoTrackToInsert = timeline.TopVideoTrack;
                    }
                    if (videoTrackToInsert != null && videoTrackToInsert.IsVisible && videoTrackToInsert.IsItemsVisible && !videoTrackToInsert.IsItemsLocked)
                    {

                        // Each layer's items are added under their layer key. NativeMediaDuration
                        // is then set from the nested items' frame duration, and only after that
                        // are the basic effects built for the composite.
                        CompositeItem pipCompositeItem = new CompositeItem((DataNode)videoTrackToInsert, timeline.FrameRate);
                        if (!string.IsNullOrEmpty(groupName))
                        {
                            pipCompositeItem.Name = groupName;
                        }
                        pipCompositeItem.IsRidBlackEdge = isRidBlackEdge;
                        if (isRidBlackEdge)
                        {
                            pipCompositeItem.Label = label;
                        }
                        foreach (var pair in pipItemMap)
                        {
                            foreach (VisualItem item in pair.Value)
                            {
                                pipCompositeItem.Add(pair.Key, item);
                            }
                        }
                        pipCompositeItem.NativeMediaDuration = pipCompositeItem.NestedItemsFrameDuration;
                        pipCompositeItem.BuildBasicEffects();

                        pipCompositeItem.ThumbnailFile = pipThumbnail;
                        pipCompositeItem.StartTime = currentTime;
                        pipCompositeItem.IsSelected = true;

                        // A composite with zero duration is not inserted, but the text and audio
                        // steps below still run.
                        if (pipCompositeItem.Duration > 0)
                        {
                            videoTrackToInsert.Insert(pipCompositeItem, mode);
                        }

                        // Only the first text item is copied, onto the track one index below. With
                        // a ZoomRatio that is not 1, its start is scaled and it is trimmed by
                        // Duration × (ZoomRatio − 1). For example, a ratio of 1.5 with start 100
                        // and duration 200 gives a start of currentTime + 150 and a trim of 100.
                        if (pipCompositeItem.TextItems.Count > 0)
                        {
                            videoTrackToInsert = timeline.Tracks[trackToInsert - 1] as VideoTrack;
                            TextItem text = pipCompositeItem.TextItems[0] as TextItem;
                            if (text != null)
                            {
                                TextItem item = text.Clone() as TextItem;
                                if (!DoubleUtilities.AreClose(pipCompositeItem.ZoomRatio, 1.0))
                                {
                                    item.StartTime = currentTime + (long)(text.StartTime * pipCompositeItem.ZoomRatio);
                                    item.Trim(false, (long)(item.Duration * (pipCompositeItem.ZoomRatio - 1.0)), false, 0);
                                }
                                else
                                {
                                    item.StartTime = currentTime + text.StartTime;
                                }
                                // The copy has IsNeeVisible cleared. Changes to its text effect
                                // call the original item's sync handler.
                                item.IsNeeVisible = false;
                                item.IsSelected = true;
                                item.TextEffectProperty.PropertyChanged += text.OnSyncTextEffectPropertyChanged;
                                videoTrackToInsert.Insert(item, mode);
                            }
                        }

                        // The first audio item itself, not a copy, is repositioned by the same
                        // ZoomRatio rule and inserted into the audio track of the PiP video track.
                        if (pipCompositeItem.AudioItems.Count > 0)
                        {
                            videoTrackToInsert = timeline.Tracks[trackToInsert] as VideoTrack;
                            AudioTrack audioTrack = videoTrackToInsert.AudioTrack;
                            AudioItem audio = pipCompositeItem.AudioItems[0] as AudioItem;
                            if (audio != null)
                            {
                                AudioItem item = audio;
                                if (!DoubleUtilities.AreClose(pipCompositeItem.ZoomRatio, 1.0))
                                {
                                    item.StartTime = currentTime + (long)(audio.StartTime * pipCompositeItem.ZoomRatio);
                                    item.Trim(false, (long)(item.Duration * (pipCompositeItem.ZoomRatio - 1.0)), false, 0);
                                }
                                else
                                {
                                    item.StartTime = currentTime + audio.StartTime;
                                }
                                item.IsSelected = true;
                                audioTrack.Insert(item, mode);
                            }
                        }

                        //Synchronize some member that our item class don't have.
                        foreach (VisualItem item in pipCompositeItem.NestedItems)
                        {
                            item.FrameRate = pipCompositeItem.FrameRate;
                            item.UndoHistory = pipCompositeItem.UndoHistory;
                        }
                    }
                }
                while (videoTrackToInsert == null);

                #endregion 快速模式
            }
            else
            {
                #region 专业模式
                // Ripple shifts all items after currentTime. Cut calls ShiftRemove before the same
                // shift. In both cases the insertion then uses Overwrite.
                if (mode == TrackOperateMode.Ripple)
                {
                    timeline.ShiftAllItems(currentTime, overallPipDuration);
                    mode = TrackOperateMode.Overwrite;
                }
                else if (mode == TrackOperateMode.Cut)
                {
                    timeline.ShiftRemove(currentTime, overallPipDuration);

                    timeline.ShiftAllItems(currentTime, overallPipDuration);
                    mode = TrackOperateMode.Overwrite;
                }

                // This one id ties every item inserted below into a single PiP group.
                Guid groupID = Guid.NewGuid();

                int i = 0;
                // i advances only when a layer is placed or is empty, while trackToInsert drops by
                // one for each attempted non-empty layer. A hidden or locked track is therefore
                // skipped, and the same layer is tried on the next lower index.
                while (i < indexKeys.Count)
                {
                    IList<VisualItem> items = pipItemMap[indexKeys[i]];
                    if (items.Count > 0)
                    {
                        VideoTrack videoTrackToInsert = null;
                        if (trackToInsert > 0)
                        {
                            videoTrackToInsert = timeline.Tracks[trackToInsert] as VideoTrack;
                        }
                        if (videoTrackToInsert == null)
                        {
                            timeline.AddTrack(true, false);
                            videoTrackToInsert = timeline.TopVideoTrack;
                        }
                        if (videoTrackToInsert != null && videoTrackToInsert.IsVisible && videoTrackToInsert.IsItemsVisible && !videoTrackToInsert.IsItemsLocked)
                        {
                            foreach (VisualItem item in items)
                            {
                                item.GroupType = ItemGroupType.PiP;
                                item.GroupID = groupID;
                                item.IsRidBlackEdge = isRidBlackEdge;
                                item.IsSelected = true;
                                // Audio items go to the video track's companion audio track, which
                                // is made visible first. Every other item goes on the video track
                                // itself.
                                if (item.AssetType == AssetType.Audio && videoTrackToInsert.AudioTrack != null)
                                {
                                    videoTrackToInsert.AudioTrack.IsVisible = true;
                                    VisualItem originalItem = item;
                                    videoTrackToInsert.AudioTrack.Insert(originalItem, mode);
                                }
                                else
                                {
                                    VisualItem originalItem = item;
                                    videoTrackToInsert.Insert(originalItem, mode);
                                }
                            }
                            i += 1;
                        }
                        trackToInsert -= 1;
                    }
                    else
                    {
                        i += 1;
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Returns a mapping from track index to list of VisualItems (Clips)
        /// </summary>
        /// <param name="pipXmlPath"></param>
        /// <param name="overallPipDuration"></param>
        /// <param name="currentInsertTime"></param>
        /// <param name="timeline"></param>
        /// <returns></returns>
        private static IDictionary<int, IList<VisualItem>> LoadItemsFromPipTemplate(string pipXmlPath, string backgroundPicture, long overallPipDuration, long currentInsertTime, Timeline timeline)
        {
            // The rewrite must run before any lookup, because IsNormalPicture and QueryAssetIndex
            // read maps that GetNeeXMLString fills.
            PipStringParser parser = new PipStringParser(pipXmlPath, backgroundPicture, overallPipDuration, currentInsertTime);

            string neeXMLString = parser.GetNeeXMLString();
            IDictionary<int, IList<VisualItem>> ret = new Dictionary<int, IList<VisualItem>>();
            NeTimeline neeTimeLine = null;
            try
            {
                // NeTimelineClass is a COM object. The finally block below releases it even if
                // parsing throws.
                neeTimeLine = new NeTimelineClass();
                neeTimeLine.FromNeeXMLString(neeXMLString);

                if (neeTimeLine != null)
                {
                    // index counts only tracks that produced items, so the keys run 0, 1, 2…
                    // without gaps no matter which tracks were empty.
                    int index = 0;
                    for (int g = 0; g < neeTimeLine.GroupsCount; g++)
                    {
                        INeTimelineGroup group = neeTimeLine.GetGroup(g);

                        // Only video groups are read. A composition is flattened, and each of its
                        // inner tracks becomes a separate layer.
                        if (group != null && group.Type == TLGroupType.Video)
                        {
                            for (int i = 0; i < group.VTracksCount; i++)
                            {
                                INeTimelineVTrack vTrack = group.GetVTrack(i);

                                NeTimelineComposition composition = vTrack as NeTimelineComposition;
                                if (composition != null)
                                {
                                    for (int j = 0; j < composition.VTracksCount; j++)
                                    {
                                        INeTimelineTrack a_vTrack = composition.GetVTrack(j) as INeTimelineTrack;

                                        if (a_vTrack != null)
                                        {
                                            IList<VisualItem> items = new List<VisualItem>(a_vTrack.SourcesCount);
                                            for (int k = 0; k < a_vTrack.SourcesCount; k++)
                                            {
                                                NeTimelineSource neeSource = a_vTrack.GetSource(k);

                                                if (neeSource != null)
                                                {
                                                    string fileName = neeSource.MediaName;
                                                    AssetId asset = null;
                                                    if (fileName != null)
                                                    {
                                                        // Hidden library assets are looked up by the
                                                        // rewritten path. If a placeholder is not found, its
                                                        // file name is re-rooted in the template's folder
                                                        // and looked up again. For example,
                                                        // X:\p\Placeholder1.png with template C:\t\pip.xml
                                                        // becomes C:\t\Placeholder1.png, and that new name
                                                        // is what the checks below use.
                                                        asset = timeline.MyLibrary.GetHiddenAsset(fileName);
                                                        if (asset == null && fileName.Contains("Placeholder"))
                                                        {
                                                            int startIndex = fileName.LastIndexOf("\\");
                                                            string fileNameOnly = fileName.Substring(startIndex + 1);
                                                            int findex = pipXmlPath.LastIndexOf("\\");
                                                            fileName = pipXmlPath.Substring(0, findex + 1) + fileNameOnly;
                                                            asset = timeline.MyLibrary.GetHiddenAsset(fileName);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A source without a media name is treated as text
                                                        // content, and its asset is looked up from the text
                                                        // effect GUID.
                                                        INeTimelineSourceEx neeSourceEx = neeSource as INeTimelineSourceEx;
                                                        if (neeSourceEx.Content is INeTextContent)
                                                        {
                                                            asset = LibraryHelper.GetEffectAssetId((neeSourceEx.Content as INeTextContent).TextEffectGUID, -1);
                                                        }
                                                    }

                                                    if (asset != null)
                                                    {
                                                        // Text assets become TextItems, background and FG
                                                        // files become ImageItems, and everything else
                                                        // becomes a PlaceholderItem.
                                                        if (asset.Type == AssetType.Text)
                                                        {
                                                            TextItem textItem = new TextItem((DataNode)timeline, timeline.FrameRate);
                                                            textItem.UndoHistory = timeline.UndoHistory;
                                                            textItem.FromSourceCOM(neeSource);
                                                            items.Add(textItem);
                                                        }
                                                        else if (parser.IsNormalPicture(fileName))
                                                        {
                                                            ImageItem imageItem = new ImageItem((DataNode)timeline, timeline.FrameRate);
                                                            imageItem.UndoHistory = timeline.UndoHistory;
                                                            imageItem.FromSourceCOM(neeSource);
                                                            items.Add(imageItem);
                                                        }
                                                        else
                                                        {
                                                            PlaceholderItem placeholderItem = new PlaceholderItem((DataNode)timeline, timeline.FrameRate);
                                                            placeholderItem.UndoHistory = timeline.UndoHistory;
                                                            placeholderItem.FromSourceCOM(neeSource);
                                                            // The parser's index replaces the item's own index
                                                            // unless the item reports -1 and its name contains
                                                            // "Placeholder".
                                                            if (placeholderItem.AssetIndex != -1 || !placeholderItem.FullName.Contains("Placeholder"))
                                                            {
                                                                placeholderItem.AssetIndex = parser.QueryAssetIndex(fileName);
                                                            }
                                                            items.Add(placeholderItem);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A source with no asset is read as a transition
                                                        // carrier. Its first transition becomes the fade-out
                                                        // of the previous item in this track, and a carrier
                                                        // with no previous item is ignored.
                                                        INeTransitionable neeTrans = neeSource as INeTransitionable;
                                                        if (neeTrans != null && neeTrans.TransitionsCount > 0 && items.Count > 0)
                                                        {
                                                            SourceItem lastSourceItem = items[items.Count - 1] as SourceItem;
                                                            if (lastSourceItem != null)
                                                            {
                                                                NeTimelineTransition neeTransition = neeTrans.GetTransition(0);
                                                                // The transition's timeline times are converted from
                                                                // duration units to frame counts at the item's frame
                                                                // rate.
                                                                long start = RefTime.DurationToFrameCount(neeTransition.TimelineTime.StartTime, lastSourceItem.FrameRate);
                                                                long dur = RefTime.DurationToFrameCount(neeTransition.TimelineTime.StopTime - neeTransition.TimelineTime.StartTime, lastSourceItem.FrameRate);
                                                                asset = LibraryHelper.GetEffectAssetId(neeTransition as INeTimelineEffectBase);
                                                                TransitionItem transitionItem = new TransitionItem(asset, start, dur, lastSourceItem.FrameRate);
                                                                transitionItem.FromTransitionCOM(neeTransition);
                                                                transitionItem.TransitionType = TransitionType.FadeOut;
                                                                lastSourceItem.FadeOutTransition = transitionItem;
                                                                long transitionEndTime = lastSourceItem.FadeOutTransition.StartTime + lastSourceItem.FadeOutTransition.Duration;
                                                                long sourceEndTime = lastSourceItem.StartTime + lastSourceItem.Duration;
                                                                // The transition is aligned to end with the item.
                                                                // For example, an item from 0 to 100 with a
                                                                // transition from 90 lasting 20 ends 10 late, so the
                                                                // start moves to 80. If that would begin before the
                                                                // fade-in ends (say at 85), the duration shrinks to
                                                                // 10 instead. A negative difference moves the
                                                                // transition later.
                                                                if (transitionEndTime != sourceEndTime)
                                                                {
                                                                    long newStarTime = lastSourceItem.FadeOutTransition.StartTime - (transitionEndTime - sourceEndTime);
                                                                    if ((lastSourceItem.FadeInTransition != null && lastSourceItem.FadeInTransition.StartTime + lastSourceItem.FadeInTransition.Duration <= newStarTime) || (lastSourceItem.FadeInTransition == null && lastSourceItem.StartTime <= newStarTime))
                                                                    {
                                                                        lastSourceItem.FadeOutTransition.StartTime = newStarTime;
                                                                    }
                                                                    else
                                                                    {
                                                                        lastSourceItem.FadeOutTransition.Duration -= transitionEndTime - sourceEndTime;
                                                                    }
                                                                }
                                                                lastSourceItem.FadeOutTransition.UndoHistory = lastSourceItem.UndoHistory;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Empty tracks add no entry to the map.
                                            if (items.Count > 0)
                                            {
                                                ret.Add(index++, items);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Plain tracks follow the same rules without the text and
                                    // placeholder-folder handling. Each placeholder here always
                                    // takes the parser's asset index.
                                    INeTimelineTrack a_vTrack = vTrack as INeTimelineTrack;
                                    if (a_vTrack != null)
                                    {
                                        int count = a_vTrack.SourcesCount;
                                        IList<VisualItem> items = new List<VisualItem>(count);
                                        for (int k = 0; k < count; k++)
                                        {
                                            NeTimelineSource neeSource = a_vTrack.GetSource(k);

                                            if (neeSource != null)
                                            {
                                                string fileName = neeSource.MediaName;
                                                AssetId asset = null;
                                                if (fileName != null)
                                                {
                                                    asset = timeline.MyLibrary.GetHiddenAsset(fileName);
                                                }

                                                if (asset != null)
                                                {
                                                    if (parser.IsNormalPicture(fileName))
                                                    {
                                                        ImageItem imageItem = new ImageItem((DataNode)timeline, timeline.FrameRate);
                                                        imageItem.UndoHistory = timeline.UndoHistory;
                                                        imageItem.FromSourceCOM(neeSource);
                                                        items.Add(imageItem);
                                                    }
                                                    else
                                                    {
                                                        PlaceholderItem placeholderItem = new PlaceholderItem((DataNode)timeline, timeline.FrameRate);
                                                        placeholderItem.UndoHistory = timeline.UndoHistory;
                                                        placeholderItem.FromSourceCOM(neeSource);
                                                        placeholderItem.AssetIndex = parser.QueryAssetIndex(fileName);
                                                        items.Add(placeholderItem);
                                                    }
                                                }
                                                else
                                                {
                                                    INeTransitionable neeTrans = neeSource as INeTransitionable;
                                                    if (neeTrans != null && neeTrans.TransitionsCount > 0 && items.Count > 0)
                                                    {
                                                        //时间轴上的最后一个source有 effect，此时的 sourceCOm 为一个 transionSourceCOM
                                                        SourceItem lastSourceItem = items[items.Count - 1] as SourceItem;
                                                        if (lastSourceItem != null)
                                                        {
                                                            // Builds the fade-out and aligns it to the item's
                                                            // end in the same way as in the composition branch
                                                            // above.
                                                            NeTimelineTransition neeTransition = neeTrans.GetTransition(0);
                                                            long start = RefTime.DurationToFrameCount(neeTransition.TimelineTime.StartTime, lastSourceItem.FrameRate);
                                                            long dur = RefTime.DurationToFrameCount(neeTransition.TimelineTime.StopTime - neeTransition.TimelineTime.StartTime, lastSourceItem.FrameRate);
                                                            asset = LibraryHelper.GetEffectAssetId(neeTransition as INeTimelineEffectBase);
                                                            TransitionItem transitionItem = new TransitionItem(asset, start, dur, lastSourceItem.FrameRate);
                                                            transitionItem.FromTransitionCOM(neeTransition);
                                                            transitionItem.TransitionType = TransitionType.FadeOut;
                                                            lastSourceItem.FadeOutTransition = transitionItem;
                                                            long transitionEndTime = lastSourceItem.FadeOutTransition.StartTime + lastSourceItem.FadeOutTransition.Duration;
                                                            long sourceEndTime = lastSourceItem.StartTime + lastSourceItem.Duration;
                                                            if (transitionEndTime != sourceEndTime)
                                                            {
                                                                long newStarTime = lastSourceItem.FadeOutTransition.StartTime - (transitionEndTime - sourceEndTime);
                                                                if ((lastSourceItem.FadeInTransition != null && lastSourceItem.FadeInTransition.StartTime + lastSourceItem.FadeInTransition.Duration <= newStarTime) || (lastSourceItem.FadeInTransition == null && lastSourceItem.StartTime <= newStarTime))
                                                                {
                                                                    lastSourceItem.FadeOutTransition.StartTime = newStarTime;
                                                                }
                                                                else
                                                                {
                                                                    lastSourceItem.FadeOutTransition.Duration -= transitionEndTime - sourceEndTime;
                                                                }
                                                            }
                                                            lastSourceItem.FadeOutTransition.UndoHistory = lastSourceItem.UndoHistory;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        if (items.Count > 0)
                                        {
                                            ret.Add(index++, items);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                if (neeTimeLine != null)
                {
                    // Releasing here frees the COM timeline on both the normal path and the
                    // exception path.
                    if (Marshal.IsComObject(neeTimeLine)) Marshal.ReleaseComObject(neeTimeLine);
                }
            }

            return ret;
        }

        /// <summary>
        /// Check the unnecessary effect item
        /// </summary>
        /// <param name="effectItem">EffectItem type, one of basic effect</param>
        /// <returns>true:unnecessary , false:necessary </returns>
        private static bool IsUnnecessaryEffect(EffectItem effectItem)
        {
            // A null item counts as necessary and is kept.
            if (effectItem != null)
            {
                foreach (string effectItemGuid in mArrUnnecessaryEffect)
                {
                    if (effectItem.NeeGuid.Equals(new System.Guid(effectItemGuid)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Remove unnecessary custom effect item
        /// </summary>
        /// <param name="sourceItem">SourceItem</param>
        private static void RemoveUnnecessaryEffect(SourceItem sourceItem)
        {
            if (sourceItem == null)
            {
                return;
            }

            if (sourceItem.CustomEffects.Count > 0)
            {
                // The loop walks backwards so that RemoveAt does not shift entries that have not
                // been visited yet.
                for (int i = sourceItem.CustomEffects.Count - 1; i >= 0; i--)
                {
                    if (IsUnnecessaryEffect(sourceItem.CustomEffects[i]))
                    {
                        sourceItem.CustomEffects.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Remove keyframe
        /// </summary>
        /// <param name="sourceItem">SourceItem</param>
        private static void RemoveKeyFrame(SourceItem sourceItem)
        {
            if (sourceItem != null)
            {
                if (sourceItem.BasicEffects.Count > 0)
                {
                    // Keyframing is turned off on every basic effect. Custom effects are not
                    // touched here.
                    foreach (EffectItem effectItem in sourceItem.BasicEffects)
                    {
                        if (effectItem.IsKeyFrameEnable)
                        {
                            effectItem.IsKeyFrameEnable = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// reset Basic Effect
        /// </summary>
        /// <param name="sourceItem">SourceItem</param>
        private static void ResetBasicEffect(SourceItem sourceItem)
        {
            // At least four basic effects are needed because index 3 is read below.
            if (sourceItem != null && sourceItem.BasicEffects != null && sourceItem.BasicEffects.Count > 3)
            {
                //restore pan
                EffectItem effect = sourceItem.BasicEffects[0];

                // For indexes 0 and 1, X and Y go back to their defaults when the first property
                // is a position.
                for (int index = 0; index <= 1; index++)
                {
                    effect = sourceItem.BasicEffects[index];
                    if (effect != null && effect.EffectProperty != null && effect.EffectProperty.Properties != null && effect.EffectProperty.Properties.Count > 0 && effect.EffectProperty.Properties[0] is FXPropertyPosition)
                    {
                        ((FXPropertyPosition)effect.EffectProperty.Properties[0]).ValueX = ((FXPropertyPosition)effect.EffectProperty.Properties[0]).DefaultValueX; ((FXPropertyPosition)effect.EffectProperty.Properties[0]).ValueY = ((FXPropertyPosition)effect.EffectProperty.Properties[0]).DefaultValueY;
                    }
                }


                effect = sourceItem.BasicEffects[3];
                // For index 3, the first property goes back to its default when it is a double.
                if (effect != null && effect.EffectProperty != null && effect.EffectProperty.Properties != null && effect.EffectProperty.Properties.Count > 0 && effect.EffectProperty.Properties[0] is FXPropertyDouble)
                {
                    ((FXPropertyDouble)effect.EffectProperty.Properties[0]).Value = ((FXPropertyDouble)effect.EffectProperty.Properties[0]).DefaultValue;
                }

            }
        }

        /// <summary>
        /// Builds a layer map from a single clip. Key 0 is an optional background image. Key 1 is a
        /// copy scaled by GetCalcScaleAndFitValues, with rounded corners and the motion blur
        /// effect. Key 2 is a copy scaled by GetCalcFitToScreenValues, and for video it also
        /// carries a clone of the linked audio. Returns null when source is not a SourceItem or
        /// timeline is null, and an empty map for asset types other than video, image or graphics.
        /// </summary>
        public static IDictionary<int, IList<VisualItem>> GetRidBlackBarsItems(VisualItem source, string backgroundPicture, long currentInsertTime, Timeline timeline, VisualItem motionBlurEffect, VMDResolution projectResolution, VMDAspectRatio projectAspectRatio)
        {
            // Fades, basic effect values, keyframes and listed effects are stripped from this
            // clone, and every layer below is cloned from it.
            VisualItem undoItem = source.Clone() as SourceItem;
            if (undoItem == null || timeline == null)
            {
                return null;
            }

            if (undoItem is SourceItem)
            {
                ((SourceItem)undoItem).FadeInTransition = null;
                ((SourceItem)undoItem).FadeOutTransition = null;

                ResetBasicEffect(undoItem as SourceItem);
                RemoveKeyFrame(undoItem as SourceItem);
                RemoveUnnecessaryEffect(undoItem as SourceItem);
            }

            long relFrameTime = RefTime.FrameCountToDuration(currentInsertTime, timeline.FrameRate);
            IDictionary<int, IList<VisualItem>> ret = new Dictionary<int, IList<VisualItem>>();

            IList<VisualItem> itemList = new List<VisualItem>();

            if (undoItem.AssetType == AssetType.Video)
            {
                // Key 0 exists only when the background file exists and yields an asset id. It
                // starts at currentInsertTime, runs for the clip's duration, takes the clip's
                // label, and is scaled by the scale-and-fit value of the image itself.
                if (File.Exists(backgroundPicture))
                {
                    FileAsset asset = FileAssetDetector.GetFileAsset(backgroundPicture);
                    if (asset != null && asset.AssetID != null)
                    {
                        ImageItem imageItem = new ImageItem(asset.AssetID, currentInsertTime, undoItem.Duration, timeline.FrameRate);
                        imageItem.UndoHistory = timeline.UndoHistory;
                        imageItem.Label = (undoItem as SourceItem).Label;
                        itemList.Add(imageItem);
                        ret.Add(0, itemList);

                        if (imageItem.BasicEffects != null && imageItem.BasicEffects.Count > 4)
                        {
                            double scaleAndFitValue = PiPHelper.GetCalcScaleAndFitValues(imageItem, projectResolution, projectAspectRatio);
                            EffectItem effect = imageItem.BasicEffects[2];//scale
                            if (scaleAndFitValue > 0 && effect != null && effect.EffectProperty != null && effect.EffectProperty.Properties.Count > 0 && effect.EffectProperty.Properties[0] is FXPropertyScale)
                            {
                                ((FXPropertyScale)effect.EffectProperty.Properties[0]).Horizontal = scaleAndFitValue;
                                ((FXPropertyScale)effect.EffectProperty.Properties[0]).Vertical = scaleAndFitValue;
                            }
                        }
                    }
                }

                itemList = new List<VisualItem>();

                VideoItem videoItem = undoItem.Clone() as VideoItem;
                // LinkedItem is cleared so this layer carries no audio.
                videoItem.LinkedItem = null;
                videoItem.UndoHistory = timeline.UndoHistory;
                itemList.Add(videoItem);
                ret.Add(1, itemList);
                if (videoItem.BasicEffects != null && videoItem.BasicEffects.Count > 4)
                {
                    double scaleAndFitValue = PiPHelper.GetCalcScaleAndFitValues(undoItem, projectResolution, projectAspectRatio);
                    EffectItem effect = videoItem.BasicEffects[2];//scale
                    if (scaleAndFitValue > 0 && effect != null && effect.EffectProperty != null && effect.EffectProperty.Properties.Count > 0 && effect.EffectProperty.Properties[0] is FXPropertyScale)
                    {
                        ((FXPropertyScale)effect.EffectProperty.Properties[0]).Horizontal = scaleAndFitValue;
                        ((FXPropertyScale)effect.EffectProperty.Properties[0]).Vertical = scaleAndFitValue;
                    }

                    // Index 4's first property is set to 60 when it is a long.
                    effect = videoItem.BasicEffects[4];//rounded corners
                    if (effect != null && effect.EffectProperty != null && effect.EffectProperty.Properties.Count > 0 && effect.EffectProperty.Properties[0] is FXPropertyLong)
                    {
                        ((FXPropertyLong)effect.EffectProperty.Properties[0]).Value = 60;
                    }

                }
                // The caller's effect object has its second property set to 60 before it is passed
                // to AddCustomEffect. The same object is reused in express mode below.
                if (motionBlurEffect != null && motionBlurEffect is EffectItem)
                {
                    if (((EffectItem)motionBlurEffect).EffectProperty != null && ((EffectItem)motionBlurEffect).EffectProperty.Properties.Count > 1 && ((EffectItem)motionBlurEffect).EffectProperty.Properties[1] is FXPropertyLong)
                    {
                        ((FXPropertyLong)((EffectItem)motionBlurEffect).EffectProperty.Properties[1]).Value = 60;
                    }
                    videoItem.AddCustomEffect(motionBlurEffect as EffectItem);
                }

                itemList = new List<VisualItem>();

                VideoItem videoItem2 = undoItem.Clone() as VideoItem;
                videoItem2.UndoHistory = timeline.UndoHistory;
                itemList.Add(videoItem2);

                // The linked audio is taken from the original source, cloned, and linked both ways
                // with this copy.
                if ((source as VideoItem).LinkedItem != null)
                {
                    AudioItem linkedItem = (source as VideoItem).LinkedItem.Clone() as AudioItem;
                    linkedItem.LinkedItem = videoItem2;
                    videoItem2.LinkedItem = linkedItem;
                    itemList.Add(linkedItem);
                }
                if (videoItem2.BasicEffects != null && videoItem2.BasicEffects.Count > 2)
                {
                    // This layer uses the fit-to-screen value, unlike key 1.
                    double scaleAndFitValue = PiPHelper.GetCalcFitToScreenValues(undoItem, projectResolution, projectAspectRatio);
                    EffectItem effect = videoItem2.BasicEffects[2];//scale
                    if (effect != null && scaleAndFitValue > 0)
                    {
                        ((FXPropertyScale)effect.EffectProperty.Properties[0]).Horizontal = scaleAndFitValue;
                        ((FXPropertyScale)effect.EffectProperty.Properties[0]).Vertical = scaleAndFitValue;
                    }
                }

                // In express mode the copies, their linked audio and the start times of all their
                // effects are set to 0. The background image keeps currentInsertTime.
                if (timeline.MovieMode == MovieMode.ExpressMode)
                {
                    videoItem.StartTime = 0;
                    videoItem2.StartTime = 0;
                    if (videoItem2.LinkedItem != null)
                    {
                        videoItem2.LinkedItem.StartTime = 0;
                    }
                    if (motionBlurEffect != null)
                    {
                        motionBlurEffect.StartTime = 0;
                    }
                    foreach (EffectItem item in videoItem.BasicEffects)
                    {
                        item.StartTime = 0;
                    }
                    foreach (EffectItem item in videoItem.CustomEffects)
                    {
                        item.StartTime = 0;
                    }
                    foreach (EffectItem item in videoItem2.BasicEffects)
                    {
                        item.StartTime = 0;
                    }
                    foreach (EffectItem item in videoItem2.CustomEffects)
                    {
                        item.StartTime = 0;
                    }
                }
                ret.Add(2, itemList);
            }
            else if (undoItem.AssetType == AssetType.Image || undoItem.AssetType == AssetType.Graphics)
            {
                // Image and graphics clips get the same three layers, built with ImageItems. Key 2
                // keeps whatever link its clone carries.
                if (File.Exists(backgroundPicture))
                {
                    FileAsset asset = FileAssetDetector.GetFileAsset(backgroundPicture);
                    if (asset != null && asset.AssetID != null)
                    {
                        ImageItem imageItem = new ImageItem(asset.AssetID, currentInsertTime, undoItem.Duration, timeline.FrameRate);
                        imageItem.UndoHistory = timeline.UndoHistory;
                        imageItem.Label = (undoItem as SourceItem).Label;
                        itemList.Add(imageItem);
                        ret.Add(0, itemList);
                        if (imageItem.BasicEffects != null && imageItem.BasicEffects.Count > 4)
                        {
                            double scaleAndFitValue = PiPHelper.GetCalcScaleAndFitValues(imageItem, projectResolution, projectAspectRatio);
                            EffectItem effect = imageItem.BasicEffects[2];//scale
                            if (scaleAndFitValue > 0 && effect != null && effect.EffectProperty != null && effect.EffectProperty.Properties.Count > 0 && effect.EffectProperty.Properties[0] is FXPropertyScale)
                            {
                                ((FXPropertyScale)effect.EffectProperty.Properties[0]).Horizontal = scaleAndFitValue;
                                ((FXPropertyScale)effect.EffectProperty.Properties[0]).Vertical = scaleAndFitValue;
                            }
                        }
                    }
                }
                itemList = new List<VisualItem>();

                ImageItem imageItem2 = undoItem.Clone() as ImageItem;
                imageItem2.LinkedItem = null;
                imageItem2.UndoHistory = timeline.UndoHistory;
                itemList.Add(imageItem2);
                ret.Add(1, itemList);
                if (imageItem2.BasicEffects != null && imageItem2.BasicEffects.Count > 4)
                {
                    double scaleAndFitValue = PiPHelper.GetCalcScaleAndFitValues(undoItem, projectResolution, projectAspectRatio);
                    EffectItem effect = imageItem2.BasicEffects[2];//scale
                    if (scaleAndFitValue > 0 && effect != null && effect.EffectProperty != null && effect.EffectProperty.Properties.Count > 0 && effect.EffectProperty.Properties[0] is FXPropertyScale)
                    {
                        ((FXPropertyScale)effect.EffectProperty.Properties[0]).Horizontal = scaleAndFitValue;
                        ((FXPropertyScale)effect.EffectProperty.Properties[0]).Vertical = scaleAndFitValue;
                    }
                    effect = imageItem2.BasicEffects[4];//rounded corners
                    if (effect != null && effect.EffectProperty != null && effect.EffectProperty.Properties.Count > 0 && effect.EffectProperty.Properties[0] is FXPropertyLong)
                    {
                        ((FXPropertyLong)effect.EffectProperty.Properties[0]).Value = 60;
                    }
                }
                if (motionBlurEffect != null && motionBlurEffect is EffectItem)
                {
                    if (((EffectItem)motionBlurEffect).EffectProperty != null && ((EffectItem)motionBlurEffect).EffectProperty.Properties.Count > 1 && ((EffectItem)motionBlurEffect).EffectProperty.Properties[1] is FXPropertyLong)
                    {
                        ((FXPropertyLong)((EffectItem)motionBlurEffect).EffectProperty.Properties[1]).Value = 60;
                    }
                    imageItem2.AddCustomEffect(motionBlurEffect as EffectItem);
                }

                itemList = new List<VisualItem>();

                ImageItem imageItem3 = undoItem.Clone() as ImageItem;
                imageItem3.UndoHistory = timeline.UndoHistory;
                itemList.Add(imageItem3);

                if (imageItem3.BasicEffects != null && imageItem3.BasicEffects.Count > 2)
                {
                    double scaleAndFitValue = PiPHelper.GetCalcFitToScreenValues(undoItem, projectResolution, projectAspectRatio);
                    EffectItem effect = imageItem3.BasicEffects[2];//scale
                    if (effect != null && scaleAndFitValue > 0)
                    {
                        ((FXPropertyScale)effect.EffectProperty.Properties[0]).Horizontal = scaleAndFitValue;
                        ((FXPropertyScale)effect.EffectProperty.Properties[0]).Vertical = scaleAndFitValue;
                    }
                }

                if (timeline.MovieMode == MovieMode.ExpressMode)
                {
                    imageItem2.StartTime = 0;
                    imageItem3.StartTime = 0;
                    if (imageItem3.LinkedItem != null)
                    {
                        imageItem3.LinkedItem.StartTime = 0;
                    }
                    if (motionBlurEffect != null)
                    {
                        motionBlurEffect.StartTime = 0;
                    }
                    foreach (EffectItem item in imageItem2.BasicEffects)
                    {
                        item.StartTime = 0;
                    }
                    foreach (EffectItem item in imageItem2.CustomEffects)
                    {
                        item.StartTime = 0;
                    }
                    foreach (EffectItem item in imageItem3.BasicEffects)
                    {
                        item.StartTime = 0;
                    }
                    foreach (EffectItem item in imageItem3.CustomEffects)
                    {
                        item.StartTime = 0;
                    }
                }
                ret.Add(2, itemList);
            }

            return ret;
        }

        /// <summary>
        /// Works in express mode only. Returns a clone of the first text item on track Count − 4
        /// whose span covers the source's whole span, or null if there is none.
        /// </summary>
        public static TextItem GetTextItemFromTimeline(Timeline timeline, VisualItem source)
        {
            int trackToInsert = timeline.Tracks.Count - 3;
            if (timeline.MovieMode == MovieMode.ExpressMode)
            {
                VideoTrack videoTrackToInsert = null;
                if (trackToInsert > 0)
                {
                    videoTrackToInsert = timeline.Tracks[trackToInsert - 1] as VideoTrack;
                }
                if (videoTrackToInsert != null)
                {
                    foreach (var item in videoTrackToInsert.Items)
                    {
                        // For example, an item from 100 to 400 covers a source from 150 to 300,
                        // because 100 ≤ 150 and 400 ≥ 300.
                        if (item is TextItem && item.StartTime <= source.StartTime && (item.StartTime + item.Duration) >= (source.StartTime + source.Duration))
                        {
                            return item.Clone() as TextItem;
                        }
                    }
                }
            }

            return null;
        }

        public static void DeleteTextItemFromEasyModeTimeline(Timeline timeline, VisualItem source)
        {
            int trackToInsert = timeline.Tracks.Count - 3;
            if (timeline.MovieMode == MovieMode.ExpressMode)
            {
                VideoTrack videoTrackToInsert = null;
                if (trackToInsert > 0)
                {
                    videoTrackToInsert = timeline.Tracks[trackToInsert - 1] as VideoTrack;
                }
                if (videoTrackToInsert != null)
                {
                    foreach (var item in videoTrackToInsert.Items)
                    {
                        if (item is TextItem && item.StartTime <= source.StartTime && (item.StartTime + item.Duration) >= (source.StartTime + source.Duration))
                        {
                            // Only the first covering text item is removed, with Overwrite; the
                            // return stops the search there.
                            videoTrackToInsert.Remove((VisualItem)item, TrackOperateMode.Overwrite, true);
                            return;
                        }
                    }
                }
            }
        }

        public static void InsertTextItemToTimeline(Timeline timeline, VisualItem source)
        {
            int trackToInsert = timeline.Tracks.Count - 3;
            if (timeline.MovieMode == MovieMode.ExpressMode)
            {
                VideoTrack videoTrackToInsert = null;
                if (trackToInsert > 0)
                {
                    videoTrackToInsert = timeline.Tracks[trackToInsert - 1] as VideoTrack;
                }
                if (videoTrackToInsert != null)
                {
                    // The source is inserted with Overwrite onto that track, whatever its type.
                    videoTrackToInsert.Insert(source, TrackOperateMode.Overwrite);
                }
            }
        }

        /// <summary>
        /// Both getters look up an effect asset in CategoryManager by id.
        /// </summary>
        public static EffectAsset GetMotionBlurEffectAsset()
        {
            return CategoryManager.Instance.GetEffectByID(new Guid("56366f92-6da8-4eb3-a8c9-6100aa59c3bb"));
        }

        public static EffectAsset GetPillarBoxEffectAsset()
        {
            return CategoryManager.Instance.GetEffectByID(EffectGuids.PillarBoxFiller);
        }

        /// <summary>
        /// Returns a scale percentage for the source against the project frame, falling back to 100
        /// when the calculation is not positive. With a 1920×1080 project at 16:9 and a 1440×1080
        /// source at 4:3, _ratio is 1080 / 1080 = 1, and the result is 100 × 1440 × 1.778 / (1920 ×
        /// 1.333) = 100.
        /// </summary>
        public static double GetCalcFitToScreenValues(VisualItem sourceItem, VMDResolution projectResolution, VMDAspectRatio projectAspectRatio)
        {
            double fitToScreenValueResult = 100;
            double fitToScreenValueCalculated;
            double sourceItemWidth = sourceItem.MediaAsset.Resolution.Width;
            double sourceItemHight = sourceItem.MediaAsset.Resolution.Height;

            // The aspect ratio comes from the asset when one is set, and otherwise from width /
            // height.
            double sourceItemAspectRatio = (sourceItem.MediaAsset.AspectRatio != null) ? sourceItem.MediaAsset.AspectRatio.DoubleValue : (sourceItemWidth / sourceItemHight);
            VMDAspectRatio sourceItemAspectRatioObject = (sourceItem.MediaAsset.AspectRatio != null) ? sourceItem.MediaAsset.AspectRatio : VMDAspectRatio.FromDouble(sourceItemWidth / sourceItemHight);

            // A rotation or orientation of 90 or 270 swaps width and height and inverts the ratio.
            // For example, 1080×1920 at 9:16 becomes 1920×1080 at 16:9.
            if (sourceItem.MediaAsset.Rotation == 90 || sourceItem.MediaAsset.Rotation == 270 || sourceItem.MediaAsset.Orientation == 90 || sourceItem.MediaAsset.Orientation == 270)
            {
                sourceItemWidth = sourceItem.MediaAsset.Resolution.Height;
                sourceItemHight = sourceItem.MediaAsset.Resolution.Width;
                sourceItemAspectRatio = 1 / sourceItemAspectRatio;
                sourceItemAspectRatioObject = VMDAspectRatio.FromDouble(sourceItemAspectRatio);
            }

            double projectItemAspectRatio = VMDHelper.GetRealDisplayAspectRatio(projectResolution, projectAspectRatio);
            double screenWidth = projectResolution.Width;

            bool sourceOverScan = VMDHelper.HasOverScan(VMDResolution.FromInt((int)sourceItemWidth, (int)sourceItemHight), sourceItemAspectRatioObject);
            bool projectOverScan = VMDHelper.HasOverScan(projectResolution, projectAspectRatio);
            // If the project has overscan, the two nominal ratios match, and the real display
            // ratio differs, the calculation is handed to GetCalcScaleAndFitValues.
            if (projectOverScan && DoubleUtilities.AreClose(sourceItemAspectRatioObject.DoubleValue, projectAspectRatio.DoubleValue) && !DoubleUtilities.AreClose(sourceItemAspectRatio, projectItemAspectRatio))
            {
                return GetCalcScaleAndFitValues(sourceItem, projectResolution, projectAspectRatio);
            }

            bool isResetAspertRatio = false;
            // The nominal ratio is kept only when neither side has overscan and the ratios match.
            // Otherwise it is replaced by the source's real display ratio.
            if (!sourceOverScan && DoubleUtilities.AreClose(projectAspectRatio.DoubleValue, sourceItemAspectRatioObject.DoubleValue) && !projectOverScan)
            {
                isResetAspertRatio = true;
            }

            if (!isResetAspertRatio)
            {
                sourceItemAspectRatio = VMDHelper.GetRealDisplayAspectRatio(VMDResolution.FromInt((int)sourceItemWidth, (int)sourceItemHight), sourceItemAspectRatioObject);
            }

            double renderScreenHeight = screenWidth / sourceItemAspectRatio;
            double imageAngle = 0.0;
            // With imageAngle fixed at 0 the sine terms vanish. rotatedWidth is then the source
            // width and rotatedHeight is width / ratio, so _screen_project_hw_ratio equals the
            // source ratio.
            double rotatedWidth = Math.Abs(Math.Cos(imageAngle)) * sourceItemWidth + Math.Abs(Math.Sin(imageAngle)) * sourceItemWidth / sourceItemAspectRatio;
            double rotatedHeight = Math.Abs(Math.Sin(imageAngle)) * sourceItemWidth + Math.Abs(Math.Cos(imageAngle)) * sourceItemWidth / sourceItemAspectRatio;

            double _screen_project_hw_ratio = rotatedWidth / rotatedHeight;

            double screenHeight = screenWidth;
            // screenHeight is set to the width, and renderScreenWidth (width / project ratio) is
            // the screen's height. The branch picks height-based scaling for sources no wider than
            // the project.
            double renderScreenWidth = screenWidth / projectItemAspectRatio;
            double _ratio;
            if (_screen_project_hw_ratio <= projectItemAspectRatio)
            {
                _ratio = renderScreenWidth / rotatedHeight;
            }
            else
            {
                _ratio = screenHeight / rotatedWidth;
            }

            if (sourceItemAspectRatio < projectItemAspectRatio)
            {
                fitToScreenValueCalculated = 100
                    * ((_ratio) * sourceItemWidth * projectItemAspectRatio / (screenWidth * sourceItemAspectRatio));
            }
            else
            {
                fitToScreenValueCalculated = 100 * (_ratio) * sourceItemWidth / (screenWidth);
            }

            if (fitToScreenValueCalculated > 0)
            {
                fitToScreenValueResult = fitToScreenValueCalculated;
            }

            return fitToScreenValueResult;
        }

        /// <summary>
        /// Pan/Zoom params :
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <param name="projectResolution"></param>
        /// <param name="projectAspectRatio"></param>
        /// <returns></returns>
        public static double GetCalcOriginalSizeValues(VisualItem sourceItem, VMDResolution projectResolution, VMDAspectRatio projectAspectRatio)
        {
            // Returns -1 for null inputs, a non-positive resolution, or a non-positive result.
            // Otherwise, as traced below, it returns the source's height as a percentage of the
            // project's height, or its width as a percentage of the project's width.
            if (sourceItem == null || sourceItem.MediaAsset == null
                || projectResolution == null || projectAspectRatio == null)
            {
                return -1;
            }

            IMediaAsset mediaAsset = sourceItem.MediaAsset;

            double sourceItemWidth = mediaAsset.Resolution.Width;
            double sourceItemHight = mediaAsset.Resolution.Height;

            if (sourceItemWidth <= 0 || sourceItemHight <= 0)
            {
                return -1;
            }

            double srcItemAspectRatio;
            if (mediaAsset.Rotation == 90 || mediaAsset.Rotation == 270 || mediaAsset.Orientation == 90 || mediaAsset.Orientation == 270)
            {
                sourceItemWidth = mediaAsset.Resolution.Height;
                sourceItemHight = mediaAsset.Resolution.Width;
                srcItemAspectRatio = sourceItemWidth / sourceItemHight;
            }
            else if (mediaAsset.Type == AssetType.Video &&
                    mediaAsset.AspectRatio != null && mediaAsset.AspectRatio.IsStandard)
            {
                srcItemAspectRatio = mediaAsset.AspectRatio.DoubleValue;
            }
            else
            {
                srcItemAspectRatio = sourceItemWidth / sourceItemHight;
            }

            double prjectAspectRatio = projectAspectRatio.DoubleValue;
            // A non-positive project ratio falls back to the project's pixel width / height.
            if (prjectAspectRatio <= 0)
            {
                prjectAspectRatio = (double)projectResolution.Width / projectResolution.Height;
            }

            double widthHeihtRatio;
            // If the source is no wider than the project ratio, height decides (about 100 × srcH /
            // projH); otherwise width decides (about 100 × srcW / projW). For a 640×480 source in
            // a 1920×1080 project at 16:9, 853 ≥ 640, so the result is about 100 × 853 / 1920 ≈
            // 44.4. The int casts truncate each intermediate size.
            int imgWidthInProject = (int)(sourceItemHight * prjectAspectRatio);
            if (imgWidthInProject >= (srcItemAspectRatio * sourceItemHight))
            {
                int srcWidthInProject = (int)(projectResolution.Height * prjectAspectRatio);
                widthHeihtRatio = srcWidthInProject > 0 ? (100.0 * imgWidthInProject) / srcWidthInProject : -1;
            }
            else
            {
                int imgHeightInProject = (int)(sourceItemWidth / prjectAspectRatio);
                int srcHeightInProject = (int)(projectResolution.Width / prjectAspectRatio);
                widthHeihtRatio = srcHeightInProject > 0 ? (100.0 * imgHeightInProject) / srcHeightInProject : -1;
            }

            if (widthHeihtRatio > 0)
            {
                return widthHeihtRatio;
            }

            return -1;
        }

        /// <summary>
        /// Writes one value to both axes of the scale property at BasicEffects[2]. The item must
        /// have at least three basic effects.
        /// </summary>
        public static void SetCalcScaleAndFitValues(SourceItem sourceItem, double value)
        {
            if (sourceItem != null)
            {
                FXPropertyScale fxPropertyScale = (sourceItem.BasicEffects[2].EffectProperty.Properties[0] as FXPropertyScale);
                if (fxPropertyScale != null)
                {
                    fxPropertyScale.Horizontal = value;
                    fxPropertyScale.Vertical = value;
                }
            }
        }

        /// <summary>
        /// With the angle fixed at 0, the result comes to 100 × the larger aspect ratio divided by
        /// the smaller. Equal ratios give 100, and a non-positive result falls back to 100.
        /// </summary>
        public static double GetCalcScaleAndFitValues(VisualItem sourceItem, VMDResolution projectResolution, VMDAspectRatio projectAspectRatio)
        {
            double fitToScreenValueResult = 100;
            double fitToScreenValueCalculated;
            double sourceItemWidth = sourceItem.MediaAsset.Resolution.Width;
            double sourceItemHight = sourceItem.MediaAsset.Resolution.Height;

            double sourceItemAspectRatio = (sourceItem.MediaAsset.AspectRatio != null) ? sourceItem.MediaAsset.AspectRatio.DoubleValue : (sourceItemWidth / sourceItemHight);
            VMDAspectRatio sourceItemAspectRatioObject = (sourceItem.MediaAsset.AspectRatio != null) ? sourceItem.MediaAsset.AspectRatio : VMDAspectRatio.FromDouble(sourceItemWidth / sourceItemHight);
            if (sourceItem.MediaAsset.Rotation == 90 || sourceItem.MediaAsset.Rotation == 270 || sourceItem.MediaAsset.Orientation == 90 || sourceItem.MediaAsset.Orientation == 270)
            {
                sourceItemWidth = sourceItem.MediaAsset.Resolution.Height;
                sourceItemHight = sourceItem.MediaAsset.Resolution.Width;
                sourceItemAspectRatio = 1 / sourceItemAspectRatio;
                sourceItemAspectRatioObject = VMDAspectRatio.FromDouble(sourceItemAspectRatio);
            }

            double projectItemAspectRatio = VMDHelper.GetRealDisplayAspectRatio(projectResolution, projectAspectRatio);
            double screenWidth = projectResolution.Width;

            bool sourceOverScan = VMDHelper.HasOverScan(VMDResolution.FromInt((int)sourceItemWidth, (int)sourceItemHight), sourceItemAspectRatioObject);
            bool projectOverScan = VMDHelper.HasOverScan(projectResolution, projectAspectRatio);

            bool isResetAspertRatio = false;
            if (!sourceOverScan && DoubleUtilities.AreClose(projectAspectRatio.DoubleValue, sourceItemAspectRatioObject.DoubleValue) && !projectOverScan)
            {
                isResetAspertRatio = true;
            }

            if (!isResetAspertRatio)
            {
                sourceItemAspectRatio = VMDHelper.GetRealDisplayAspectRatio(VMDResolution.FromInt((int)sourceItemWidth, (int)sourceItemHight), sourceItemAspectRatioObject);
            }

            double renderScreenHeight = screenWidth / projectItemAspectRatio;
            double imageAngle = 0.0;
            // Here rotatedWidth and rotatedHeight are the project screen's width and height, so
            // rotatedRatio is the project ratio.
            double rotatedWidth = Math.Abs(Math.Cos(imageAngle)) * screenWidth + Math.Abs(Math.Sin(imageAngle)) * screenWidth / projectItemAspectRatio;
            double rotatedHeight = Math.Abs(Math.Sin(imageAngle)) * screenWidth + Math.Abs(Math.Cos(imageAngle)) * screenWidth / projectItemAspectRatio;

            double rotatedRatio = rotatedWidth / rotatedHeight;
            double undoWidth = sourceItem.MediaAsset.Resolution.Width;
            double srcItemRatio = sourceItem.MediaAsset.Resolution.Width / sourceItemAspectRatio;
            double _ratio;
            // For a 4:3 source in a 1920-wide 16:9 project, _ratio is 1920 / sourceWidth, and the
            // first formula below gives 100 × 1.778 / 1.333 ≈ 133.3. For a 2.35:1 source, _ratio
            // is 1080 × 2.35 / sourceWidth, and the second formula gives 100 × 1080 × 2.35 / 1920
            // ≈ 132.2.
            if (rotatedRatio < sourceItemAspectRatio)
            {
                _ratio = rotatedHeight * sourceItemAspectRatio / sourceItemWidth;
            }
            else
            {
                _ratio = rotatedWidth / sourceItemWidth;
            }
            if (sourceItemAspectRatio < projectItemAspectRatio)
            {
                fitToScreenValueCalculated = 100
                    * ((_ratio) * sourceItemWidth * projectItemAspectRatio / (screenWidth * sourceItemAspectRatio));
            }
            else
            {
                fitToScreenValueCalculated = 100 * (_ratio) * sourceItemWidth / (screenWidth);
            }

            if (fitToScreenValueCalculated > 0)
            {
                fitToScreenValueResult = fitToScreenValueCalculated;
            }

            return fitToScreenValueResult;
        }
    }
}
