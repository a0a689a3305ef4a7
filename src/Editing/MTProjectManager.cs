/*
 * Singleton helper for motion-tracking project files (.nmc). It manages a MotionTracker folder
 * under the application data directory and a sibling folder beside the current project file.
 * SplitMTProject loads a saved project, stretches it to a time span and saves the result to a new
 * path, logging failures instead of throwing them. Static helpers turn a frame rate into an exact
 * numerator/denominator pair and convert frame counts into duration units.
 */
using System;
using System.IO;
using SelleVan.Common;
using NEEPro;

namespace SelleVan.Editing
{
    public class MTProjectManager : SingletonObject<MTProjectManager>
    {
        /// <summary>
        /// Created on first use by InitEditingEngine and then reused for every split; plugins are
        /// loaded only when it is created.
        /// </summary>
        private IEditingEngine _editingEngine;

        private MTProjectManager()
        {

        }

        /// <summary>
        /// Deletes the whole MotionTracker folder recursively. Any exception is logged and
        /// swallowed, so callers get no signal that the delete failed.
        /// </summary>
        public void ClearAll()
        {
            try
            {
                string motionTrackingDir = Path.Combine(AppData.AppDataFolder, "MotionTracker");
                if (Directory.Exists(motionTrackingDir))
                {
                    DirectoryInfo di = new DirectoryInfo(motionTrackingDir);
                    di.Delete(true);
                }
            }
            catch (Exception ex)
            {
                NVTrace.ExceptionOutput(ex);
            }
        }

        /// <summary>
        /// Returns an empty string when no project path is available. Otherwise it keeps oldPath's
        /// file name and places it in a '&lt;project name&gt;_NVMotionTracker' folder next to the
        /// project, creating that folder if needed. Example: project C:\p\film.ext and oldPath
        /// X\a.nmc give C:\p\film_NVMotionTracker\a.nmc.
        /// </summary>
        public string GetNewPathFromNVProject(String oldPath)
        {
            string dir = Router.ExternalFunctionManager.GetNVProjectPath();
            if (string.IsNullOrEmpty(dir))
            {
                return "";
            }

            string path = Path.GetDirectoryName(dir);
            string name = Path.GetFileNameWithoutExtension(dir);
            path = Path.Combine(path, name + "_NVMotionTracker");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return Path.Combine(path, Path.GetFileName(oldPath));
        }

        /// <summary>
        /// The folder is created if missing, so callers can write to the returned path straight
        /// away.
        /// </summary>
        public string GetTempFolder()
        {
            string tempPath = Path.Combine(AppData.AppDataFolder, "MotionTracker");
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            return tempPath;
        }

        public string GetNewPathFromTempFolder(String oldPath)
        {
            return Path.Combine(this.GetTempFolder(), Path.GetFileName(oldPath));
        }

        private void InitEditingEngine()
        {
            if (_editingEngine == null)
            {
                _editingEngine = new EditingEngineClass();
                _editingEngine.GetEffectManager().LoadPlugins(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NEE", "plugins"));
            }
        }

        private void CheckEditingEngine()
        {
            if (_editingEngine == null)
            {
                InitEditingEngine();
            }
        }

        /// <summary>
        /// Builds the file name as '&lt;modelName&gt;-&lt;new GUID&gt;.nmc' in the temp folder, so
        /// repeated calls with the same model get distinct files.
        /// </summary>
        public string GetRandomMTProjectPath(string modelName)
        {
            Guid newGuid = Guid.NewGuid();
            string projectFile = modelName + "-" + newGuid.ToString() + ".nmc";
            return Path.Combine(SingletonObject<MTProjectManager>.Instance.GetTempFolder(), projectFile);
        }

        /// <summary>
        /// startTime and stopTime must be non-negative because they are cast to UInt64 for the
        /// span. A null load returns silently, a null stretch result is logged and nothing is
        /// saved, and any exception is logged and swallowed.
        /// </summary>
        public void SplitMTProject(string oldPath, long startTime, long stopTime, string newPath, double frameRate)
        {
            try
            {
                CheckEditingEngine();
                ITimeline timeline = _editingEngine.LoadTimeline(oldPath);
                if (timeline == null)
                {
                    return;
                }

                TLTimeSpan span;
                span.start = (UInt64)startTime;
                span.end = (UInt64)stopTime;

                ITimeline newTimeline = _editingEngine.StretchTimeline(timeline, span);
                if (newTimeline != null)
                {
                    _editingEngine.SaveTimeline(newTimeline, newPath);
                }
                else
                {
                    NVTrace.ErrorOutput("Cannot split motion trakcer timeline");
                }
            }
            catch (Exception ex)
            {
                NVTrace.ExceptionOutput(ex);
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first close match. Example: 29.97 becomes 30000/1001
        /// and 25 becomes 25/1. Any other rate is scaled to thousandths and truncated, so 12.5
        /// becomes 12500/1000.
        /// </summary>
        public static void GetFrameRateNumeratorAndDenominator(double frameRate, ref uint frameRateNumerator, ref uint frameRateDenominator)
        {
            if (DoubleUtilities.AreVeryClose(29.97, frameRate))
            {
                frameRateNumerator = 30000;
                frameRateDenominator = 1001;
                return;
            }
            else if (DoubleUtilities.AreVeryClose(23.976, frameRate))
            {
                frameRateNumerator = 24000;
                frameRateDenominator = 1001;
                return;
            }
            else if (DoubleUtilities.AreVeryClose(59.94, frameRate))
            {
                frameRateNumerator = 60000;
                frameRateDenominator = 1001;
                return;
            }
            else if (DoubleUtilities.AreVeryClose(25, frameRate))
            {
                frameRateNumerator = 25;
                frameRateDenominator = 1;
                return;
            }
            else if (DoubleUtilities.AreVeryClose(50, frameRate))
            {
                frameRateNumerator = 50;
                frameRateDenominator = 1;
                return;
            }
            else if (DoubleUtilities.AreVeryClose(24, frameRate))
            {
                frameRateNumerator = 24;
                frameRateDenominator = 1;
                return;
            }
            else if (DoubleUtilities.AreVeryClose(60, frameRate))
            {
                frameRateNumerator = 60;
                frameRateDenominator = 1;
                return;
            }
            else if (DoubleUtilities.AreVeryClose(30, frameRate))
            {
                frameRateNumerator = 30;
                frameRateDenominator = 1;
                return;
            }
            {
                frameRateNumerator = (uint)(frameRate * 1000);
                frameRateDenominator = 1000;
            }
        }

        /// <summary>
        /// Computes frames × denominator / numerator × RefTime.Units and rounds the result.
        /// Example: 30 frames at 29.97 give 30 × 1001 / 30000 = 1.001 seconds' worth of
        /// RefTime.Units.
        /// </summary>
        public static long FrameCountToDuration(long framecount, double frameRate)
        {
            UInt32 frameRateNumerator = 0, frameRateDenominator = 0;
            GetFrameRateNumeratorAndDenominator(frameRate, ref frameRateNumerator, ref frameRateDenominator);
            return (long)Math.Round(((double)framecount * frameRateDenominator / (double)frameRateNumerator) * RefTime.Units);
        }
    }

}
