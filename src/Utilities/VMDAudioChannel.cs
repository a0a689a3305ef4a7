/*
 * Holds an audio channel count as an int and converts to and from the AssetsManager.AudioChannel
 * enum through a fixed table: Mono 1, Stereo 2, CH_3 3, CH_4_0 4, CH_5_0 5 and CH_5_1 6. Counts
 * outside 1 to 6 are stored as given but map back to Stereo. Equality compares the count.
 */
namespace SelleVan.Utilities
{

    /// <summary>
    /// 1 for mono, 2 for stereo, etc.
    /// </summary>
    public class VMDAudioChannel
    {
        /************************************************************************/
        // Data members
        /************************************************************************/
        private int value;

        /************************************************************************/
        // Properties
        /************************************************************************/

        /// <summary>Get the number of channels [1..6]</summary>
        public int NumOfChannel
        {
            // Only the conversion table ties this to 1 to 6. FromInt stores any int.
            get { return value; }
        }

        /// <summary>Human-readable string</summary>
        public string DisplayString
        {
            get { return ToString(); }
        }

        /************************************************************************/
        // Constructions & Destruction
        /************************************************************************/

        /// <summary>Private constructor, use the factory methods</summary>
        private VMDAudioChannel()
        {
        }

        /// <summary>Factory method: Create a new VMDAudioChannel with num of channels</summary>
        public static VMDAudioChannel FromInt(int numOfChannel)
        {
			VMDAudioChannel retVal = new VMDAudioChannel();
			retVal.value = numOfChannel;
			return retVal;
        }

        /// <summary>
        /// Factory method: Create a new VMDAudioChannel FromAudioChannel, because existing
        /// code relies on AssetsManager.AudioChannel type.
        /// </summary>
        public static VMDAudioChannel FromAudioChannel(SelleVan.AssetsManager.AudioChannel audioChannel)
        {
            // Enum values not listed keep 0.
            int theValue = 0;

            switch (audioChannel)
            {
                case SelleVan.AssetsManager.AudioChannel.Mono:
                    theValue = 1;
                    break;

                case SelleVan.AssetsManager.AudioChannel.Stereo:
                    theValue = 2;
                    break;

                case SelleVan.AssetsManager.AudioChannel.CH_3:
                    theValue = 3;
                    break;

                case SelleVan.AssetsManager.AudioChannel.CH_4_0:
                    theValue = 4;
                    break;

                case SelleVan.AssetsManager.AudioChannel.CH_5_0:
                    theValue = 5;
                    break;

                case SelleVan.AssetsManager.AudioChannel.CH_5_1:
                    // 5.1 is stored as 6, the total number of channels including the low-frequency
                    // one.
                    theValue = 6;
                    break;
            }

            return FromInt(theValue);
        }

        /// <summary>
        /// Convert a VMDAudioChannel back into a AssetsManager.AudioChannel,
        /// because of the interaction with exisiting code.
        /// </summary>
        public SelleVan.AssetsManager.AudioChannel ToAudioChannel()
        {
            // Example: an unlisted enum value passed to FromAudioChannel becomes 0, and 0 comes
            // back here as Stereo, not as the original value.
            switch (NumOfChannel)
            {
                case 1:
                    return SelleVan.AssetsManager.AudioChannel.Mono;
                case 2:
                    return SelleVan.AssetsManager.AudioChannel.Stereo;
                case 3:
                    return SelleVan.AssetsManager.AudioChannel.CH_3;
                case 4:
                    return SelleVan.AssetsManager.AudioChannel.CH_4_0;
                case 5:
                    return SelleVan.AssetsManager.AudioChannel.CH_5_0;
                case 6:
                    return SelleVan.AssetsManager.AudioChannel.CH_5_1;
                // Also covers 0, negative counts and counts above 6, so
                // FromInt(8).ToAudioChannel() is Stereo.
                default:
                    return SelleVan.AssetsManager.AudioChannel.Stereo;
            }
        }

        /************************************************************************/
        // Operator Overloads
        /************************************************************************/

        /// <summary>Convert VMDAudioChannel into a string, presentation purposes only</summary>
        public override string ToString()
        {
            return value.ToString();
        }

        #region Operators ==, != , >, and <
        public static bool operator ==(VMDAudioChannel lhs, VMDAudioChannel rhs)
        {
            if (object.ReferenceEquals(lhs, rhs))
                return true;

            if (object.ReferenceEquals(lhs, null) || object.ReferenceEquals(rhs, null))
                return false;

            // Plain count comparison, so FromInt(2) equals FromAudioChannel(Stereo).
            return lhs.value == rhs.value;
        }

        public static bool operator !=(VMDAudioChannel lhs, VMDAudioChannel rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    }
}
