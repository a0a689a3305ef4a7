/*
 * Enumerations that classify an asset: video standard and picture shape, frame rate, field
 * structure, aspect ratio, audio channel layout and preview quality. Each plain enum puts its
 * unknown or none member first, so a zero value means not yet classified. AssetFormatFactor is a
 * bit set instead, whose factors are combined with OR and tested one at a time.
 */
using System;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Enum AssetFormat.
    /// </summary>
    public enum AssetFormat
    {
        Unknown,
        NTSC_4X3,
        NTSC_16X9_SD,
        NTSC_16X9_HD,
        PAL_4X3,
        PAL_16X9_SD,
        PAL_16X9_HD,
        None,
        NTSC_4_3,
        NTSC_16_9_SD,
        NTSC_16_9_HD,
        NTSC_Widescreen,
        PAL_4_3,
        PAL_16_9_SD,
        PAL_16_9_HD,
        PAL_Widescreen,
        Message,
        Message_BD,
        HDMessage,
        HD_Message_BD,
        SDMessage,
        SD_Message_BD,
        BDAVC,
        BDAVC_BDPC,
        Format4x3Big,
        Format16x9Big,
        Format16x9Double,
        Format16x9Full,
        Format16x9HD,
        Format16x9SD,
        Format16x9Small,
        Format16x9Wide,
        Unsupported
    }
    /// <summary>
    /// Enum SampleFormat.
    /// </summary>
    public enum SampleFormat
    {
        /// <summary>
        /// Spelled Unknow; as the first member it is zero, the default value.
        /// </summary>
        Unknow,
        NTSC,
        PAL,
        SECAM,
        CUSTOM,
        Undefined = Unknow
    }
    /// <summary>
    /// Enum FrameRate.
    /// </summary>
    public enum FrameRate
    {
        Unknown,
        Custom,
        FR_23_976,
        FR_24,
        FR_25,
        FR_29_97,
        FR_50,
        FR_59_94
    }

    /// <summary>
    /// Enum FrameStruct.
    /// </summary>
    public enum FrameStruct
    {
        Unknown,
        Progressive,
        Interlaced
    }

    /// <summary>
    /// Enum AspectRatio.
    /// </summary>
    public enum AspectRatio
    {
        Unknown,
        AR_4_3,
        AR_16_9,
        AR_221x100,
        Custom,
        FormatTo9x16,
        Fullscreen,
        Unsupported,
        Ratio16_9,
        Undefined = Unknown,
        Fit_4x3 = AR_4_3,
        FormatTo4x3 = AR_4_3,
        Ratio4_3 = AR_4_3,
        _4x3 = AR_4_3,
        Fit_16x9 = AR_16_9,
        FormatTo16x9 = AR_16_9,
        _16x9 = AR_16_9,
        Wide = AR_16_9
    }

    /// <summary>
    /// Enum AudioChannel.
    /// </summary>
    public enum AudioChannel
    {
        /// <summary>
        /// Not the same type as the AudioChannel in SelleVan.Editing.Interface, so code that
        /// imports both namespaces must qualify the name.
        /// </summary>
        Unknown,
        Mono,
        Stereo,
        CH_3,
        CH_4_0,
        CH_5_0,
        CH_5_1
    }

    /// <summary>
    /// Enum PerformanceQuality.
    /// </summary>
    public enum PerformanceQuality
    {
        None,
        Hd,
        Sd,
        Undefined = None,
        HD = Hd,
        High = Hd,
        SD = Sd
    }

    /// <summary>
    /// Enum AssetFormatFactor.
    /// </summary>
    [Flags]
    public enum AssetFormatFactor
    {
        /// <summary>
        /// Bits combine: Init | IsSD | IsNTSC is 0x01 | 0x02 | 0x04 = 0x07, and one factor is
        /// tested with (value &amp; AssetFormatFactor.IsNTSC) != 0.
        /// </summary>
        None = 0,
        Init = 0x00000001,
        IsSD = 0x00000002,
        IsNTSC = 0x00000004,
        Is4X3 = 0x00000008,
        Is_Portrait = 0x00000010,
        Widescreen = 0x00000020,
        Format16x9 = 0x00000040,
        Format4x3 = 0x00000080,
        Auto = Init,
        Ntsc_Pal_Undefined = Init,
        SD = IsSD,
        Is_720W = IsSD,
        NTSC = IsNTSC,
        Is_Ntsc = IsNTSC,
        IS4X3 = Is4X3,
        Is_4x3 = Is4X3
    }
}
