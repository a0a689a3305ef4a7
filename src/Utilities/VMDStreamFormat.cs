/*
 * Wraps a stream format string and turns null into an empty string at creation, so ToString and
 * DisplayString never return null. Comparison is exact string equality.
 */
namespace SelleVan.Utilities
{
    using System;

    /// <summary>
    /// Fourcc format
    /// </summary>
    public class VMDStreamFormat
    {
        /************************************************************************/
        // Data members
        /************************************************************************/
        private string value;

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

        private VMDStreamFormat()
        {
        }

        /// <summary>Factory method: Create a new VMDStreamFormat</summary>
        public static VMDStreamFormat FromString(string streamFormat)
        {
            // Null becomes string.Empty, so FromString(null) == FromString("") is true.
            return new VMDStreamFormat { value = streamFormat == null ? string.Empty : streamFormat };
        }

        /************************************************************************/
        // Operator Overloads
        /************************************************************************/

        /// <summary>Convert VMDStreamFormat into a string, presentation purposes only</summary>
        public override string ToString()
        {
            // Returns the stored text unchanged, keeping its case and any whitespace.
            return value;
        }

        #region Operators ==, != , >, and <
        public static bool operator ==(VMDStreamFormat lhs, VMDStreamFormat rhs)
        {
            if (object.ReferenceEquals(lhs, rhs))
                return true;

            if (object.ReferenceEquals(lhs, null) || object.ReferenceEquals(rhs, null))
                return false;

            // String == is ordinal and case-sensitive, so a code such as "avc1" differs from
            // "AVC1".
            return lhs.value == rhs.value;
        }

        public static bool operator !=(VMDStreamFormat lhs, VMDStreamFormat rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    }
}
