using SelleVan.Editing.Title;
using SelleVan.Assets;
using SelleVan.Editing;
using SelleVan.Editing.Audio;
using SelleVan.Movie.Interface;
using SelleVan.Common;
using SelleVan.Editing.VisualEffect;
using SelleVan.UDisc;
using SelleVan.Utilities;
using SelleVan.MovieOption;
using SelleVan.Editing.Serialization;
using NEE;
using MovieWizard;
using SelleVan.Utilities.UndoRedo;
using SelleVan.Utilities.Diagnostic;
using SelleVan.Movie;
using SelleVan.Editing.Timeline;
using SelleVan.Editing.AbT;
using SelleVan.Editing.WlmmConv;
using SelleVan.Common.BIU;
using SelleVan.Common.Extention;
using SelleVan.Editing.Title.TextContents;
using SelleVan.MovieOption.ProjectBurnSetting;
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
