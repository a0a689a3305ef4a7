/*
 * Asset categories counting up from Unknown = 0, so MediaFile is 1 and Background is 12.
 * Same-named members differ in value from the Assets.New enum, where Graphics is 3 but here it is
 * 2.
 */
using SelleVan.Common;
using SelleVan.Assets.Interface;

namespace SelleVan.AssetsManager
{
    public enum CategoryType
    {
        Unknown = 0,

        MediaFile,            // Newly added for library re-design
        
        Graphics,

        Music,

        VideoEffect,

        AudioEffect,

        Text,

        Transition,

        MovieWizardTemplate,         

        SampleFile,

        GraphicObject,        

        PictureInPictureTemplate,

        Background,
    }
}
