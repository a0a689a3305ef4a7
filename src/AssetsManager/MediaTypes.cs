/*
 * Bit flags with the same values as AssetType, one bit per media kind, combined with | and tested
 * with &.
 */
using System;
using SelleVan.Common;
using SelleVan.Assets.Interface;

namespace SelleVan.AssetsManager
{
    #region Enums

    [Flags]
    public enum MediaTypes
    {
        None = 0,

        Video = 1,

        Image = 2,

        Audio = 4,

        Graphics = 8,

        Music = 16,   
    
        VideoEffect = 32,   

        AudioEffect = 64,   
    
        Text = 128,
        
        VideoTransition = 256,
        
        AudioTransition = 512,
        
        VideoGroup = 1024,
        
        AudioGroup = 2048,

        MovieWizardTemplate = 4096,
        
        Scene = 8192,
        
        PictureInPictureTemplate = 16384,
        
        Placeholder = 32768,
        
        CompositeObject = 65536,

        /// <summary>
        /// -1 sets every bit, so a &amp; test against Unknown matches any flag.
        /// </summary>
        Unknown = -1,
        
        /// <summary>
        /// 255 is the sum of Video through Text (1 to 128), so All leaves out VideoTransition and
        /// every higher flag.
        /// </summary>
        All = 255
    }
    #endregion
}
