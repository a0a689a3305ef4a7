/*
 * Holds what one editable movie is made of: its movie, the library of media assets, the movie
 * settings and an undo/redo History. EditingSaver and MovieLoader read and replace these members
 * through the plain properties.
 */
using SelleVan.Assets.Interface;
using SelleVan.Editing.Interface;
using SelleVan.Movie.Interface;
using SelleVan.MovieOption.Interface;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.Editing
{
    public class EditItem : IEditItem
    {
        /// <summary>
        /// The id is drawn once from EditingSolution.Manager.MakeNewId when the item is
        /// constructed, and EditId has no setter, so it stays fixed for the item's lifetime.
        /// </summary>
        private int editId = EditingSolution.Manager.MakeNewId();

        public int EditId
        {
            get
            {
                return editId;
            }
        }

        private IMovie movie;
        public IMovie Movie
        {

            get { return movie; }
            set { movie = value; }
        }

        private ILibrary library;
        public ILibrary Library
        {
            get { return library; }
            set { library = value; }
        }

        private IMovieSetting movieSetting;
        public IMovieSetting Setting
        {
            get { return movieSetting; }
            set
            {
                movieSetting = value;
            }
        }

        private History history;
        public History History
        {
            get { return history; }
            set { history = value; }
        }
    }
}
