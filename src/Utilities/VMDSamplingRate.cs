/*
 * Holds an audio sampling rate in hertz as an int. It is created from an int or parsed from a
 * string, and compared exactly.
 */
namespace SelleVan.Utilities
{
    using System;

    /// <summary>
    /// Audio sample rate, same as MediaData object's SampleRate with
    /// AssetsManager.SampleRate.SR_nnn as the value, but that's the type.
    /// While it will introduce amount of conversions between these two types.
    /// </summary>
    public class VMDSamplingRate
    {
        /************************************************************************/
        // Data members
        /************************************************************************/
        private int value;

        /************************************************************************/
        // Properties
        /************************************************************************/

        /// <summary>Get the int value of sampling rate in Hz</summary>
        public int Value
        {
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
        private VMDSamplingRate()
        {
        }

        /// <summary>Factory method: Create a new VMDSamplingRate from an int</summary>
        public static VMDSamplingRate FromInt(int samplingRate)
        {
            // Any int is stored unchanged. No set of standard rates is enforced.
            return new VMDSamplingRate { value = samplingRate };
        }

        /// <summary>Factory method: Create a new VMDSamplingRate from a string</summary>
        public static VMDSamplingRate FromString(string samplingRate)
        {
            // Convert.ToInt32 parses whole numbers using the current culture. "48000" gives 48000
            // and null gives 0. "44.1" throws FormatException, and values beyond the int range
            // throw OverflowException.
            return new VMDSamplingRate { value = Convert.ToInt32(samplingRate) };
        }

        /// <summary>Convert VMDSamplingRate into a string, presentation purposes only</summary>
        public override string ToString()
        {
            return value.ToString();
        }

        #region Operators ==, != , >, and <
        public static bool operator ==(VMDSamplingRate lhs, VMDSamplingRate rhs)
        {
            if (object.ReferenceEquals(lhs, rhs))
                return true;

            if (object.ReferenceEquals(lhs, null) || object.ReferenceEquals(rhs, null))
                return false;

            // Exact integer comparison, so 44100 and 48000 differ and no tolerance applies.
            return lhs.value == rhs.value;
        }

        public static bool operator !=(VMDSamplingRate lhs, VMDSamplingRate rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    }
}
