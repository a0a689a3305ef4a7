/*
 * Wraps a 64-bit bitrate value with no unit conversion. The text form is the plain number, and
 * equality goes through DoubleUtilities.AreClose.
 */
namespace SelleVan.Utilities
{

    /// <summary>
    /// Video bitrate, same as MediaData object's VideoBitrate or AudioBitrate.
    /// </summary>
    public class VMDBitrate
    {
        /************************************************************************/
        // Data members
        /************************************************************************/
        private long value;

        /************************************************************************/
        // Properties
        /************************************************************************/

        /// <summary>Get the 64bit bitrate value</summary>
        public long Value
        {
            get { return value; }
        }

        /// <summary>Human-readable string</summary>
        public string DisplayString
        {
            // Formats the field directly, giving the same text as ToString.
            get { return value.ToString(); }
        }

        /************************************************************************/
        // Constructions & Destruction
        /************************************************************************/

        /// <summary>Private constructor, use the factory methods</summary>
        private VMDBitrate()
        {
        }

        /// <summary>Factory method: Create a new VMDBitrate from a long</summary>
        public static VMDBitrate FromLong(long bitrate)
        {
            // Any long, including zero or a negative value, is stored unchanged.
            return new VMDBitrate { value = bitrate };
        }

        /************************************************************************/
        // Operator Overloads
        /************************************************************************/

        /// <summary>Convert VMDBitrate into a string, presentation purposes only</summary>
        public override string ToString()
        {
            return value.ToString();
        }

        #region Operators ==, != , >, and <
        public static bool operator ==(VMDBitrate lhs, VMDBitrate rhs)
        {
            if (object.ReferenceEquals(lhs, rhs))
                return true;

            if (object.ReferenceEquals(lhs, null) || object.ReferenceEquals(rhs, null))
                return false;

            // The long values are passed to DoubleUtilities.AreClose rather than compared with a
            // direct integer ==, so the result follows that helper's closeness rule.
            return DoubleUtilities.AreClose(lhs.value, rhs.value);
        }

        public static bool operator !=(VMDBitrate lhs, VMDBitrate rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    }
}
