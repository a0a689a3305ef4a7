/*
 * Loads every effect the editor offers on a BackgroundWorker thread and files each one into the
 * effect groups of the advanced-mode and easy-mode categories. DoWork reads effect templates,
 * transition groups, per-locale XML preference files and every effect in the COM effect manager,
 * applying license limits and configuration visibility along the way. It hands each accepted
 * effect to the UI thread, either through ReportProgress with a WorkArgs or by queueing on the
 * application dispatcher directly. Group placement is done by AddEffectToGroup, which keeps usable
 * effects ahead of unusable ones and reads a static, locked list of group names that may appear in
 * easy mode. When the worker finishes, the personal and favourite groups are built and
 * LoadCompleted is raised on the UI thread.
 */
using Ellemex.License;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager.Frame;
using SelleVan.Common;
using SelleVan.NVResources;
using NFX;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;

using SelleVan.Editing;

namespace SelleVan.AssetsManager.AssetsLoader
{
    /// <summary>
    /// Loader for the effects catalogue; one call to LoadAsync starts one background load, and
    /// callers learn it has finished only through LoadCompleted.
    /// </summary>
    sealed class EffectLoader : ILoader
    {
        #region public members
        /// <summary>
        /// Raised on the UI thread after all effects have been queued into their groups; the args
        /// passed on are the worker's own completion args, so Error and Result come from DoWork.
        /// The group building in RunWorkerCompleted runs only when this event has a subscriber.
        /// </summary>
        public event RunWorkerCompletedEventHandler LoadCompleted;

        /// <summary>
        /// Must be called on the UI thread, since the worker's progress and completion handlers
        /// post work to the application dispatcher that the category objects live on.
        /// </summary>
        public void LoadAsync()
        {
            // The Essentials flag is set before the worker starts, so CheckCanuse on the worker
            // thread already sees it; for any other variant it stays false and only the three
            // white-listed effects are license-checked.
            if (LicenseHelper.GetApplicationVariant() == EllemexApplicationVariant.Essentials)
            {
                _isEssentialVersion = true;
				
                // A limit of zero or less on the number of effects allowed in the effects tab
                // switches the effect GUID rules into their express mode; any positive limit
                // switches it off.
                if (LicenseHelper.GetLimitationValue(LicenseLimitationId.LL_AllowedNrOfEfFxEffectsInEffectsTab) <= 0)
                {
                    EffectGuids.SetExpressEssentialVersion(true);
                }
                else
                {
                    EffectGuids.SetExpressEssentialVersion(false);
                }
            }

            // Handlers are attached here and detached again in RunWorkerCompleted, so the worker
            // holds no reference to this loader once it is done.
            var worker = new BackgroundWorker();
            worker.DoWork += DoWork;
            worker.RunWorkerCompleted += RunWorkerCompleted;
            worker.ProgressChanged += ProgressChanged;
            // Progress reporting is switched on because accepted effects travel to the UI thread
            // as the UserState of ReportProgress; the percentage value itself is not read by
            // ProgressChanged.
            worker.WorkerReportsProgress = true;
            worker.RunWorkerAsync();
        }
        #endregion

        #region private members

        /// <summary>
        /// Text id to localized string, filled once per load by MakeLocalizationDictionary on the
        /// worker thread and read by GetLocalizationString when group and effect names are resolved
        /// from XML.
        /// </summary>
        Dictionary<string, string> _localizationDic = new Dictionary<string, string>();

        /// <summary>
        /// Effect names from the effect manager are split on this character; DoWork takes the
        /// segment between the second and third separators as the group and the text after the last
        /// one as the effect name.
        /// </summary>
        private static class Const
        {
            // Guid + SubId
            public const Char NeEffectNameSeparator = '/';
        }

        #region BackgroundWorker's event handlers 

        /// <summary>
        /// Payload carried through ReportProgress: the target group name and the effect to place in
        /// it.
        /// </summary>
        private class WorkArgs
        {
            public WorkArgs(string groupName, EffectAsset asset)
            {
                this.groupName = groupName;
                this.asset = asset;
            }

            public String groupName;
            public EffectAsset asset;
        }

        /// <summary>
        /// Runs once for each ReportProgress call; a UserState that is not a WorkArgs is ignored.
        /// </summary>
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // In case of temporary creation appdomain when unistall
            if (Application.Current == null)
                return;

            WorkArgs args = e.UserState as WorkArgs;
            if (args != null)
            {
                // The add is queued at Normal priority instead of run inline, so all additions run
                // on the dispatcher in the order they were reported.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(delegate { AddEffectToGroup(args.groupName, args.asset, CompareByName); }));
            }
        }

        /// <summary>
        /// Completion handler; its group building is queued at the same priority as every earlier
        /// add, so it runs after the effects reported during the load have been placed.
        /// </summary>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // In case of temporary creation appdomain when unistall
            if (Application.Current == null)
                return;

            if (LoadCompleted != null)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(delegate 
                    {
                        // Both the personal groups and the favourite groups are rebuilt for these
                        // four category types only.
                        CategoryType[] types = 
                            { CategoryType.VideoEffect, CategoryType.AudioEffect, CategoryType.Transition, CategoryType.Text };

                        SupportMode[] modes = { SupportMode.EasyMode, SupportMode.AdvancedMode };

                        // Personal groups are built only on the advanced-mode category of each
                        // type.
                        foreach (CategoryType type in types)
                            CategoryManager.Instance.GetCategory(SupportMode.AdvancedMode, type).BuildMyGroup(type);

                        foreach (CategoryType type in types)
                        {
                            // When easy and advanced mode share one category for a type, its
                            // favourite group is built once; otherwise each mode's category builds
                            // its own.
                            if (!CategoryManager.Instance.IsSameCategory(type))
                            {
                                foreach (SupportMode mode in modes)
                                    CategoryManager.Instance.GetCategory(mode, type).BuildFavoriteGroup();
                            }
                            else
                            {
                                CategoryManager.Instance.GetCategory(type).BuildFavoriteGroup();
                            }
                        }

                        LoadCompleted(this, e);
                    }));
            }

            // Detaching all three handlers lets the worker be collected and keeps a reused worker
            // from calling back into this loader.
            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker != null)
            {
                worker.DoWork -= DoWork;
                worker.ProgressChanged -= ProgressChanged;
                worker.RunWorkerCompleted -= RunWorkerCompleted;
            }
        }

        /// <summary>
        /// Worker-thread body. Result stays false when a known failure type ends the load early and
        /// becomes true only after every stage has run; any other exception is wrapped and, as with
        /// any BackgroundWorker, reaches RunWorkerCompleted as the completion args' Error.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs args)
        {
            // In case of temporary creation appdomain when unistall
            if (Application.Current == null)
                return;

            // Video and audio templates come from two separate creators, each filtered by its own
            // category and media type, and their asset lists are read after OpenAcme returns.
            EffectAssetCreator videoEffectCreator = new EffectAssetCreator();
            videoEffectCreator.CategoryType = CategoryType.VideoEffect;
            videoEffectCreator.MediaType = MediaTypes.VideoEffect;
            AcmeAdapter.OpenAcme(videoEffectCreator);

            NVTrace.TraceOutput("Load {0} Video Effect Template from Ellemex Content", videoEffectCreator.AssetList.Count);

            EffectAssetCreator audioEffectCreator = new EffectAssetCreator();
            audioEffectCreator.CategoryType = CategoryType.AudioEffect;
            audioEffectCreator.MediaType = MediaTypes.AudioEffect;
            AcmeAdapter.OpenAcme(audioEffectCreator);

            NVTrace.TraceOutput("Load {0} Audio Effect Template from Ellemex Content", audioEffectCreator.AssetList.Count);

            // The transition creator fills SpecialEffectGroups, which are queued on the dispatcher
            // further down instead of going through ReportProgress.
            CustomEffectCreator transitionCreator = new CustomEffectCreator();
            transitionCreator.CategoryType = CategoryType.Transition;
            transitionCreator.MediaType = MediaTypes.VideoTransition;
            AcmeAdapter.OpenAcme(transitionCreator);

            // Built before any XML is read, because LoadPreferenceEffects and LoadEffectGroupOrder
            // resolve textid attributes through it.
            MakeLocalizationDictionary();
            // Set first so that a return from any catch below leaves a failed result instead of an
            // unset one.
            args.Result = false;

            var worker = sender as BackgroundWorker;
            IEffectManager effectMgr = null;

            try
            {
                // The COM effect manager is created inside the try so that a COMException raised
                // while creating it ends the load with a false result; the finally block releases
                // it.
                effectMgr = new NFX.EffectManagerClass();
                // The license language's LCID is passed so that effect names come back in that
                // language.
                effectMgr.EffectLanguage = (uint)LicenseHelper.Language.LCID;

                // Load all effect template from Ellemex Content.
                foreach (var creator in new EffectAssetCreator[] { videoEffectCreator, audioEffectCreator })
                {
                    foreach (var asset in creator.AssetList)
                    {
                        // Each entry of AssetList is treated as an EffectAsset here.
                        EffectAsset effect = asset as EffectAsset;

                        if (IsHideByConfiguration(effect.ID))
                            continue;

                        // Set identification for effect template
                        effect.IsEffectTemplate = true;
                        // By default the template's sub-group is its own category; a hidden
                        // category under a top category changes this below.
                        effect.SubGroupName = effect.CategoryName;

                        LicenseLimitationId limitationId = LicenseLimitationId.LL_Zero;
                        bool limitationVisible = true;
                        // CheckCanuse resets limitationId, so a blocked effect with no limitation
                        // id left over is dropped without trace instead of being shown or hidden.
                        bool canUse = CheckCanuse(effect.ID, effect.MediaType, ref limitationId, ref limitationVisible);
                        // The license result can only narrow usability: a template the creator
                        // already marked unusable stays unusable.
                        effect.CanUse = effect.CanUse && canUse;
                        if (!canUse)
                        {
                            if(limitationId == LicenseLimitationId.LL_Zero )
                            {
                                continue;
                            }
                            // A blocked template with a limitation id is still reported so the UI
                            // can show it as limited, unless that limitation is not meant to be
                            // visible, in which case it only goes to the hidden list.
                            effect.LimitationId = limitationId;
                            // In case of version limit, add video effect template to hide list.
                            if (!limitationVisible)
                            {
                                HiddenEffects.AddToHiddenEffects(effect);
                                continue;
                            }

                            if (effect.ThumbnailSource != null)
                            {
                                // The thumbnail is reloaded from its local path with canUse true,
                                // which wraps the original file unchanged instead of making a grey
                                // copy.
                                FrameSource thumbnail = TryLoadImageFromFile(effect.ThumbnailSource.FrameOnLocal.LocalPath, true);
                                if (thumbnail != null)
                                    effect.ThumbnailSource = thumbnail;
                            }
                        }

                        //sets the localized name for group name for frequency filters
                        if (creator.MediaType == MediaTypes.VideoEffect)
                        {
                            // For a template in a hidden category, its top category name is used
                            // as the sub-group, so it appears directly under the top group.
                            if (!String.IsNullOrEmpty(effect.TopCategoryName) && effect.CategoryIsHidden)
                            {
                                effect.SubGroupName = effect.TopCategoryName;
                            }
                            
                            if (String.IsNullOrEmpty(effect.TopCategoryName))
                            {
                                // Templates with no top category are gathered under the generic
                                // video template group name.
                                effect.TopCategoryName = Strings.AssetsManagerVideoEffectTemplatesGroupName;
                            }

                            // These categories should be added in Easy mode
                            // to support the on fly creation of categories from source template.
                            lock (easyModeSupportEffectGroupsName)
                            {
                                // The list is static and read by AddEffectToGroup on the UI thread
                                // while this loop runs, so every access takes the lock on the list
                                // itself.
                                if (!easyModeSupportEffectGroupsName.Contains(effect.TopCategoryName))
                                {
                                    easyModeSupportEffectGroupsName.Add(effect.TopCategoryName);
                                }
                            }
                        }

                        // Video templates go to their top category group and all audio templates
                        // to a single audio template group; the percentage is fixed at 1 because
                        // only the payload is used.
                        worker.ReportProgress(1,
                            new WorkArgs(creator.MediaType == MediaTypes.VideoEffect ? effect.TopCategoryName : Strings.AssetsManagerAudioEffectTemplatesGroupName,
                                effect));
                    }
                }

                // Check whether has configure xml files.
                var configFolder = AppData.EffectsConfigFolder;
                // Expected layout is configFolder/subFolder/localeFolder/file; only the first file
                // with an xml extension in each locale folder is loaded, then the loop moves to
                // the next locale folder.
                if (Directory.Exists(configFolder))
                {
                    foreach (var subFolder in Directory.GetDirectories(configFolder))
                    {
                        foreach (var localeFolder in Directory.GetDirectories(subFolder))
                        {
                            foreach (var file in Directory.GetFiles(localeFolder))
                            {
                                // The extension is the text after the last dot, compared
                                // case-insensitively, so "Group.XML" matches; a name with no dot
                                // is compared as a whole.
                                if (!String.Equals(file.Substring(file.LastIndexOf('.') + 1), "xml", System.StringComparison.OrdinalIgnoreCase))
                                    continue;

                                LoadPreferenceEffects(file, effectMgr, worker);
                                break;
                            }
                        }
                    }
                }

                // Only created and given the effect manager here; nothing else in this method uses
                // it afterwards.
                var backgroundEffectsLoader = new SpecialEffectsLoader();//must call before the effect enumeration
                backgroundEffectsLoader.EffectManager = effectMgr;

                // Each foreach iteration has its own effectGroup and effect variables, so every
                // queued delegate adds its own effect to its own group even though it runs later
                // on the UI thread.
                foreach (KeyValuePair<string, IList<SpecialEffect>> effectGroup in transitionCreator.SpecialEffectGroups)
                {
                    foreach (SpecialEffect effect in effectGroup.Value)
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                        new Action(delegate
                                            {
                                                AddEffectToGroup(effectGroup.Key, effect, CustomEffectCreator.CompareByName);
                                            }));
                    }
                }

                // Load all package effect.
                uint effectCount = effectMgr.EffectCount;
                // Effects are enumerated by index through the COM manager; each one must pass
                // every filter below before it is reported.
                for (uint index = 0; index < effectCount; index++)
                {
                    Guid id = effectMgr.GetEffectGUID(index);

                    // Ignore effect template. 
                    if (IsEffectTemplate(effectMgr, id))
                        continue;

                    // Ignore hiden effect.
                    if (IsHideByConfiguration(id))
                        continue;

                    // The GUID is passed by reference to the COM call; an effect with no name is
                    // skipped.
                    string name = effectMgr.GetEffectName(ref id);
                    if (String.IsNullOrEmpty(name))
                        continue;

                    // The on-fly effect like as cropping effect and trim effect, will be ignore.
                    if (EffectGuids.IsBasicEffect(id) || EffectGuids.IsReservedByNee(id) || // Basic & Reserved effects.
                        EffectGuids.IsCapsuleEffect(id) ||                                  // Capsole effects.
                        EffectGuids.IsHidenEffect(id))                                      // Hiden effects.
                        continue;

                    //no group name or not enough category elements, fill in a default group name
                    int index_group = name.IndexOf(Const.NeEffectNameSeparator);
                    // Only names with at least three separators are reported; names with fewer
                    // fall through every branch and are dropped. Example: "a/b/Blur/Gaussian"
                    // gives the group "Blur" and the effect name "Gaussian".
                    if (index_group >= 0)
                    {
                        int index_sub = name.IndexOf(Const.NeEffectNameSeparator, index_group + 1);
                        if (index_sub >= 0)
                        {
                            index_group = index_sub;
                            index_sub = name.IndexOf(Const.NeEffectNameSeparator, index_group + 1);
                            if (index_sub >= 0)
                            {
                                //append top category name
                                string groupName = name.Substring(index_group + 1, (index_sub - index_group - 1));

                                // The crossfade effect never gets a group from this loop.
                                if (id == EffectGuids.CrossfadeEffect)
                                    continue;
                                {
                                    string effectName = name.Substring(name.LastIndexOf(Const.NeEffectNameSeparator) + 1);

                                    // Make all audio effects category be backward compatible with old version.
                                    MediaTypes type = GetEffectType(effectMgr, id);
                                    if (type == MediaTypes.AudioEffect)
                                    {
                                        // Audio filters recognised by GUID are moved to fixed
                                        // group names in place of the group parsed from the name.
                                        var embedGroupName = GetEmbedAudioEffectGroupName(id);
                                        if (!string.IsNullOrEmpty(embedGroupName))
                                            groupName = embedGroupName;
                                    }

                                    LicenseLimitationId limitationId = LicenseLimitationId.LL_Zero;
                                    bool limitationVisible = true;
                                    // The usability from CheckCanuse is passed to the EffectAsset
                                    // constructor, so a blocked effect is created as unusable.
                                    bool canUse = CheckCanuse(id, type, ref limitationId, ref limitationVisible);
                                    EffectAsset effectNode = new EffectAsset(effectName, type, id, canUse);

                                    // canUse is passed as true here, so the coloured thumbnail
                                    // cache file is used even for effects that are blocked.
                                    effectNode.ThumbnailSource = TryGetEffectThumbnail(effectMgr, ref id, FXThumbnailSize.FXTHUMB_SIZE_LARGE, true);

                                    // These two effects are always sent to the hidden list and
                                    // never reach a visible group.
                                    if (effectNode.ID.Equals(EffectGuids.PillarBoxFiller) || effectNode.ID.Equals(EffectGuids.VideoMotionTracker))
                                    {
                                        HiddenEffects.AddToHiddenEffects(effectNode);
                                        continue;
                                    }

                                    //version limit
                                    if (!canUse)
                                    {
                                        
                                        // Same handling as for templates: no limitation id drops
                                        // the effect, and an invisible limitation hides it.
                                        if (limitationId == LicenseLimitationId.LL_Zero)
                                        {
                                            continue;
                                        }
                                        effectNode.LimitationId = limitationId;
                                        // In case of version limit, add hidden video effect to hide list.
                                        if (!limitationVisible)
                                        {
                                            HiddenEffects.AddToHiddenEffects(effectNode);
                                            continue;
                                        }
                                    }
                                    // The percentage is the loop position; for example index 30 of
                                    // 120 effects reports 25. The arithmetic is unsigned, so it is
                                    // exact only while index times 100 fits in a uint.
                                    worker.ReportProgress((int)(index * 100 / effectCount),
                                        new WorkArgs(groupName, effectNode));
                                }
                            }
                        }
                    }
                }
                NVTrace.TraceOutput("Load {0} effects from Ellemex Content.", effectCount);
            }
            catch (COMException)
            {
                // NFX has not been installed.
                return;
            }
            catch (ArgumentNullException)
            {
                return;
            }
            catch (ArgumentOutOfRangeException)
            {
                return;
            }
            catch (InvalidOperationException)
            {
                return;
            }
            catch (Exception e)
            {
                // Uncatch exception. trace it.
                throw new NVComInitFailedException("Ellemex Effects", e);
            }
            finally
            {
                // The COM manager is released on every path, including the early returns from the
                // catch blocks above.
                if (effectMgr != null)
                    if (Marshal.IsComObject(effectMgr)) Marshal.ReleaseComObject(effectMgr);
            }


            args.Result = true; // succeeded updating content
        }

        #endregion

        /// <summary>
        /// Two effect kinds can be switched off through editing configuration; the check is applied
        /// to templates and to enumerated effects alike.
        /// </summary>
        private static bool IsHideByConfiguration(Guid effectId)
        {
            if (!EditingSolution.Configuration.Assets.StablizeVideoVisible && EffectGuids.IsStablizeVideo(effectId))
                return true;

            if (!EditingSolution.Configuration.Assets.FastSlowMotionVisible && EffectGuids.IsFastSlowMotion(effectId))
                return true;

            return false;
        }


        /// <summary>
        /// Returns whether the effect may be used under the current license. limitationId always
        /// starts at LL_Zero and is set only when a rule blocks the effect, while limitationVisible
        /// is left as the caller passed it unless a rule changes it.
        /// </summary>
        private bool CheckCanuse(Guid id, MediaTypes type, ref LicenseLimitationId limitationId, ref bool limitationVisible)
        {
            bool canUse = true;
            limitationId = LicenseLimitationId.LL_Zero;
            // 3.0.13.1193 Essential EffectGUIDS
            // customer request white list not in default.config: Stablize, Film Look and Tilt Shift.
            if (EffectGuids.IsStablizeVideo(id) || EffectGuids.IsFilmLook(id) || EffectGuids.IsTiltShift(id))
            {
                // These three effects are checked against the Essentials rules whatever the
                // application variant is; when blocked, visibility comes from the limitation id.
                canUse = EffectGuids.IsEssentialLicenseAllowed(id, type, ref limitationId);
                if (!canUse)
                {
                    limitationVisible = LicenseHelper.IsLimitationVisible(limitationId);
                }
            }
            else if (_isEssentialVersion)
            {
                // Every other effect is checked only in the Essentials variant, where this
                // overload fills both the limitation id and its visibility; in other variants it
                // stays usable.
                canUse = EffectGuids.IsEssentialLicenseAllowed(id, type, ref limitationId, ref limitationVisible);
            }
            return canUse;
        }

        #region helpers
        
        // make the localization dictionary
        void MakeLocalizationDictionary()
        {
            // Looks for a per-language file first and falls back to the default file; if neither
            // exists the dictionary stays empty and every lookup later returns null.
            XmlTextReader reader = null;
            try
            {
                // The language's Name is formatted into LocalizationFileFormat; for example a name
                // of "fr" gives "EffectCategories_fr.xml".
                var twoLetterIsoLanguageName = LicenseHelper.Language.Name;//i.e. "EffectCategories_ph.xml"
                string filename = Path.Combine(AppData.EffectsConfigFolder, string.Format(CultureInfo.InvariantCulture, LocalizationFileFormat, twoLetterIsoLanguageName));
                if (!File.Exists(filename))
                {
                    filename = Path.Combine(AppData.EffectsConfigFolder, DefaultLocalizationFile);
                    if (!File.Exists(filename)) return;
                }

                reader = new XmlTextReader(filename);
                // With no resolver, external resources referenced by the file are not fetched
                // while it is parsed.
                reader.XmlResolver = null;
                reader.MoveToContent();
                if (reader.ReadToDescendant("section"))
                {
                    do
                    {
                        // Only the first section whose key attribute is "EffectsLoader", compared
                        // case-insensitively, is read; later sections are skipped by the break.
                        if (String.Compare(reader.GetAttribute("key"), "EffectsLoader", System.StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            //section found
                            if (reader.ReadToDescendant("LocText"))
                            {
                                do
                                {
                                    var textId = reader.GetAttribute("key");//<LocText key="...">
                                    if (!String.IsNullOrEmpty(textId))
                                    {
                                        // A duplicate key makes Add throw ArgumentException, which
                                        // is caught below, so the dictionary keeps only the
                                        // entries read before the duplicate.
                                        _localizationDic.Add(textId, reader.ReadString());
                                    }
                                } while (reader.ReadToNextSibling("LocText"));
                            }
                            reader.ReadEndElement();//</Effects>
                            break;
                        }
                    } while (reader.ReadToNextSibling("section"));
                }
                // The catch blocks only end the method early; exceptions of other types, such as
                // XmlException, leave this method.
                return;
            }
            catch (FileNotFoundException)
            {
                return;
            }
            catch (DirectoryNotFoundException)
            {
                return;
            }
            catch (ArgumentException)
            {
                return;
            }
            catch (FormatException)
            {
                return;
            }
            catch (InvalidOperationException)
            {
                return;
            }
            catch (NotSupportedException)
            {
                return;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Returns null for a null or empty id and for an id not in the dictionary, so callers fall
        /// back to the element's name attribute.
        /// </summary>
        string GetLocalizationString(string textId)
        {
            if(String.IsNullOrEmpty(textId))
            {
                return null;
            }
            
            string locText;
            if(_localizationDic.TryGetValue(textId,out locText))         
            {
                return locText;
            }

            return null;
        }

        /// <summary>
        /// An effect counts as a template when either of two flag bits is set; such effects come in
        /// through the template creators and are skipped in the enumeration loop.
        /// </summary>
        static bool IsEffectTemplate(IEffectManager effectMgr, Guid id)
        {
            var effectFlags = effectMgr.GetEffectFlags(ref id);
            if ((effectFlags & 0x2000000) == 0x2000000 || (effectFlags & 0x1000000) == 0x1000000)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps the effect manager's flags to a media type; a null manager gives None. Example:
        /// flags 0x10100 have 0x0100 in the 0xFF00 field and 0x10000 in the 0xF0000 field, so they
        /// give AudioTransition, while 0x10000 alone gives AudioEffect.
        /// </summary>
        internal static MediaTypes GetEffectType(IEffectManager effectMgr, Guid id)
        {
            if (effectMgr == null)
                return MediaTypes.None;

            MediaTypes type = MediaTypes.VideoEffect;
            uint effectFlags = effectMgr.GetEffectFlags(ref id);
            if ((effectFlags & 0xFF00) == 0x0100)
            {
                if ((effectFlags & 0xF0000) == 0x10000)
                {
                    type = MediaTypes.AudioTransition;
                }
                else
                {
                    type = MediaTypes.VideoTransition;
                }
            }
            else if ((effectFlags & 0xFF00) == 0x0200)
            {
                type = MediaTypes.Text;
            }
            else if ((effectFlags & 0xF0000) == 0x10000)
            {
                type = MediaTypes.AudioEffect;
            }
            else
            {
                type = MediaTypes.VideoEffect;
            }
            return type;
        }

        /// <summary>
        /// Builds a cached thumbnail path from the GUID string in the app-data cache folder with
        /// the "thmb" extension; a cached file is reused without calling COM. Any COM, argument or
        /// invalid-operation failure returns null, leaving the effect without a thumbnail.
        /// </summary>
        static FrameSource TryGetEffectThumbnail(IEffectManager effectMgr, ref Guid id, FXThumbnailSize size, bool canUse)
        {
            try
            {
                //Add a "_Gray" in the end of name if effect can't use.
                string path = string.Format(CultureInfo.InvariantCulture,
                                            canUse ? "{0}\\{1}.{2}" : "{0}\\{1}_Gray.{2}", AppData.AppDataCacheFolder,
                                            id.ToString(), "thmb");

                if (File.Exists(path))
                {
                    return new FrameSource(path);
                }

                //Now, get the thumb from COM, change it, convert it , save to local,return it.
                IStream dataStream = effectMgr.GetEffectThumbDIB(ref id, size);
                // The COM stream is released as soon as the bitmap has been read from it.
                BitmapSource bitmapSource = AssetHelper.StreamToFrame(dataStream);
                if (Marshal.IsComObject(dataStream)) Marshal.ReleaseComObject(dataStream);
                BitmapSource ret = bitmapSource;
                if (!canUse)
                {
                    // Unusable effects get a grey copy saved under the "_Gray" name, so coloured
                    // and grey thumbnails are cached separately.
                    FormatConvertedBitmap newFormatedBitmap = new FormatConvertedBitmap();
                    newFormatedBitmap.BeginInit();
                    newFormatedBitmap.Source = bitmapSource;
                    newFormatedBitmap.DestinationFormat = PixelFormats.Gray32Float;
                    newFormatedBitmap.EndInit();
                    // Freezing makes the bitmap usable from threads other than the one that
                    // created it; this method runs on the worker thread.
                    newFormatedBitmap.Freeze();
                    ret = newFormatedBitmap;
                }
                // The bitmap is written to the cache path, so the next load finds the file at the
                // start of this method.
                return AssetFrame.TryCreateJPGFromBitmap(ret, path);
            }
            catch (COMException)
            {
                return null;

            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs on the UI thread. Places the effect in the advanced-mode category of its type, and
        /// in the easy-mode category too when its group name is on the easy-mode list.
        /// </summary>
        internal static void AddEffectToGroup(string groupName, EffectAsset effect, Comparison<EffectAsset> comparer)
        {
            if (comparer == null)
            {
                // The comparer is checked first because it decides the insert position in the
                // private overload.
                throw new ArgumentNullException("comparer");
            }

            //Before adding effect to group, we need to make sure that category name and top category name are both assigned
            if (String.IsNullOrEmpty(effect.TopCategoryName))
                effect.TopCategoryName = groupName;

            // Empty category names are filled with the group name so that later grouping by
            // category finds a value.
            if (String.IsNullOrEmpty(effect.CategoryName))
                effect.CategoryName = groupName;

            var effectType = effect.GetCategoryType();

            //add to the advanced mode
            var advancedCategory = CategoryManager.Instance.GetAdvancedModeCategory(effectType);
            if (advancedCategory != null)
                AddEffectToGroup(advancedCategory, groupName, effect, comparer);

            bool easySupported;
            lock (easyModeSupportEffectGroupsName)
            {
                if (!easyModeSupportEffectGroupsName.Contains(groupName))
                {
                    // Adding the pan-and-zoom linear effect or the crossfade effect registers its
                    // group for easy mode, so the rest of that group shows up there as well once
                    // it is registered.
                    if (EffectGuids.PanAndZoomLinearEffect.CompareTo(effect.ID) == 0 ||
                        EffectGuids.CrossfadeEffect.CompareTo(effect.ID) == 0)
                    {
                        easyModeSupportEffectGroupsName.Add(groupName);
                    }
                }
                // Read under the same lock as the worker thread's writes; audio template groups
                // pass from the start because the list starts with that group name.
                easySupported = easyModeSupportEffectGroupsName.Contains(groupName);
            }

            //add to the easy mode
            var easyCategory = CategoryManager.Instance.GetEasyModeCategory(effectType);
            if (easyCategory != null && easySupported)
                AddEffectToGroup(easyCategory, groupName, effect, comparer);
        }

        /// <summary>
        /// Inserts by a linear scan: usable effects come before unusable ones, and within each part
        /// the comparer sets the order. Example: with usable Blur and Sharpen and unusable Glow, a
        /// usable Noise goes in at index 1 and an unusable Aura at index 2.
        /// </summary>
        private static void AddEffectToGroup(Category category, string groupName, EffectAsset effect, Comparison<EffectAsset> comparer)
        {
            // Each stored asset is read as an EffectAsset during the scan.
            var assets = category.GetEffectGroup(groupName, effect.MediaType, !effect.CategoryIsHidden).Assets;

            if (EffectGuids.PanAndZoomLinearEffect.CompareTo(effect.ID) == 0)
            {
                // The pan-and-zoom linear effect skips the ordering and is appended at the end.
                assets.Add(effect);
            }
            else
            {
                int count = assets.Count;
                int index = 0;
                for (; index < count; index++)
                {
                    var stored = assets[index] as EffectAsset;
                    if ((effect.CanUse && !stored.CanUse) || (effect.CanUse == stored.CanUse && comparer(effect, stored) < 0))
                    {
                        // New effect order as "Usable group ( effect 1.... ) ---> Unusable group (effect 1,... )"
                        break;
                    }
                }
                assets.Insert(index, effect);
            }

            // Every placed effect is also appended, unsorted, to the category's All group when
            // that group exists.
            var group = category.GetEffectGroup(Strings.AssetsManagerGroupAll);
            if (group != null)
            {
                group.Assets.Add(effect);
            }
        }

        /// <summary>
        /// Case-insensitive ordinal comparison of display names, used as the in-group order for
        /// reported effects.
        /// </summary>
        internal static int CompareByName(EffectAsset first, EffectAsset second)
        {
            return string.Compare(first.Name, second.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads Group.xml from each config subfolder and requests each listed group from the video
        /// effect category; the returned group is not used, so the call is made only for what
        /// GetEffectGroup does.
        /// </summary>
        void LoadEffectGroupOrder(IEffectManager effectMgr)
        {
            XmlTextReader reader = null;
            try
            {
                if (Directory.Exists(AppData.EffectsConfigFolder))
                {
                    foreach (var subFolder in Directory.GetDirectories(AppData.EffectsConfigFolder))
                    {
                        var filename = Path.Combine(subFolder, "Group.xml");
                        if (!File.Exists(filename)) continue;

                        // A single reader is reused across files, so the previous file's reader is
                        // closed before the next is opened.
                        if (reader != null)
                            reader.Close();
                        reader = new XmlTextReader(filename);
                        reader.XmlResolver = null;
                        reader.MoveToContent();

                        if (!reader.ReadToDescendant("Group")) continue;

                        do
                        {
                            // The localized text for textid wins over the plain name attribute.
                            String groupName = GetLocalizationString(reader.GetAttribute("textid"));
                            if (String.IsNullOrEmpty(groupName))
                                groupName = reader.GetAttribute("name");

                            reader.ReadToDescendant("Guid");
                            string effectGuid = reader.ReadString();

                            // A group with an empty Guid element is skipped after its Guid and
                            // Group end tags are consumed.
                            if (String.IsNullOrEmpty(effectGuid))
                            {
                                reader.ReadEndElement();// Guid
                                reader.ReadEndElement();// Group
                                continue;
                            }

                            Guid id = new Guid(effectGuid);
                            if (!EffectGuids.IsCapsuleEffect(id))
                                groupName = effectMgr.GetEffectName(ref id).Split(Const.NeEffectNameSeparator)[2];

                            if (!String.IsNullOrEmpty(groupName))
                                //append top category name
                                CategoryManager.Instance.GetCategory(CategoryType.VideoEffect).GetEffectGroup(groupName, MediaTypes.VideoEffect, false);

                            reader.ReadEndElement();//Guid
                            reader.ReadEndElement();//Group
                        } while (reader.ReadToNextSibling("Group"));
                    }
                }
            }
            catch (ArgumentException)
            {
                return;
            }
            catch (DirectoryNotFoundException)
            {
                return;
            }
            catch (XmlException)
            {
                return;
            }
            catch (UriFormatException)
            {
                return;
            }
            catch (InvalidOperationException)
            {
                return;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// With canUse true the image path is wrapped as is; otherwise a grey copy is cached under
        /// a name built from the path's GetMD5Value and reused on later loads. Argument and
        /// invalid-operation failures return null.
        /// </summary>
        private static FrameSource TryLoadImageFromFile(string imagePath, bool canUse)
        {
            FrameSource ret;
            try
            {
                if (canUse)
                {
                    ret = new FrameSource(imagePath);
                }
                else
                {
                    //Make use image grayscale image for cache
                    var destThumbnailPath = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}_Gray.{2}",
                                                     AppData.AppDataCacheFolder, imagePath.GetMD5Value(),
                                                     "thmb");
                    if (!File.Exists(destThumbnailPath))
                    {

                        var formatedBitmap = new FormatConvertedBitmap();
                        formatedBitmap.BeginInit();
                        formatedBitmap.Source = new BitmapImage(new Uri(imagePath));
                        formatedBitmap.DestinationFormat = PixelFormats.Gray32Float;
                        formatedBitmap.EndInit();
                        formatedBitmap.Freeze();
                        // Writes the grey image to the cache and returns what the JPG helper
                        // returns for it.
                        ret = AssetFrame.TryCreateJPGFromBitmap(formatedBitmap, destThumbnailPath);
                    }
                    else
                    {
                        ret = new FrameSource(destThumbnailPath);
                    }
                }
            }
            catch (ArgumentException)
            {
                ret = null;
            }
            catch (InvalidOperationException)
            {
                ret = null;
            }
            return ret;
        }

        /// <summary>
        /// Reads one preference file whose root Group element names the group for all of its Effect
        /// children; each valid effect is reported through the worker. A missing group name, or no
        /// Effect element, ends the method without reporting anything.
        /// </summary>
        private void LoadPreferenceEffects(string configureFile, IEffectManager effectMgr, BackgroundWorker worker)
        {
            if (effectMgr == null)
                throw new ArgumentNullException("effectMgr");

            if (worker == null)
                throw new ArgumentNullException("worker");

            XmlTextReader reader = null;
            try
            {
                reader = new XmlTextReader(configureFile);
                reader.XmlResolver = null;

                String groupName = null;
                if (reader.MoveToContent() == XmlNodeType.Element && string.Equals(reader.Name, "Group") && reader.HasAttributes)
                {
                    groupName = GetLocalizationString(reader.GetAttribute("textid"));
                    if (String.IsNullOrEmpty(groupName))
                        groupName = reader.GetAttribute("name");
                }

                if (String.IsNullOrEmpty(groupName))
                    return;

                if (!reader.ReadToDescendant("Effect"))
                    return;

                // Thumbnail and path properties are relative to the folder of the XML file.
                var folder = Path.GetDirectoryName(configureFile);

                do
                {
                    //Effect node
                    string localizedName = null;
                    Guid guid = Guid.Empty;
                    int subId = -1;
                    // Fresh per effect, so property values never leak from one Effect element into
                    // the next.
                    Dictionary<int, object> propertyValues = new Dictionary<int, object>();
                    FrameSource thumbnailSource = null;

                    //Fill attributes
                    if (reader.HasAttributes)
                    {
                        localizedName = GetLocalizationString(reader.GetAttribute("textid"));
                        if (String.IsNullOrEmpty(localizedName))
                            localizedName = reader.GetAttribute("name");
                        // The guid attribute must parse; a missing one throws
                        // ArgumentNullException, which is caught as ArgumentException and ends the
                        // whole file.
                        guid = new Guid(reader.GetAttribute("guid"));
                        subId = Convert.ToInt32(reader.GetAttribute("subid"), CultureInfo.InvariantCulture);
                    }

                    MediaTypes type = MediaTypes.None;
                    bool canUse = true;
                    LicenseLimitationId limitationId = LicenseLimitationId.LL_Zero;
                    bool limitationVisible = true;

                    try
                    {
                        type = GetEffectType(effectMgr, guid);
                        // A COMException here, from an unknown GUID, leaves the Effect loop, so
                        // the effects after it in the same file are not read.
                        canUse = CheckCanuse(guid, type, ref limitationId, ref limitationVisible);
                    }
                    catch (COMException)
                    {
                        //invalid effect guid
                        break;
                    }


                    //Is icon exist in the current locale?
                    if (reader.ReadToDescendant("Thumbnail") && reader.HasAttributes)
                    {
                        thumbnailSource = TryLoadImageFromFile(Path.Combine(folder, reader.GetAttribute("uri")), true);
                    }

                    // Properties is looked for as a sibling after the Thumbnail element; each
                    // Property needs index and type attributes.
                    if (reader.ReadToNextSibling("Properties") && reader.ReadToDescendant("Property"))
                    {
                        do
                        {
                            // Inside a do-while, continue goes on to the next Property sibling.
                            if (!reader.HasAttributes)
                                continue;

                            var index = Convert.ToInt32(reader.GetAttribute("index"), CultureInfo.InvariantCulture);
                            switch (reader.GetAttribute("type").ToLowerInvariant())
                            {
                                case "path":
                                    // Path values are resolved against the XML file's folder; enum
                                    // values are stored as integers, and any other type is
                                    // ignored. A repeated index makes Add throw ArgumentException,
                                    // which ends the whole file.
                                    propertyValues.Add(index, Path.Combine(folder, reader.ReadString()));
                                    break;
                                case "enum":
                                    propertyValues.Add(index, Convert.ToInt32(reader.ReadString(), CultureInfo.InvariantCulture));
                                    break;
                            }
                        } while (reader.ReadToNextSibling("Property"));

                        reader.ReadEndElement();//Properties
                    }

                    // Consumes the Effect end tag so that ReadToNextSibling moves on to the next
                    // Effect.
                    reader.ReadEndElement();//Effect

                    //Final step - verify effect and exchange to main thread.
                    if (localizedName != null && guid != Guid.Empty && subId >= 0)
                    {
                        var effect = new SpecialEffect(localizedName, type, guid, subId, canUse, true);

                        if (thumbnailSource != null)
                        {
                            effect.ThumbnailSource = thumbnailSource;
                        }
                        effect.PropertySet = propertyValues;
                        if (!canUse)
                        {
                            // Same license handling as in DoWork; continue here goes on to the
                            // next Effect element.
                            if (limitationId == LicenseLimitationId.LL_Zero)
                                continue;

                            effect.LimitationId = limitationId;
                            // In case of version limit, add video effect template to hide list.
                            if (!limitationVisible)
                            {
                                HiddenEffects.AddToHiddenEffects(effect);
                                continue;
                            }
                        }

                        // Reported with a percentage of 0; only the WorkArgs payload is used by
                        // ProgressChanged.
                        worker.ReportProgress(0, new WorkArgs(groupName, effect));
                    }
                } while (reader.ReadToNextSibling("Effect"));

                return;
            }
            catch (ArgumentException)
            {
                //Ignore invalid Guid
                return;
            }
            catch (FileNotFoundException)
            {
                //Loop to next file.
                return;
            }
            catch (DirectoryNotFoundException)
            {
                //Loop to next file.
                return;
            }
            catch (XmlException)
            {
                //Content parse failed, close it.
                return;
            }
            catch (UriFormatException)
            {
                return;
            }
            catch (InvalidOperationException)
            {
                return;
            }
            catch (COMException)
            {
                //NFX component not found or parse error, abandon it.
                return;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Returns a fixed group name for advanced audio filters and frequency filters, checked in
        /// that order, and null for any other GUID so the parsed group name is kept.
        /// </summary>
        private static string GetEmbedAudioEffectGroupName(Guid effectGuid)
        {
            if (EffectGuids.IsAdvancedAudioFilter(effectGuid))
                return Strings.AssetsManagerAdvancedAudioFiltersGroupName;

            if (EffectGuids.IsFrequencyFilter(effectGuid))
                return Strings.AssetsManagerFrequencyFiltersGroupName;

            return null;
        }
        #endregion
        #endregion

        const string LocalizationFileFormat = "EffectCategories_{0}.xml";
        const string DefaultLocalizationFile = "EffectCategories.xml";

        /// <summary>
        /// Static, so its contents are shared by every loader and every load; entries are only ever
        /// added. It starts with the audio template group, which makes audio templates appear in
        /// easy mode.
        /// </summary>
        static IList<string> easyModeSupportEffectGroupsName =
            new List<string> { Strings.AssetsManagerAudioEffectTemplatesGroupName };

        const string AudioFadesGroupNameId = "EffectGroup.FadeInFadeOut";

        /// <summary>
        /// Set only by LoadAsync and never cleared, so once set it stays true for this instance.
        /// </summary>
        private bool _isEssentialVersion = false;
    }
}
