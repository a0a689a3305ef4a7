/*
 * Combines a movie setting's TV standard, orientation, aspect ratio and width into flags that
 * FormatSettings resolves to an asset format.
 */
using SelleVan.Common;
using SelleVan.AssetsManager;
using SelleVan.MovieOption.Interface;

namespace SelleVan.Assets
{
    internal class FormatConverter
    {
        public static AssetFormat ConvertToAssetFormat(IMovieSetting movieSetting)
        {
            AssetFormatFactor fieldFactor = AssetFormatFactor.Ntsc_Pal_Undefined;
            if (!movieSetting.SampleFormat.IsPAL)
                fieldFactor |= AssetFormatFactor.Is_Ntsc;
            // At most one shape flag is added: portrait first, else 4x3 unless 16:9 or 2:1, else
            // 720W at width 720 or less; NTSC 16:9 at 720 gives Is_Ntsc plus Is_720W.
            if (movieSetting.Resolution.IsPortraitVideo)
                fieldFactor |= AssetFormatFactor.Is_Portrait;
            else if (!movieSetting.AspectRatio.Is16x9 && !movieSetting.AspectRatio.Is2x1)
            {
                fieldFactor |= AssetFormatFactor.Is_4x3;
            }
            else if (movieSetting.Resolution.Width <= 720)
                fieldFactor |= AssetFormatFactor.Is_720W;
            return FormatSettings.ConvertFromVideoFormatFactor(fieldFactor);
        }
    }
}
