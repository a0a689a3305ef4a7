/*
 * Holds a frame rate in frames per second as a double. It is made through factories: from a
 * double, from a string, or from the AssetsManager.FrameRate enum together with a fallback value.
 * The six standard rates are tested with DoubleUtilities.AreClose, both in IsStandard and in the
 * grouped checks that pair 23.976 with 24, 25 with 29.97, and 50 with 59.94. == uses the same
 * closeness test, and the text form is the plain double.
 */
namespace SelleVan.Utilities
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// This class encapsulates standard frame rates and provides convenient conversions to
    /// and from different types that have the same semantic. Also provides different methods
    /// for comparing different frame rates.
    /// </summary>
    public class VMDFrameRate
    {
        /************************************************************************/
        // Data members
        /************************************************************************/

        /// <summary>Frame rate value stored as a double value</summary>
        private double value;

        /// <summary>Units in one second, for converting between a frame rate and a frame duration</summary>
        public const double TenMillion = 10000000.0;


        /************************************************************************/
        // Properties
        /************************************************************************/

        /// <summary>Get the double value contained in this VMDFrameRate type</summary>
        public double DoubleValue
        {
            get { return value; }
        }

        /// <summary>Human-readable string</summary>
        public string DisplayString
        {
            get { return ToString(); }
        }

        /// <summary>Is this a standard 23.976, 24, 25, 29.97, 50 or 59.94 fps frame rate?</summary>
        public bool IsStandard
        {
            get 
            { 
				// True only when the value is close to one of the six listed rates. The list
				// matches StandardList.
				return DoubleUtilities.AreClose(23.976, value)
                    || DoubleUtilities.AreClose(24.0, value)
					|| DoubleUtilities.AreClose(25.0, value) 
                    || DoubleUtilities.AreClose(29.97, value)
                    || DoubleUtilities.AreClose(50.0, value) 
                    || DoubleUtilities.AreClose(59.94, value);
            }
        }

        /// <summary>Is this a 23.976 fps or 24 fps frame rate?</summary>
        public bool Is24p
        {
            // Groups 23.976 and 24 together, so a check using Is24p treats both rates alike.
            get { return DoubleUtilities.AreClose(23.976, value) || DoubleUtilities.AreClose(24.0, value); }
        }

        /// <summary>Is this a 25 fps or 29.97 fps frame rate?</summary>
        public bool Is5060i
        {
            // Groups 25 and 29.97 under the interlaced name. The test looks at the frame rate only
            // and is not tied to VMDFrameStruct.
            get { return DoubleUtilities.AreClose(25.0, value) || DoubleUtilities.AreClose(29.97, value); }
        }

        /// <summary>Is this a 50 fps or 59.94 fps frame rate?</summary>
        public bool Is5060p
        {
            // The same pairing as Is5060i, one step up: 50 and 59.94.
            get { return DoubleUtilities.AreClose(50.0, value) || DoubleUtilities.AreClose(59.94, value); }
        }

        /************************************************************************/
        // Constructions & Destruction
        /************************************************************************/

        /// <summary>Private constructor, use the factory methods</summary>
        private VMDFrameRate()
        {
        }

        /// <summary>Factory method: Create a new VMDFrameRate with value from a double</summary>
        public static VMDFrameRate FromDouble(double frameRate)
        {
			VMDFrameRate retVal = new VMDFrameRate();
			retVal.value = frameRate;
			return retVal;
        }

        /// <summary>Factory method: Create a new VMDFrameRate with value from a String</summary>
        public static VMDFrameRate FromString(string frameRate)
        {
			VMDFrameRate retVal = new VMDFrameRate();
			retVal.value = Convert.ToDouble(frameRate);
			return retVal;
        }

        /// <summary>
        /// Factory method: Create a new VMDFrameRate from an SelleVan.AssetsManager.FrameRate
        /// and an actual double frame rate value, because existing code relies on the AssetsManager.FrameRate
        /// type. Standard types of AssetsManager.FrameRate map to their values, otherwise the realFrameRate is used.
        /// </summary>
        public static VMDFrameRate FromFrameRate(SelleVan.AssetsManager.FrameRate frameRate, double realFrameRate)
        {
            // The default branch covers every other case, so -1.0 is always overwritten.
            double actualValue = -1.0;

            switch (frameRate)
            {
                case SelleVan.AssetsManager.FrameRate.FR_23_976:
                    actualValue = 23.976;
                    break;

                case SelleVan.AssetsManager.FrameRate.FR_24:
                    actualValue = 24.0;
                    break;

                case SelleVan.AssetsManager.FrameRate.FR_25:
                    actualValue = 25.0;
                    break;

                case SelleVan.AssetsManager.FrameRate.FR_29_97:
                    actualValue = 29.97;
                    break;

                case SelleVan.AssetsManager.FrameRate.FR_50:
                    actualValue = 50.0;
                    break;

                case SelleVan.AssetsManager.FrameRate.FR_59_94:
                    actualValue = 59.94;
                    break;

                // Custom and any unlisted enum value take realFrameRate. For the listed values
                // realFrameRate is ignored, so FromFrameRate(FR_25, 30.0) yields 25.
                case SelleVan.AssetsManager.FrameRate.Custom:
                default:
                    actualValue = realFrameRate;
                    break;
            }

            return FromDouble(actualValue);
        }

        /// <summary>The list of standard VMDFrameRate, 23.976, 24, 25, 29.97, 50 and 59.94</summary>
        public static List<VMDFrameRate> StandardList
        {
            get
            {
                // Builds a new list on each get, in the same order as IsStandard, and every
                // element satisfies IsStandard.
                return new List<VMDFrameRate>
                {
					VMDFrameRate.FromDouble(23.976), VMDFrameRate.FromDouble(24.0), VMDFrameRate.FromDouble(25.0), VMDFrameRate.FromDouble(29.97), VMDFrameRate.FromDouble(50.0), VMDFrameRate.FromDouble(59.94)
                };
            }
        }

        /************************************************************************/
        // Operator Overloads
        /************************************************************************/

        /// <summary>Convert VMDFrameRate into a string, presentation purposes only</summary>
        public override string ToString()
        {
            // Uses current-culture double text, so 29.97 shows as 29,97 in cultures with a comma
            // decimal separator.
            return value.ToString();
        }

        #region Operators ==, !=, >, and <
        public static bool operator ==(VMDFrameRate lhs, VMDFrameRate rhs)
        {
            if (object.ReferenceEquals(lhs, rhs))
                return true;

            if (object.ReferenceEquals(lhs, null) || object.ReferenceEquals(rhs, null))
                return false;

            // Nulls are handled above. Non-null rates are equal when DoubleUtilities.AreClose
            // accepts them, the same test the Is checks use.
            return DoubleUtilities.AreClose(lhs.value, rhs.value);
        }

        public static bool operator !=(VMDFrameRate lhs, VMDFrameRate rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    }
}
