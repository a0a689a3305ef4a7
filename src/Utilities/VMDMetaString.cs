/*
 * Wraps a single string created only through FromString and shows it for display. Two instances
 * compare by string equality: two nulls are equal, and one null against a non-null is unequal.
 */
namespace SelleVan.Utilities
{
    public class VMDMetaString
    {
        private string value;

        public string DisplayString
        {
            get { return ToString(); }
        }

        private VMDMetaString() { }

        public static VMDMetaString FromString(string str)
        {
			VMDMetaString retVal = new VMDMetaString();
			retVal.value = str;
			return retVal;
        }

        public override string ToString()
        {
            return value == null ? string.Empty : value.ToString();
        }

        #region Operators ==, !=, >, and <

        public static bool operator ==(VMDMetaString lhs, VMDMetaString rhs)
        {
            if (object.ReferenceEquals(lhs, rhs))
                return true;

            if (object.ReferenceEquals(lhs, null) || object.ReferenceEquals(rhs, null))
                return false;

            // String == is ordinal and case-sensitive, so wrappers of "Abc" and "abc" are not
            // equal.
            return lhs.value == rhs.value;
        }

        public static bool operator !=(VMDMetaString lhs, VMDMetaString rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    }
}
