/*
 * Keeps the editor's user settings as one object tree of per-area sections that is stored as XML
 * in a single config file under the application data folder. Load reads and deserializes that
 * file; when the file is missing it writes one built from the field defaults. FixConfig then
 * settles values that depend on the running machine. ReLoad swaps every section of an existing
 * instance for a freshly loaded one, and Save writes the whole tree back to the same path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using SelleVan.Editing.Interface;
using SelleVan.Utilities;

namespace SelleVan.Editing
{
    /// <summary>
    /// Each public field becomes an XML element. XmlSerializer builds the object with its
    /// parameterless constructor and only sets the elements it finds, so an initializer here is the
    /// value used when a saved file lacks that element.
    /// </summary>
    public class EditingSection
    {
        public ToolTipShowType ToolTipsDisplay    = ToolTipShowType.Long;
        public int             ScaleUIToolTipTimes;
        /// <summary>
        /// The initializer runs when each instance is built, so the default follows the current
        /// user's Pictures folder on that machine.
        /// </summary>
        public string          SavePictureDirectory    = System.Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        public SavedPictureFormat SavePictureFormat = SavedPictureFormat.Png;
        public string          OpenFileDialogInitialDirectory = string.Empty;
        public int             NEEOOPRemainMemory             = 1000;
        public bool            IsDarkMode;
    }

    public class EffectSection
    {
        public TrackOperateMode  TrackOperateMode;
        public LinkedAudioBehavior LinkedAudioBehavior = LinkedAudioBehavior.UnlinkAndDelete;
    }

    public class PreviewSection
    {
        public bool               IsSnappingToObject      = true;
        public bool               IsGuidelineVisible;   
        public bool               IsRulerVisible;
        public bool               IsSafeAreaVisible;
        public PreviewSize        PreviewSize               = PreviewSize.QualityMedium;
        public bool               IsAutoQualityMode         = true;
        /// <summary>
        /// 16.0 / 9.0 evaluates to about 1.778, a 16:9 width-to-height ratio.
        /// </summary>
        public double             PreviewAdvModeAspectRatio = 16.0 / 9.0;
        public double             PreviewExpModeAspectRatio = 16.0 / 9.0;
        public bool               IsSnappingToGuide;
        public RenderMode         RenderMode;
    }

    public class AssetsSection
    {
        public int          MedidaDataSelectedTab;
        public double       PropertyViewWidth;
        public double       PrePropertyViewWidth; 
        public int          PictureDuration = 4;
        public int          VideoEffectDuration = 4;
        public int          TextEffectDuration = 4;
        public int          VideoTransitionDuration = 1;
        public int          AudioTransitionDuration = 1;
        public GroupMode    VideoGroupGroupMode = GroupMode.None;
        public GroupMode    AudioGroupGroupMode = GroupMode.None;
        public GroupMode    PictureGroupGroupMode = GroupMode.None;
        public SortMode     VideoGroupSortMode = SortMode.Name;
        public SortMode     AudioGroupSortMode = SortMode.MyAudio;
        public SortMode     PictureGroupSortMode = SortMode.Name;
        public ViewMode     EffectViewMode = ViewMode.ThumbnailMode;
        public ViewMode     MediaDataViewMode = ViewMode.SmallThumbnailMode;
        public int          EffectSelectedTab = 5;
        public double       EffectCategoryViewWidth = 1;
        public double       EffectViewWidth = 1;
        public bool         IsPropertyShowed = true;
        public int          ImportLimitation = 2000;
        public bool         StablizeVideoVisible = true;
        public bool         FastSlowMotionVisible = true;
        public DefaultScaleType DefaultScale = DefaultScaleType.FillOutToFrame;
    }

    /// <summary>
    /// These defaults are a 720x576 PAL frame at 25 frames per second. They are used whenever a
    /// saved file has no Timeline values.
    /// </summary>
    public class TimelineSetion
    {
        public AudioChannel     AudioChannel    = AudioChannel.Stereo;
        public ProjectMode      LastProjectMode;
        public int              CustomWidth     = 720;
        public int              CustomHeight    = 576;
        public VideoResolution  VideoResolution = VideoResolution.TV_Widescreen;
        public VideoFormat      VideoFormat     = VideoFormat.PAL;
        public double           FrameRate       = 25;
        public int              ObjectLimitation = 2000;
        /// <summary>
        /// The sums are folded at compile time: 262 + 45 gives 307 and, below, 262 + 4 gives 266.
        /// </summary>
        public double           TimelineHeight  = 262 + 45;
        public double           StoryBoardHeight = 262 + 4;
    }

    /// <summary>
    /// Every flag here defaults to false because none has an initializer.
    /// </summary>
    public class ConfirmDialogSection
    {
        public bool ProjectSettingChanged     ;
        public bool TimelineSettingChanged    ;
        public bool TimelineSettingNotCompatible;
        public bool DeleteAsset               ;
        public bool PreviewFailed             ;
        public bool NotEnoughHandlingLength   ;
        public bool EasyModeToAdvancedMode    ;
        public bool OpenExpandWarnningInEasyMode     ;
        public bool OpenExpandWarnningInAdvancedMode ;
        public bool OverwritePip;
        public bool UnlinkAndDeleteWarning;
        public bool LinkedAudioDeleteWarningInAdvancedMode;
        public bool UseTransitionsWhenSnappingClips;
    }

    public class MovieWizardSection
    {
        public bool ApplySceneDetection;
        public bool IsPanZoomEnabled    = true;
        public bool IsThemeMusicEnabled = true;
        public double MusicBalance      = 40;
        public string ThemeUnexpandedCategory = string.Empty;
        public System.Guid ThemeGuid    = Guid.Empty;
        public Guid   OneClickThemeGuid         = Guid.Empty;
        public Guid   VerticalOneClickThemeGuid = Guid.Empty;
        public Guid   OneClickDiscMenuGuid      = Guid.Empty;
        public string CustomThemePath           = string.Empty;
    }

    public class BGRenderingSection
    {
        public bool      IsEnabled;
        public BGRenderingMode Mode;
        public bool      ShowIndicator;
        public string    MainFolder   = AppData.AppDataRenderedFolder;
        public uint      MaxRenderedSize = 5120;
        public BGRenderingCodec Codec    = BGRenderingCodec.Mpeg2;
        public int       Sensitivity    = 20000;
        public uint      RefreshPeriod  = 1000;
    }

    public class PipEffectSection
    {
        public int        PipEffectDuration;
        public Guid       TemplateGuid         = Guid.Empty;
        public StretchType StretchType;
        public StretchOption StretchOption;
        public string     BackgroundImage      = String.Empty;
        public double     ScrollPosition;
        public string     PipUnexpandedCategory   = string.Empty;
        public string     BackgroundImageThumbnail = string.Empty;
    }

    public class ProjectsSection
    {
        public bool IsEncodeSlideshowAsMovieEnable;
    }

    public class DebugSection
    {
        public bool IsMovieWizardLogged;
        public bool IsEditingDebugLogged;
        public bool AllowDefaultPropertyUI;
        public bool IsEditingDebugEnable;
        public bool IsObjectsNumberLogged;
    }

    /// <summary>
    /// Each section field is replaced as a whole by ReLoad. Code that holds a reference to a
    /// section object keeps the old values after a reload.
    /// </summary>
    public class Configuration
    {
        public EditingSection   Editing    = new EditingSection();
        public PreviewSection   Preview    = new PreviewSection();
        public AssetsSection    Assets     = new AssetsSection();
        public TimelineSetion   Timeline   = new TimelineSetion();
        public ConfirmDialogSection ConfirmDialog = new ConfirmDialogSection();
        public MovieWizardSection MovieWizard  = new MovieWizardSection();
        public BGRenderingSection BGRendering  = new BGRenderingSection();
        public PipEffectSection   PipEffect    = new PipEffectSection();
        public EffectSection Effect            = new EffectSection();
        public DebugSection Debug              = new DebugSection();
        public ProjectsSection Projects        = new ProjectsSection();

        /// <summary>
        /// Every failure, including a malformed file, is traced and answered with a plain default
        /// instance. That fallback has not been through FixConfig and is not saved, so the file on
        /// disk stays as it was.
        /// </summary>
        public static Configuration Load()
        {
            try
            {
                Configuration config;
                if (File.Exists(configFilePath))
                {
                    using (FileStream fs = new FileStream(configFilePath, FileMode.Open))
                    {
                        fs.Seek(0, SeekOrigin.Begin);
                        XmlSerializer xs = new XmlSerializer(typeof(Configuration));
                        config = xs.Deserialize(fs) as Configuration;
                        fs.Close();
                    }
                    // Stored values for RenderMode and IsEditingDebugEnable are adjusted here,
                    // after deserialization, so the machine-dependent values win.
                    config.FixConfig();
                }
                else
                {
                    config = new Configuration();
                    config.FixConfig();
                    // On first run this writes the defaults to disk. Save catches its own errors,
                    // so a failed write still returns the config.
                    config.Save();
                }
                return config;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
            return new Configuration();
        }

        /// <summary>
        /// Load creates a separate instance, and its sections are copied into this one so that
        /// callers holding this object see the new values. All eleven section fields are
        /// reassigned.
        /// </summary>
        public void ReLoad()
        {
            var config = Load();
            Editing  = config.Editing;
            Assets   = config.Assets;
            BGRendering = config.BGRendering;
            ConfirmDialog = config.ConfirmDialog;
            Debug = config.Debug;
            MovieWizard = config.MovieWizard;
            PipEffect = config.PipEffect;
            Preview = config.Preview;
            Timeline = config.Timeline;
            Effect = config.Effect;
            Projects = config.Projects;
        }

        public void Save()
        {
            try
            {
                // Serializing into memory first means an exception from XmlSerializer happens
                // before the file is opened. FileMode.Create would otherwise have already emptied
                // the existing config.
                using (MemoryStream memStream = new MemoryStream())
                {
                    XmlSerializer xs = new XmlSerializer(typeof(Configuration));
                    xs.Serialize(memStream, this);
                    memStream.Seek(0, SeekOrigin.Begin);

                    // FileMode.Create truncates an existing file or creates a new one. The
                    // buffered bytes then replace the whole content.
                    using (Stream writeStream = new FileStream(configFilePath, FileMode.Create, FileAccess.ReadWrite))
                    {
                        writeStream.Write(memStream.ToArray(), 0, (int)memStream.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                // Save reports errors here instead of rethrowing them, so callers cannot tell
                // whether the write succeeded.
                NVTrace.ExceptionOutput(ex);
            }
        }

        /// <summary>
        /// The empty catch lets a failure in either adjustment pass silently. Any values set before
        /// the failure remain.
        /// </summary>
        private void FixConfig()
        {
            try
            {
                //Fix render mode if it is not set (Auto).
                if (Preview.RenderMode == RenderMode.Auto)
                {
                    //D3DImage is the preferred mode in none vista.
                    if (Environment.OSVersion.Version.Major < 6)
                        Preview.RenderMode = RenderMode.D3DImage;
                    else
                        Preview.RenderMode = RenderMode.HWnd;
                }

                // The stored flag is ignored. It is set on every load from whether the editing
                // debug folder exists at that moment.
                if (Directory.Exists(AppData.EditingDebugFolder))
                    Debug.IsEditingDebugEnable = true;
                else
                    Debug.IsEditingDebugEnable = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// The path is resolved once, when the type is first used, and is shared by Load and Save.
        /// </summary>
        private static string configFilePath = Path.Combine(AppData.AppDataFolder, "SelleVan.config");
    }
}
