/*
 * Holds a duration as a count of 100-nanosecond units, the same unit as TimeSpan ticks. It is set
 * from seconds or directly from that count. The text form and equality both use the raw count.
 */
namespace SelleVan.Utilities
{

    /// <summary>
    /// Duration, stored in 100 ns units
    /// </summary>
    public class VMDDuration
    {
        /************************************************************************/
        // Data members
        /************************************************************************/
        private long value;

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

        /// <summary>Private constructor, use the factory methods</summary>
        private VMDDuration()
        {
        }

        /// <summary>Factory method: Create a new VMDDuration, input value is in seconds, internals in 100 ns</summary>
        public static VMDDuration FromDouble(double duration)
        {
            // Multiplies the seconds by 10,000,000, and the cast truncates toward zero. 1.5 s
            // gives 15,000,000 and 0.00000005 s gives 0.
            return new VMDDuration { value = (long)(duration * RefTime.Units) };
        }

        /// <summary>
        /// Factory method: Create a new VMDDuration, input value is in 100 ns,
        /// because existing code relies on long value duration.
        /// </summary>
        public static VMDDuration FromLong(long duration)
        {
            // Stored as given, with no conversion.
            return new VMDDuration { value = duration };
        }

        /************************************************************************/
        // Operator Overloads
        /************************************************************************/

        /// <summary>Convert VMDDuration into a string, presentation purposes only</summary>
        public override string ToString()
        {
            // Shows the count, not seconds, so a one-second duration appears as 10000000.
            return value.ToString();
        }

        #region Operators ==, != , >, and <
        public static bool operator ==(VMDDuration lhs, VMDDuration rhs)
        {
            if (object.ReferenceEquals(lhs, rhs))
                return true;

            if (object.ReferenceEquals(lhs, null) || object.ReferenceEquals(rhs, null))
                return false;

            // Exact count comparison after truncation. FromDouble(1.00000001) == FromDouble(1.0)
            // is true because both become 10,000,000.
            return lhs.value == rhs.value;
        }

        public static bool operator !=(VMDDuration lhs, VMDDuration rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    }
}
