/*
 * Finds a thumbnail image for a scene item by trying two routes in order. First it scans the items
 * on the scene's timeline for a source asset inside a MovieWizard folder and picks a thumbnail PNG
 * from that folder, preferring 16:9 names over 4:3 names. If that fails, it looks the scene's
 * NeeGuid up in a process-wide map, built once under a lock, from every GUID found in installed
 * template files to the thumbnail file each template names. Any exception is logged and yields
 * null, and each successful lookup is traced with its route and timing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using SelleVan.Assets.Interface;
using SelleVan.Common;
using SelleVan.Editing;

namespace SelleVan.Editing
{
    internal static class SceneThumbnailFallback
    {
        // An effect with no thumbnail of its own (story boards) can still inherit one from a
        // sibling scene of the same theme, or borrow a preview PNG recorded in its template.
        private const string ThemeFolderMarker = "\\MovieWizard\\";
        /// <summary>
        /// Checked in this order: a name ending in _16_9 beats one ending in _4_3, and if neither
        /// exists the first file in the folder listing is used.
        /// </summary>
        private static readonly string[] AspectSuffixes = { "_16_9", "_4_3" };

        private static readonly object _indexSync = new object();
        /// <summary>
        /// Null until it is first needed. After that it is shared by all callers and never rebuilt,
        /// so templates installed later are not seen for the rest of the process.
        /// </summary>
        private static Dictionary<Guid, string> _templateIndex;

        /// <summary>
        /// Returns null for a null item, when both routes fail, or when either route throws. The
        /// logged route is the last one tried, and no trace line is written when an exception
        /// occurs.
        /// </summary>
        internal static string Resolve(SceneItem sceneItem)
        {
            if (sceneItem == null)
            {
                return null;
            }

            Stopwatch watch = Stopwatch.StartNew();
            string route = "themeFolder";
            string resolved = null;
            try
            {
                resolved = ResolveFromSiblingThemeFolder(sceneItem);
                if (resolved == null)
                {
                    route = "templateIndex";
                    resolved = ResolveFromTemplateIndex(sceneItem.NeeGuid);
                }
            }
            catch (Exception ex)
            {
                NVTrace.ErrorOutput("[Editing] Scene thumbnail fallback failed: {0}", ex.Message);
                return null;
            }

            watch.Stop();
            NVTrace.TraceOutput("[Editing] Scene thumbnail fallback: guid={0} route={1} found={2} elapsed={3}ms path='{4}'",
                sceneItem.NeeGuid, route, resolved != null, watch.ElapsedMilliseconds, resolved);
            return resolved;
        }

        // The theme's own thumbnail PNGs live beside the template, wide-screen ones preferred.
        // Story-board scene items are visual copies of scenes from the same theme, so a sibling scene
        // in the current project points at that folder.
        private static string ResolveFromSiblingThemeFolder(SceneItem sceneItem)
        {
            // A scene that is not attached to a Timeline has no siblings to borrow from.
            Timeline timeline = sceneItem.FindParent<Timeline>();
            if (timeline == null)
            {
                return null;
            }

            foreach (Track track in timeline.AllTimelineTracks)
            {
                if (track == null)
                {
                    continue;
                }

                // Tracks and items are visited in order and the first folder that yields a
                // thumbnail wins, so an earlier theme asset takes priority over later ones.
                foreach (VisualItem item in track.ReadOnlyItems)
                {
                    string themeFolder = GetThemeFolder(item);
                    if (themeFolder == null)
                    {
                        continue;
                    }

                    string picked = PickThumbnail(themeFolder);
                    if (picked != null)
                    {
                        return picked;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only a SourceItem whose media asset path contains ThemeFolderMarker (compared
        /// case-insensitively) counts; the result is the asset's directory.
        /// </summary>
        private static string GetThemeFolder(VisualItem item)
        {
            SourceItem sourceItem = item as SourceItem;
            if (sourceItem == null || sourceItem.AssetID == null)
            {
                return null;
            }

            IMediaAsset asset = sourceItem.AssetID.MediaAsset;
            if (asset == null || string.IsNullOrEmpty(asset.FullName))
            {
                return null;
            }

            if (asset.FullName.IndexOf(ThemeFolderMarker, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return null;
            }

            return Path.GetDirectoryName(asset.FullName);
        }

        private static string PickThumbnail(string themeFolder)
        {
            if (string.IsNullOrEmpty(themeFolder) || !Directory.Exists(themeFolder))
            {
                return null;
            }

            // Matches any PNG with 'thumbnail' anywhere in its name. Directory.GetFiles does not
            // guarantee an order, so the last-resort files[0] may differ between machines.
            string[] files = Directory.GetFiles(themeFolder, "*thumbnail*.png");
            if (files.Length == 0)
            {
                return null;
            }

            foreach (string suffix in AspectSuffixes)
            {
                foreach (string entry in files)
                {
                    if (Path.GetFileNameWithoutExtension(entry)
                        .EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                    {
                        return entry;
                    }
                }
            }

            return files[0];
        }

        // Last resort: scan every installed *.nmwt* template once for the GUIDs it holds and its
        // ThumbnailFile element, and cache the guid -> thumbnail map for the session.
        private static string ResolveFromTemplateIndex(Guid sceneTemplateId)
        {
            // An empty GUID is rejected before the index is touched, so it never triggers the
            // template scan.
            if (sceneTemplateId == Guid.Empty)
            {
                return null;
            }

            string path;
            return GetTemplateIndex().TryGetValue(sceneTemplateId, out path) ? path : null;
        }

        private static Dictionary<Guid, string> GetTemplateIndex()
        {
            // The lock makes the scan run once even when several threads resolve at the same time;
            // later calls return the cached map.
            lock (_indexSync)
            {
                if (_templateIndex == null)
                {
                    _templateIndex = BuildTemplateIndex();
                }
                return _templateIndex;
            }
        }

        private static Dictionary<Guid, string> BuildTemplateIndex()
        {
            Stopwatch watch = Stopwatch.StartNew();
            Dictionary<Guid, string> map = new Dictionary<Guid, string>();
            int templateCount = 0;

            // Only the first ThumbnailFile element is used. Its text is trimmed and resolved
            // relative to the template's own folder.
            Regex thumbnailFile = new Regex(
                @"<ThumbnailFile>\s*(?<file>[^<]+?)\s*</ThumbnailFile>",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            // Matches any GUID-shaped text, with or without braces, anywhere in the file, so every
            // GUID a template mentions maps to that template's thumbnail.
            Regex guidPattern = new Regex(
                @"\{?(?<guid>[0-9A-Fa-f]{8}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{12})\}?",
                RegexOptions.CultureInvariant);

            foreach (string root in GetThemeRoots())
            {
                foreach (string templatePath in EnumerateTemplates(root))
                {
                    string content;
                    try
                    {
                        content = File.ReadAllText(templatePath);
                    }
                    catch (IOException)
                    {
                        continue;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        continue;
                    }

                    Match thumbnail = thumbnailFile.Match(content);
                    if (!thumbnail.Success)
                    {
                        continue;
                    }

                    // A template whose named thumbnail file does not exist is skipped entirely and
                    // is not counted.
                    string fullPath = Path.Combine(Path.GetDirectoryName(templatePath), thumbnail.Groups["file"].Value);
                    if (!File.Exists(fullPath))
                    {
                        continue;
                    }

                    templateCount++;
                    foreach (Match match in guidPattern.Matches(content))
                    {
                        Guid id;
                        // The first template wins. Roots and files are visited in order, so a GUID
                        // found in both the custom folder and a Program Files template keeps the
                        // custom template's thumbnail.
                        if (Guid.TryParse(match.Groups["guid"].Value, out id) && !map.ContainsKey(id))
                        {
                            map[id] = fullPath;
                        }
                    }
                }
            }

            watch.Stop();
            NVTrace.TraceOutput("[Editing] Scene thumbnail template index: {0} templates, {1} guids, {2}ms",
                templateCount, map.Count, watch.ElapsedMilliseconds);
            return map;
        }

        /// <summary>
        /// Yields the configured custom theme path first, then a content folder under the 32-bit
        /// and the regular Program Files. Only folders that exist are returned. Duplicates, such as
        /// both Program Files lookups giving the same folder, are dropped by comparing full paths
        /// case-insensitively.
        /// </summary>
        private static IEnumerable<string> GetThemeRoots()
        {
            List<string> roots = new List<string>();

            string custom = null;
            try
            {
                custom = EditingSolution.Configuration.MovieWizard.CustomThemePath;
            }
            catch (Exception)
            {
                // Configuration unavailable - fall through to known locations.
            }

            if (!string.IsNullOrEmpty(custom))
            {
                roots.Add(custom);
            }

            foreach (Environment.SpecialFolder folder in new[] { Environment.SpecialFolder.ProgramFilesX86, Environment.SpecialFolder.ProgramFiles })
            {
                string programFiles = Environment.GetFolderPath(folder);
                if (!string.IsNullOrEmpty(programFiles))
                {
                    roots.Add(Path.Combine(programFiles, "Ellemex\\EllemexContent"));
                }
            }

            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string root in roots)
            {
                if (!string.IsNullOrEmpty(root) && Directory.Exists(root) && seen.Add(Path.GetFullPath(root)))
                {
                    yield return Path.GetFullPath(root);
                }
            }
        }

        /// <summary>
        /// Yields .nmwt files and then .nmwt2 files, searching all subfolders. A root that cannot
        /// be read for one pattern is skipped for that pattern only.
        /// </summary>
        private static IEnumerable<string> EnumerateTemplates(string root)
        {
            foreach (string pattern in new[] { "*.nmwt", "*.nmwt2" })
            {
                string[] files;
                try
                {
                    files = Directory.GetFiles(root, pattern, SearchOption.AllDirectories);
                }
                catch (IOException)
                {
                    continue;
                }
                catch (UnauthorizedAccessException)
                {
                    continue;
                }

                foreach (string file in files)
                {
                    yield return file;
                }
            }
        }
    }
}
