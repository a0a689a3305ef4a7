/*
 * Wraps a colour depth as a plain int. It is made through FromInt, shown as its decimal text and
 * compared exactly.
 */
namespace SelleVan.Utilities
{

    /// <summary>
    /// video frame color depth, not yet well-defined value for now. 32-bpp for Neroscript.nsla
    /// </summary>
    public class VMDColorDepth
    {
        /************************************************************************/
        // Data members
        /************************************************************************/
        private int value;

        /************************************************************************/
        // Properties
        /************************************************************************/

        /// <summary>Human-readable string</summary>
        public string DisplayString
        {
            get { return ToString(); }
        }

        /************************************************************************/
        // Constructions & Destruction
        /************************************************************************/

        private VMDColorDepth()
        {
        }

        /// <summary>Factory method: Create a new VMDColorDepth from an int</summary>
        public static VMDColorDepth FromInt(int colorDepth)
        {
            // Any int is accepted unchanged, with no check that it is a usual bit depth.
            return new VMDColorDepth { value = colorDepth };
        }

        /************************************************************************/
        // Operator Overloads
        /************************************************************************/

        /// <summary>Convert VMDColorDepth into a string, presentation purposes only</summary>
        public override string ToString()
        {
            // Plain number with no unit, so 32 shows as "32".
            return value.ToString();
        }

        #region Operators ==, != , >, and <
        public static bool operator ==(VMDColorDepth lhs, VMDColorDepth rhs)
        {
            if (object.ReferenceEquals(lhs, rhs))
                return true;

            if (object.ReferenceEquals(lhs, null) || object.ReferenceEquals(rhs, null))
                return false;

            // Exact integer equality. Nulls are handled above: two nulls are equal, and a null
            // against a non-null is not.
            return lhs.value == rhs.value;
        }

        public static bool operator !=(VMDColorDepth lhs, VMDColorDepth rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    }
}
