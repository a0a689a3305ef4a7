/*
 * Wraps an orientation as a plain int. It is made through FromInt, shown as its decimal text and
 * compared exactly.
 */
namespace SelleVan.Utilities
{

    /// <summary>
    /// DVThumbnail, etc. Not yet well-defined value for now. Elements with value 0 for Neroscript.nsla
    /// </summary>
    public class VMDOrientation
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

        private VMDOrientation()
        {
        }

        /// <summary>Factory method: Create a new VMDOrientation from an int</summary>
        public static VMDOrientation FromInt(int orientation)
        {
            // Any int is accepted unchanged. No set of allowed orientation values is enforced.
            return new VMDOrientation { value = orientation };
        }

        /************************************************************************/
        // Operator Overloads
        /************************************************************************/

        /// <summary>Convert VMDOrientation into a string, presentation purposes only</summary>
        public override string ToString()
        {
            // Plain decimal text, so 0 shows as "0".
            return value.ToString();
        }

        #region Operators ==, != , >, and <
        public static bool operator ==(VMDOrientation lhs, VMDOrientation rhs)
        {
            if (object.ReferenceEquals(lhs, rhs))
                return true;

            if (object.ReferenceEquals(lhs, null) || object.ReferenceEquals(rhs, null))
                return false;

            // Exact integer equality. Nulls are handled above: two nulls are equal, and a null
            // against a non-null is not.
            return lhs.value == rhs.value;
        }

        public static bool operator !=(VMDOrientation lhs, VMDOrientation rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    }
}
