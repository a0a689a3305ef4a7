/*
 * Names four ways to apply transitions, each pairing a source, selected or random, with a scope of
 * all items or empty ones.
 */
using SelleVan.Editing.Title;
using SelleVan.Assets;
using SelleVan.Editing;
using SelleVan.Movie.Interface;
using SelleVan.Common;
using SelleVan.Utilities;
using SelleVan.MovieOption;
using SelleVan.Editing.Serialization;
using NEE;
using SelleVan.Utilities.UndoRedo;
using SelleVan.Movie;
using SelleVan.Editing.WlmmConv;
using NeeLib = NEE;

namespace SelleVan.Editing.Extensions
{
    public enum ApplyTransitionType
    {
        SelectedToAll,
        SelectedToEmpty,
        RandomToAll,
        RandomToEmpty
    }
}
