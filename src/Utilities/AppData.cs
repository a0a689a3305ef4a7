/*
 * Resolves per-user folder paths once, in the static constructor. The sources are the roaming
 * profile, the local profile, the TEMP variable and the folder of the running executable. The
 * constructor also creates the temp, cache and graphic-object cache folders, and the properties
 * return the stored strings. If the constructor hits an ArgumentException or IOException partway,
 * the fields not yet assigned stay empty strings. CleanAll empties the temp folder. The two stream
 * properties open XML resources through WPF pack URIs and return null when that fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace SelleVan.Utilities
{
    public static class AppData
    {
        /// <summary>
        /// Relative path placed under both the roaming and the local profile roots, so roaming data
        /// and local cache sit in parallel trees with the same three-level name.
        /// </summary>
        private static readonly string AppFolder = Path.Combine("Ellemex", "Ellemex 12", "Ellemex Vision");
        private const string CacheFolder = "Cache";
        private const string RenderedFolder = "Rendered Files";
        private const string DebugFolder = "Debug";
        private const string GraphicObjectCacheFolder = "GraphicObjectCache";
        private const string WaveformCache = "WaveformCache";
        private const string EffectsFolder = "Effect";
        private const string EllemexDebugFolder = "Ellemex_Debug";
        private const string CustomEffectFolder = "CustomEffect";

        public const string CacheFileExtension = ".cache";
        /// <summary>
        /// Stored without the leading dot that CacheFileExtension carries.
        /// </summary>
        public const string ThumbnailCacheExtension = "thmb";

        private const string DatabaseName = "localstorage.db";
        private static string sysAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// Where TEMP is unset, as on Linux, the system's temp path stands in for it.
        /// </summary>
        private static string sysTempFolder = Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath();
        private static string sysLocalDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        /// <summary>
        /// The folder the application was started from, so C:\Apps\Vision\Vision.exe gives
        /// C:\Apps\Vision (under Mono the main module is the runtime, not the program). Static field
        /// initializers run before the static constructor, so this value is ready when the effects
        /// path is built.
        /// </summary>
        private static string ApplicationModulePath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);

        /// <summary>
        /// Every path field starts as an empty string, so if the constructor stops at an exception
        /// the properties return empty strings rather than null.
        /// </summary>
        private static string _appDataFolder = string.Empty;
        private static string _ellemex10AppDataFolder = string.Empty;
        private static string _appTempFolder = string.Empty;
        private static string _appDataCacheFolder = string.Empty;
        private static string _appDataRenderFolder = string.Empty;
        private static string _appDataDebugFolder = string.Empty;

        private static string _appGraphicObjectCacheFolder = string.Empty;
        private static string _waveformCacheFolder = string.Empty;
        private static string _effectsConfigFolder = string.Empty;
        private static string _databaseFilePath = string.Empty;
        private static string _appCustomEffectFolder = string.Empty;

        /// <summary>
        /// All paths are built before any folder is created, and the cache subfolder and database
        /// paths must follow _appDataCacheFolder because they are combined from it. Only the temp,
        /// cache and graphic-object cache folders are created here. Render, debug, waveform and
        /// effects folders are left to whoever uses them. No exception escapes this constructor.
        /// </summary>
        static AppData()
        {
            try
            {
                _appDataFolder = Path.Combine(sysAppDataFolder, AppFolder);

                _appTempFolder = Path.Combine(sysTempFolder, "NV_Cache");
                // Cache and rendered files go under the local profile, for example
                // <LocalApplicationData>\Ellemex\Ellemex 12\Ellemex Vision\Cache, while debug
                // output sits under the roaming folder.
                _appDataCacheFolder = Path.Combine(sysLocalDataFolder, AppFolder, CacheFolder);
                _appDataRenderFolder = Path.Combine(sysLocalDataFolder, AppFolder, RenderedFolder);
                _appDataDebugFolder = Path.Combine(_appDataFolder, DebugFolder);

                _appGraphicObjectCacheFolder = Path.Combine(_appDataCacheFolder, GraphicObjectCacheFolder);
                _waveformCacheFolder = Path.Combine(_appDataCacheFolder, WaveformCache);
                _effectsConfigFolder = Path.Combine(ApplicationModulePath, EffectsFolder);
                _databaseFilePath = Path.Combine(_appDataCacheFolder, DatabaseName);
                _appCustomEffectFolder = Path.Combine(_appDataFolder, CustomEffectFolder);

                // Directory.CreateDirectory also creates any missing parent folders, so each call
                // works even on a profile where none of the Ellemex folders exist yet.
                if (!Directory.Exists(AppTempFolder))
                {
                    Directory.CreateDirectory(AppTempFolder);
                }
                if (!Directory.Exists(AppDataCacheFolder))
                {
                    Directory.CreateDirectory(AppDataCacheFolder);
                }
                if (!Directory.Exists(AppGraphicObjectCacheFolder))
                {
                    Directory.CreateDirectory(AppGraphicObjectCacheFolder);
                }
            }
            catch (ArgumentException)
            {
            }
            catch (System.IO.IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Deletes only the top-level files of the temp folder and leaves subfolders alone. The try
        /// wraps the whole loop, so the first file that cannot be deleted stops the loop, for
        /// example one still open. The remaining files stay, and the error is swallowed.
        /// </summary>
        public static void CleanAll()
        {
            if (Directory.Exists(AppTempFolder))
            {
                try
                {
                    string[] files = Directory.GetFiles(AppTempFolder);
                    foreach (string file in files)
                    {
                        File.Delete(file);
                    }
                }
                catch (ArgumentException)
                {
                }
                catch (System.IO.IOException)
                {
                }
                catch (NotSupportedException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        public static string AppDataFolder
        {
            get { return _appDataFolder; }
        }

        public static string AppTempFolder
        {
            get { return _appTempFolder; }
        }

        public static string AppDataCacheFolder
        {
            get { return _appDataCacheFolder; }
        }

        public static string AppDataRenderedFolder
        {
            get { return _appDataRenderFolder; }
        }

        public static string AppDataDebugFolder
        {
            get { return _appDataDebugFolder; }
        }

        public static string AppGraphicObjectCacheFolder
        {
            get { return _appGraphicObjectCacheFolder; }
        }

        public static string WaveformCacheFolder
        {
            get { return _waveformCacheFolder; }
        }

        public static string EffectsConfigFolder
        {
            get { return _effectsConfigFolder; }
        }

        /// <summary>
        /// The user's own effect settings, under the roaming folder; the custom effect helper
        /// creates the subfolders when it saves.
        /// </summary>
        public static string AppCustomEffectFolder
        {
            get { return _appCustomEffectFolder; }
        }

        /// <summary>
        /// Computed on every read, directly under the roaming profile root rather than under
        /// AppFolder, and this class never creates it.
        /// </summary>
        public static string EditingDebugFolder
        {
            get { return Path.Combine(sysAppDataFolder, EllemexDebugFolder); }
        }

        /// <summary>
        /// Returns null when the resource cannot be opened; otherwise the caller receives the
        /// stream and should dispose it. The Express variant below differs only in the resource
        /// name.
        /// </summary>
        public static Stream WlmmAdvanceExtentsStream
        {
            get
            {
                try
                {
                    return System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/NVResources;component/Configure/WlmmExtents.xml")).Stream;
                }
                catch (System.IO.IOException)
                {
                    return null;
                }
                catch (System.ArgumentException)
                {
                    return null;
                }
            }
        }

        public static Stream WlmmExpressExtentsStream
        {
            get
            {
                try
                {
                    return System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/NVResources;component/Configure/WlmmExpressExtents.xml")).Stream;
                }
                catch (System.IO.IOException)
                {
                    return null;
                }
                catch (System.ArgumentException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Sits in the cache folder the constructor creates, so that folder exists before a
        /// database is opened there, unless construction stopped early.
        /// </summary>
        public static string DatabaseFilePath { get { return _databaseFilePath; } }
    }
}
