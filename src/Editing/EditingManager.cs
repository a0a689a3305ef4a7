/*
 * Keeps the session's edit titles and tracks which one is current and which of its items is
 * active. Lookups find titles or items by title id, edit id or movie id, checking the current
 * title or item before scanning the list. Status changes publish an event, but only when the value
 * really changes. A movie setting change applies only while status is IsOutEditing: it may reapply
 * scale templates and then publishes an option-changed event. The class also hands out sequential
 * ids under a lock, creates timelines and libraries on first use, and deletes the debug log folder
 * when constructed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelleVan.Assets;
using SelleVan.Common;
using SelleVan.Editing.Extensions;
using SelleVan.Editing.Interface;
using SelleVan.Movie.Interface;
using SelleVan.MovieOption;
using SelleVan.MovieOption.Interface;
using NFX;

namespace SelleVan.Editing
{
    public class EditingManager
    {
        #region Members

        /// <summary>
        /// Titles enter this list only through the CurrentTitle setter, which skips duplicates, and
        /// leave it through RemoveEditTitle.
        /// </summary>
        readonly List<EditTitle> movieTitles = new List<EditTitle>();

        /// <summary>
        /// Starts as IsOutEditing, so SetMovieSetting takes effect until some caller changes the
        /// status.
        /// </summary>
        EditingStatus editingStatus = EditingStatus.IsOutEditing;
        EditTitle currentTitle;
        IdHelper idHelper = new IdHelper();
        EditingLoader loader = new EditingLoader();
        EditingSaver saver = new EditingSaver();
        bool extendMode = false;
        bool leaveEditingPage = true;
        string isTemplateProject = "";
        #endregion
        #region Constructor

        public EditingManager()
        {
            // Runs on every construction, so each new manager wipes the debug logs left by earlier
            // runs.
            ClearLogs();
        }
        #endregion

        #region properties

        public bool EditingExtendMode    
        {
            get{ return extendMode; }
            set{ extendMode = value; }
        }

        public string IsTemplateProject
        {
            get { return isTemplateProject; }
            set { isTemplateProject = value; }
        }
        public bool LeaveEditingPage
        {
            get { return leaveEditingPage; }
            set { leaveEditingPage = value; }
        }

        public EditingLoader Loader
        {
            get { return loader; }
        }
        public EditingSaver Saver
        {
            get { return saver; }
        }
        public EditingStatus EditingStatus
        {
            get { return editingStatus; }
            // Private, so callers go through SetEditingStatus. Setting the same value again
            // publishes nothing, and subscribers receive both the old and new status.
            private set
            {
                if (editingStatus != value)
                {
                    EditingStatus oldStatus = editingStatus;
                    editingStatus = value;
                    EditingSolution.GetEvent<EditingStatusChangedEvent>().Publish(new EditingStatusChangedEventArgs(oldStatus, editingStatus));
                }
            }
        }

        public EditItem CurrentItem
        {
            get
            {
                if (currentTitle == null)
                    return null;

                // Only ExpressMode picks EasyMovie; any other mode falls to AdvMovie.
                // GetEditingItemByTitleId tests the other way round: only AdvancedMode picks
                // AdvMovie there.
                if (currentTitle.ActiveMode == MovieMode.ExpressMode)
                    return currentTitle.EasyMovie;
                else
                    return currentTitle.AdvMovie;
            }
        }

        public EditTitle CurrentTitle
        {
            get { return currentTitle; }
            // Assigning null clears the current title without removing it from the list. A
            // non-null title is registered here if it is not already listed.
            private set
            {
                currentTitle = value;
                if (currentTitle != null && !movieTitles.Contains(currentTitle))
                    movieTitles.Add(currentTitle);
            }
        }
        public int CurrentTitleId 
        { 
            // Throws NullReferenceException when no title is current, for example right after the
            // current title is removed.
            get{return currentTitle.TitleId;} 
        }
        public int TitleCount
        {
            get{return movieTitles.Count;}
        }

        #endregion

        #region methods

        public EditTitle GetEditTitle(int titleId)
        {
            // The current title is checked before the id filter. A current title with id -1 is
            // still returned, while listed titles are never matched for negative ids.
            if (currentTitle != null && currentTitle.TitleId == titleId)
                return currentTitle;

            if (titleId > -1)
            {
                foreach (EditTitle title in movieTitles)
                {
                    if (title.TitleId == titleId)
                        return title;
                }
            }
            return null;
        }

        public EditTitle GetEditTitle(IEditItem item)
        {
            // Reference comparison with the active item; otherwise titles are matched by movie Id.
            // item.Movie must be non-null, and the first title whose advanced, express or template
            // movie shares the id wins.
            if (item == CurrentItem)
                return CurrentTitle;

            foreach (EditTitle title in movieTitles)
            {
                if ((title.AdvMovie.Movie != null && title.AdvMovie.Movie.Id == item.Movie.Id) || (title.EasyMovie.Movie != null && title.EasyMovie.Movie.Id == item.Movie.Id) || (title.TemplateMovie.Movie != null && title.TemplateMovie.Movie.Id == item.Movie.Id))
                    return title;
            }

            return null;
        }

        public IEditItem GetEditItem(int editId)
        {
            // The current item wins first. After that, each title is checked in advanced, express,
            // template order, and the first edit id match is returned.
            if (CurrentItem != null && CurrentItem.EditId == editId)
                return CurrentItem;

            foreach (EditTitle title in movieTitles)
            {
                if (title.AdvMovie != null && title.AdvMovie.EditId == editId)
                    return title.AdvMovie;
                if (title.EasyMovie != null && title.EasyMovie.EditId == editId)
                    return title.EasyMovie;
                if (title.TemplateMovie != null && title.TemplateMovie.EditId == editId)
                    return title.TemplateMovie;
            }

            return null;
        }

        public IEditItem GetEditingItemByTitleId(int titleId)
        {
            EditTitle title = GetEditTitle(titleId);
            if (title != null)
                return title.ActiveMode == MovieMode.AdvancedMode ? title.AdvMovie : title.EasyMovie;
            return null;
        }

        public void RemoveEditTitle(int titleId)
        {
            // Goes through GetEditTitle, so an id of -1 can only remove the current title. The
            // field is cleared directly, so CurrentItem becomes null afterwards.
            EditTitle editTitle = GetEditTitle(titleId);
            if (editTitle!=null)
            {
                movieTitles.Remove(editTitle);
                if (currentTitle == editTitle)
                    currentTitle = null;
            }
        }
        public bool IsValidTitleId(int titleId)
        {
            if (GetEditTitle(titleId)!=null)
            {
                return true;
            }
            return false;
        }

        public IMovieSetting SetMovieSetting(IMovieSetting setting)
        {
            // Three outcomes: null while editing; the existing setting when the new one IsSame;
            // otherwise the replaced setting. Callers cannot tell an unchanged result from a
            // changed one by type alone.
            if (EditingStatus==EditingStatus.IsOutEditing)
            {
                NVTrace.TraceOutput("Movie Setting: {0}", setting.ToString());
                if (setting.IsSame(CurrentItem.Setting))
                {
                    return CurrentItem.Setting;
                }

                IMovieSetting oldSetting = CurrentItem.Setting;
                CurrentItem.Setting = new MovieSetting(setting);
                // Templates are rescaled before the event is published, so subscribers see items
                // already adjusted to the new setting.
                ReapplyScaleTemplates(oldSetting, CurrentItem.Setting);
                EditingSolution.GetEvent<MovieOptionChangedEvent>().Publish(new MovieOptionChangedEventArgs(oldSetting,CurrentItem.Setting));

                return oldSetting;
            }
            return null;
        }

        /// <summary>
        /// 当用户"无过度更改"模板设置的分辨率或者高宽比后，重新应用"无过度更改"模板。
        /// </summary>
        /// <param name="newSetting">新模板的参数配置</param>
        private void ReapplyScaleTemplates(IMovieSetting oldSetting, IMovieSetting newSetting)
        {
            if (oldSetting == null || newSetting == null || this.CurrentItem == null)
                return;

            // Returns early only when width, height and aspect ratio all match. A null resolution
            // or aspect ratio on either side falls through to reapplying. Example: going from
            // 1920x1080 to 1280x720, both 16:9, differs in width, so templates are reapplied.
            if (oldSetting.Resolution != null && newSetting.Resolution != null 
                && oldSetting.Resolution.Width == newSetting.Resolution.Width
                && oldSetting.Resolution.Height == newSetting.Resolution.Height
                && oldSetting.AspectRatio != null && newSetting.AspectRatio != null
                && DoubleUtilities.AreClose(oldSetting.AspectRatio.DoubleValue, newSetting.AspectRatio.DoubleValue))
                return;


            // Only Timeline movies are handled. Among their video and image items, only SourceItem
            // instances are rescaled.
            Timeline movie = CurrentItem.Movie as Timeline;
            if (movie == null)
                return;

            foreach (VisualItem item in movie.AllVideoAndImageItems)
            {
                SourceItem sourceItem = item as SourceItem;
                if (sourceItem != null)
                    sourceItem.ReapplyScaleTemplateBySetting(newSetting);
            }
        }

        /// <summary>
        /// Unlike SetMovieSetting, this ignores editing status and works on any item. The item must
        /// be an EditItem with a non-null existing setting, since the old frame rate is read from
        /// it.
        /// </summary>
        public void SetEditItemSetting(IEditItem item, IMovieSetting setting)
        {
            EditItem editItem = item as EditItem;
            IMovieSetting oldSetting = editItem.Setting;
            editItem.Setting = new MovieSetting(setting);

            // Item timing is converted from the old frame rate to the new one before chapter
            // marks, so both use the same pair of rates.
            editItem.Movie.UpdateItemsFrameRate(oldSetting.FrameRate.DoubleValue, setting.FrameRate.DoubleValue);

            Timeline timeline = editItem.Movie as Timeline;
            if (timeline != null && timeline.ChapterManager != null)
                timeline.ChapterManager.UpdateMarkAndChapters(oldSetting.FrameRate, setting.FrameRate);
        }

        public void SetCurrentTitle(EditTitle title)
        {
            CurrentTitle = title;
        }

        public void SetEditingStatus(EditingStatus status)
        {
            EditingStatus = status;
        }

        public void CreateAdvMovie(EditTitle title)
        {
            // Created only once: a title whose movie already exists keeps it along with its
            // library.
            if (title.AdvMovie.Movie == null)
            {
                title.AdvMovie.Movie = new Timeline(MovieMode.AdvancedMode, title.AdvMovie.EditId);
                title.AdvMovie.Movie.Initialize();
                title.AdvMovie.Library = new Library(title.AdvMovie.EditId);
                title.AdvMovie.Library.Initialize();
            }
        }

        public void CreateEasyMovie(EditTitle title)
        {
            if (title.EasyMovie.Movie == null)
            {
                title.EasyMovie.Movie = new Timeline(MovieMode.ExpressMode, title.EasyMovie.EditId);
                title.EasyMovie.Movie.Initialize();
                title.EasyMovie.Library = new Library(title.EasyMovie.EditId);
                title.EasyMovie.Library.Initialize();
            }
        }

        /// <summary>
        /// Same lazy pattern, using AdvancedMode. Unlike the other two, the library here is created
        /// without an Initialize call.
        /// </summary>
        public void CreateTempMovie(EditTitle title)
        {
            if (title.TemplateMovie.Movie == null)
            {
                title.TemplateMovie.Movie = new Timeline(MovieMode.AdvancedMode, title.TemplateMovie.EditId);
                title.TemplateMovie.Movie.Initialize();
                title.TemplateMovie.Library = new Library(title.TemplateMovie.EditId);
            }
        }

        public void ClearAllChange()
        {
            // Only advanced and express items are visited; template items keep their history and
            // modified state.
            foreach (EditTitle title in movieTitles)
            {
                if (title.AdvMovie != null && title.AdvMovie.History != null)
                {
                    title.AdvMovie.History.IsChanged(true);
                    if (title.AdvMovie.Movie != null)
                    {
                        Timeline movie = title.AdvMovie.Movie as Timeline;
                        if (movie != null)
                            movie.IsModified = false;
                    }

                }

                if (title.EasyMovie != null && title.EasyMovie.History != null)
                {
                    title.EasyMovie.History.IsChanged(true);
                    if (title.EasyMovie.Movie != null)
                    {
                        Timeline movie = title.EasyMovie.Movie as Timeline;
                        if (movie != null)
                            movie.IsModified = false;
                    }
                }
            }
        }

        public int MakeNewId()
        {
            lock (idHelper)
            {
                // Post-increment: the first call returns 1 and leaves the helper at 2. The lock on
                // the helper keeps concurrent callers from receiving the same id.
                return idHelper.Id++;
            }
        }

        public void InitEffect()
        {
            IEffectResourcePathConfigure iEffectResoucePathConfigure = new EffectManagerClass();
            // Points the effect manager at the Effects subfolder of the effects config folder.
            iEffectResoucePathConfigure.PutPath(Path.Combine(AppData.EffectsConfigFolder, "Effects"));
        }

        #region debug
        private void ClearLogs()
        {
            try
            {
                // clear all old logs
                string logFolder = AppData.AppDataDebugFolder;
                if (Directory.Exists(logFolder))
                {
                    // Recursive delete removes the whole folder tree.
                    Directory.Delete(logFolder, true);
                }
            }
            catch (IOException)
            {
            }
        }

        #endregion
        private NEE.NeEditingEngineInitializer _neEditingEngineInitializer;
        public void InitializeEditingEngine()
        {
            // Creates the engine initializer once; later calls do nothing. Unlike MakeNewId, there
            // is no lock here.
            if (_neEditingEngineInitializer == null)
            {

                _neEditingEngineInitializer = new NEE.NeEditingEngineInitializerClass();
            }
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Holds the next id to hand out, starting at 1. The public setter lets callers move the
        /// counter, which MakeNewId then continues from.
        /// </summary>
        public class IdHelper
        {
            private int id = 1;
            public int Id
            {
                get { return id; }
                set { id = value; }
            }
        }

        #endregion
    }
}
