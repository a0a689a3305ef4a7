/*
 * Holds an aspect ratio as a width-to-height double. It is built only through factories: from a
 * double, from a string, from the 4:3, 16:9 or 9:16 constants, or from the AssetsManager.AspectRatio
 * enum. Is4x3, Is16x9, Is221x100, Is2x1, Is9x16 and == all use DoubleUtilities.AreClose instead of exact
 * equality. ToAspectRatio maps the value back to the enum through those same checks and returns
 * Custom for anything else.
 */
namespace SelleVan.Utilities
{
    using SelleVan.Editing;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// This class encapsulates standard video aspect ratios and provides convenient conversions
    /// to and from different types that have the same semantic. Also provides different methods
    /// for comparing different aspect ratios.
    /// </summary>
    public class VMDAspectRatio
    {
        /************************************************************************/
        // Data members
        /************************************************************************/
        
        /// <summary>Aspect ratio value stored as a double value</summary>
        private double value;


        /************************************************************************/
        // Properties
        /************************************************************************/

        /// <summary>Get the double value contained in this VMDAspectRatio type</summary>
        public double DoubleValue
        {
            get { return value; }
        }

        /// <summary>Human-readable string</summary>
        public string DisplayString
        {
            get { return ToString(); }
        }

        /// <summary>Is this a 4:3 aspect ratio video?</summary>
        public bool Is4x3
        {
            get { return DoubleUtilities.AreClose(value, 4.0/3.0); }
        }

        /// <summary>Is this a 16:9 aspect ratio video?</summary>
        public bool Is16x9
        {
            get { return DoubleUtilities.AreClose(value, 16.0/9.0); }
        }

        /// <summary>Is this a 2.21:1 aspect ratio video?</summary>
        public bool Is221x100
        {
            get { return DoubleUtilities.AreClose(value, 221.0 / 100.0); }
        }

        /// <summary>Is this a 2:1 aspect ratio video?</summary>
        public bool Is2x1
        {
            get { return DoubleUtilities.AreClose(value, 2.0); }
        }

        /// <summary>Is this a 9:16 (portrait) aspect ratio video?</summary>
        public bool Is9x16
        {
            get { return DoubleUtilities.AreClose(value, 9.0/16.0); }
        }

        /// <summary>Is this either a standard definition aspect ratio (4:3)? Or a high definition aspect ratio (16:9)?</summary>
        public bool IsStandard
        {
            // Only the two constants count, so 2.21:1 is not standard even though it has its own
            // check.
            get { return Is4x3 || Is16x9; }
        }

        /// <summary>Is this a high definition aspect ratio (greater than 16:9)?</summary>
        public bool IsWildScreen
        {
            get
            {
                if (Is4x3)
                    return false;
                else if (Is16x9)
                    return true;
                else
                {
                    // Apart from 4:3 and 16:9, a value counts as wide only when it is strictly
                    // above 1.5555555555555554. For example, 2.21 gives true and 1.5 gives false.
                    if (value > 1.5555555555555554)
                        return true;
                    else
                        return false;
                }
            }
        }


        /************************************************************************/
        // Constructions & Destruction
        /************************************************************************/

        /// <summary>Private constructor, use the factory methods</summary>
        private VMDAspectRatio()
        {
        }

        /// <summary>Factory method: Create a new VMDAspectRatio with value from a double</summary>
        public static VMDAspectRatio FromDouble(double aspectRatio)
        {
			VMDAspectRatio retVal = new VMDAspectRatio();
			retVal.value = aspectRatio;
			return retVal;
        }

        /// <summary>Factory method: Create a new VMDAspectRatio with value from a String</summary>
        public static VMDAspectRatio FromString(string aspectRatio)
        {
			VMDAspectRatio retVal = new VMDAspectRatio();
			retVal.value = Convert.ToDouble(aspectRatio);
			return retVal;
        }

        /// <summary>Factory method: Create a VMDAspectRatio representing a 4:3 aspect ratio</summary>
        public static VMDAspectRatio From4x3()
        {
			VMDAspectRatio retVal = new VMDAspectRatio();
			retVal.value = 4.0/3.0;
			return retVal;
        }

        /// <summary>Factory method: Create a new VMDAspectRatio representing a 16:9 aspect ratio</summary>
        public static VMDAspectRatio From16x9()
        {
			VMDAspectRatio retVal = new VMDAspectRatio();
			retVal.value = 16.0/9.0;
			return retVal;
        }

        /// <summary>Factory method: Create a new VMDAspectRatio representing a 9:16 aspect ratio</summary>
        public static VMDAspectRatio From9x16()
        {
			VMDAspectRatio retVal = new VMDAspectRatio();
			retVal.value = 9.0/16.0;
			return retVal;
        }

        /// <summary>
        /// Factory method: Create a new VMDAspectRatio from an SelleVan.AssetsManager.AspectRatio,
        /// because existing code relies on the AspectRatio type.
        /// </summary>
        public static VMDAspectRatio FromAspectRatio(SelleVan.AssetsManager.AspectRatio aspectRatio)
        {
            // Enum values not listed below keep -1.0, and ToAspectRatio then reports that ratio as
            // Custom.
            double ratio = -1.0;

            switch (aspectRatio)
            {
                case SelleVan.AssetsManager.AspectRatio.AR_16_9:
                    ratio = 16.0 / 9.0;
                    break;

                case SelleVan.AssetsManager.AspectRatio.AR_4_3:
                    ratio = 4.0 / 3.0;
                    break;

                case SelleVan.AssetsManager.AspectRatio.AR_221x100:
                    ratio = 2.21;
                    break;

                case SelleVan.AssetsManager.AspectRatio.Custom:
                    // Custom becomes 1.0, which matches none of the named ratios, so ToAspectRatio
                    // maps it back to Custom.
                    ratio = 1;
                    break;
            }

            return FromDouble(ratio);
        }

        /// <summary>Convert an VMDAspectRatio to an SelleVan.AssetsManager.AspectRatio</summary>
        public SelleVan.AssetsManager.AspectRatio ToAspectRatio()
        {
            // Example round trip: FromAspectRatio(AR_221x100) stores 2.21, Is221x100 holds, and
            // AR_221x100 comes back.
            if (Is4x3)
            {
                return SelleVan.AssetsManager.AspectRatio.AR_4_3;
            }
            else if (Is16x9)
            {
                return SelleVan.AssetsManager.AspectRatio.AR_16_9;
            }
            else if (Is221x100)
            {
                return SelleVan.AssetsManager.AspectRatio.AR_221x100;
            }
            else
            {
                return SelleVan.AssetsManager.AspectRatio.Custom;
            }
        }

        /// <summary>The list of valid VMDAspectRatio, 4:3 and 16:9</summary>
        public static List<VMDAspectRatio> ValidList
        {
            get
            {
                // Each get builds a new list of new instances, so changing the list does not
                // affect later calls. Compare its elements with ==, which compares values rather
                // than references.
                return new List<VMDAspectRatio>
                {
					VMDAspectRatio.FromDouble(4.0/3.0),
					VMDAspectRatio.FromDouble(16.0/9.0),
                };
            }
        }

        /************************************************************************/
        // Operator Overloads
        /************************************************************************/

        /// <summary>Convert VMDAspectRatio into a string, presentation purposes only</summary>
        public override string ToString()
        {
            // Uses the default double format of the current culture, so 16:9 shows as a long
            // decimal such as 1.77777777777778, not "16:9".
            return value.ToString();
        }

        #region Operators ==, !=, >, and <
        public static bool operator ==(VMDAspectRatio lhs, VMDAspectRatio rhs)
        {
            if (object.ReferenceEquals(lhs, rhs))
                return true;

            if (object.ReferenceEquals(lhs, null) || object.ReferenceEquals(rhs, null))
                return false;

            // Nulls are handled above. Two non-null ratios are equal when DoubleUtilities.AreClose
            // says so, not only when they are bit-for-bit identical.
            return DoubleUtilities.AreClose(lhs.value, rhs.value);
        }

        public static bool operator !=(VMDAspectRatio lhs, VMDAspectRatio rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    }
}
