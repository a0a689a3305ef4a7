/*
 * Selection contract: all selected items, the selected items under the current time, and a
 * settable single selected item.
 */
using System.Collections.Generic;

namespace SelleVan.Movie.Interface
{
    public interface ISelected
    {
        List<IMovieItem> SelectedItems { get; }
        List<IMovieItem> SelectedItemsUnderCurrentTime { get; }
        IMovieItem OnlySelectedItem { get; set; }
    }
}
