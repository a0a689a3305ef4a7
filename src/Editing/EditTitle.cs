/*
 * Groups the state of one title: advanced, express and template edit items, the active mode,
 * project options and a preloaded setting. The active mode decides which item callers treat as
 * current. EditingSaver, for example, saves AdvMovie in AdvancedMode and EasyMovie in any other
 * mode.
 */
using SelleVan.Editing.Interface;
using SelleVan.Movie.Interface;
using SelleVan.MovieOption.Interface;
using SelleVan.Common;

namespace SelleVan.Editing
{
    public class EditTitle
    {
        /// <summary>
        /// Uses the same id source as EditItem and is fixed at construction, since TitleId has no
        /// setter.
        /// </summary>
        private int titleId = EditingSolution.Manager.MakeNewId();
        /// <summary>
        /// A new title starts in express mode until ActiveMode is set.
        /// </summary>
        private MovieMode activeMode = MovieMode.ExpressMode;
        private EditItem advMovie;
        private EditItem easyMovie;
        private EditItem tempMovie;
        private TitleOptions projectOption;
        private IMovieSetting preloadSetting;

        /// <summary>
        /// Last successfully saved NV project stream, reused if subsequent saves fail.
        /// </summary>
        public string LastGoodNVStream { get; set; }

        public int TitleId
        {
            get
            {
                return titleId;
            }
        }

        public MovieMode ActiveMode
        {
            get { return activeMode; }
            set { activeMode = value; }
        }

        public EditItem AdvMovie
        {
            get { return advMovie; }
            set { advMovie = value; }
        }

        public EditItem EasyMovie
        {
            get { return easyMovie; }
            set { easyMovie = value; }
        }

        public EditItem TemplateMovie
        {
            get { return tempMovie; }
            set { tempMovie = value; }
        }

        public TitleOptions ProjectOption
        {
            get { return projectOption; }
            set { projectOption = value; }
        }

        public IMovieSetting PreloadSetting
        {
            get { return preloadSetting; }
            set { preloadSetting = value; }
        }
    }
}
