/*
 * Maps option enums for resolution, sample rate and frame rate to plain numbers and back.
 * Resolution lookups work in PAL terms, and NTSC is handled by rescaling the 288- and 576-line
 * heights by 240/288 on the way out and 288/240 on the way back. Inputs that match nothing fall
 * back to fixed defaults instead of throwing.
 */
using System;
using System.Drawing;


namespace SelleVan.MovieOption.Interface
{
    public static class TitleOptionConverter
    {
        /// <summary>
        /// Treats the resolution as PAL, so no height scaling happens.
        /// </summary>
        public static Size ResolutionToSize(OptionsResolution resolution)
        {
            return ResolutionToSize(resolution, OptionsVideoMode.VideoMode_PAL);
        }

        /// <summary>
        /// Picks the nominal size from the enum, then adjusts its height only when the mode is
        /// NTSC.
        /// </summary>
        public static Size ResolutionToSize(OptionsResolution resolution, OptionsVideoMode videoMode)
        {
            Size size;
            switch (resolution)
            {
                case OptionsResolution.Res_1280_1080:
                    size = new Size(1280, 1080);
                    break;
                case OptionsResolution.Res_1280_720:
                    size = new Size(1280, 720);
                    break;
                case OptionsResolution.Res_1440_1080:
                    size = new Size(1440, 1080);
                    break;
                case OptionsResolution.Res_1920_1080:
                    size = new Size(1920, 1080);
                    break;
                case OptionsResolution.Res_352_288:
                    size = new Size(352, 288);
                    break;
                case OptionsResolution.Res_352_576:
                    size = new Size(352, 576);
                    break;
                case OptionsResolution.Res_480_576:
                    size = new Size(480, 576);
                    break;
                case OptionsResolution.Res_544_576:
                    size = new Size(544, 576);
                    break;
                case OptionsResolution.Res_704_576:
                    size = new Size(704, 576);
                    break;
                case OptionsResolution.Res_720_576:
                    size = new Size(720, 576);
                    break;
                case OptionsResolution.Res_960_1080:
                    size = new Size(960, 1080);
                    break;
                // Any enum value not listed here yields a 1x1 size rather than an exception.
                default:
                    size = new Size(1, 1);
                    break;
            }

            // Only the SD heights are rescaled for NTSC; the 720- and 1080-line modes keep their
            // size in either mode.
            if (videoMode == OptionsVideoMode.VideoMode_NTSC)
            {
                switch (resolution)
                {
                    case OptionsResolution.Res_352_288:
                    case OptionsResolution.Res_352_576:
                    case OptionsResolution.Res_480_576:
                    case OptionsResolution.Res_704_576:
                    case OptionsResolution.Res_720_576:
                    case OptionsResolution.Res_544_576:
                        // Multiplying before dividing keeps integer precision: 576 * 240 / 288 =
                        // 480 and 288 * 240 / 288 = 240, so Res_720_576 becomes 720x480.
                        size.Height = size.Height * 240 / 288;
                        break;
                    default:
                        break;
                }
            }

            return size;
        }

        public static OptionsResolution SizeToResolution(Size size)
        {
            return SizeToResolution(size.Width, size.Height);
        }

        public static OptionsResolution SizeToResolution(Size size, OptionsVideoMode videoMode)
        {
            return SizeToResolution(size.Width, size.Height, videoMode);
        }

        /// <summary>
        /// Without a video mode PAL is assumed, so only the exact enum name is tried.
        /// </summary>
        public static OptionsResolution SizeToResolution(int width, int height)
        {
            return SizeToResolution(width, height, OptionsVideoMode.VideoMode_PAL);
        }

        public static OptionsResolution SizeToResolution(int width, int height, OptionsVideoMode videoMode)
        {
            // Builds the enum member name from the numbers, e.g. 1280 and 720 give "Res_1280_720";
            // Enum.IsDefined matches names exactly, so a size with no member of that name is not
            // found here.
            String modeString = String.Format("Res_{0}_{1}", width, height);
            if (Enum.IsDefined(typeof(OptionsResolution), modeString))
            {
                object outputMode = Enum.Parse(typeof(OptionsResolution), modeString);
                return (OptionsResolution)outputMode;
            }

            // For NTSC the height is scaled back to its PAL value before a second lookup: 480 *
            // 288 / 240 = 576 and 240 * 288 / 240 = 288.
            if (videoMode == OptionsVideoMode.VideoMode_NTSC)
            {
                modeString = String.Format("Res_{0}_{1}", width, (height * 288 / 240));
                if (Enum.IsDefined(typeof(OptionsResolution), modeString))
                {
                    object outputMode = Enum.Parse(typeof(OptionsResolution), modeString);
                    return (OptionsResolution)outputMode;
                }
            }

            // Sizes that match no member in either pass map to Res_Automatic.
            return OptionsResolution.Res_Automatic;
        }

        public static int SampleRateToInt(OptionsSampleRate sampleRate)
        {
            switch (sampleRate)
            {
                case OptionsSampleRate.SampleRate_32:
                    return 32000;
                case OptionsSampleRate.SampleRate_44:
                    return 44100;
                case OptionsSampleRate.SampleRate_48:
                    return 48000;
                // Unrecognised enum values are reported as 48000 Hz.
                default:
                    return 48000;
            }
        }

        public static OptionsSampleRate IntToSampleRate(int value)
        {
            switch (value)
            {
                case 32000:
                    return OptionsSampleRate.SampleRate_32;
                case 44100:
                    return OptionsSampleRate.SampleRate_44;
                case 48000:
                    return OptionsSampleRate.SampleRate_48;
                // Only the three exact values map back; anything else, such as 22050, gives
                // SampleRate_Unknown.
                default:
                    return OptionsSampleRate.SampleRate_Unknown;
            }
        }

        public static double FrameRateToDouble(OptionsFrameRate fps)
        {
            switch (fps)
            {
                case OptionsFrameRate.FrameRate_23_976:
                    return 23.97;
                case OptionsFrameRate.FrameRate_24:
                    return 24d;
                case OptionsFrameRate.FrameRate_25:
                    return 25d;
                case OptionsFrameRate.FrameRate_29_97:
                    return 29.97;
                case OptionsFrameRate.FrameRate_50:
                    return 50d;
                case OptionsFrameRate.FrameRate_59_94:
                    return 59.94;
                // Values not listed fall back to 29.97.
                default:
                    return 29.97;
            }
        }

        /// <summary>
        /// Each branch rounds to two decimals first, so nearby values match: 23.976 rounds to 23.98
        /// and 59.9401 to 59.94; anything matching no branch yields FrameRate_29_97.
        /// </summary>
        public static OptionsFrameRate DoubleToFrameRate(double value)
        {
            if (Math.Round(value, 2) == 23.98)
            {
                return OptionsFrameRate.FrameRate_23_976;
            }
            else if (Math.Round(value, 2) == 24)
            {
                return OptionsFrameRate.FrameRate_24;
            }
            else if (Math.Round(value, 2) == 25)
            {
                return OptionsFrameRate.FrameRate_25;
            }
            else if (Math.Round(value, 2) == 29.97)
            {
                return OptionsFrameRate.FrameRate_29_97;
            }
            else if (Math.Round(value, 2) == 50)
            {
                return OptionsFrameRate.FrameRate_50;
            }
            else if (Math.Round(value, 2) == 59.94)
            {
                return OptionsFrameRate.FrameRate_59_94;
            }
            return OptionsFrameRate.FrameRate_29_97; // default value
        }
    }
}
