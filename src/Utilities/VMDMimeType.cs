/*
 * Wraps a MIME type string that is never null after creation and answers content checks by
 * case-insensitive substring search. Equality compares the exact stored text.
 */
namespace SelleVan.Utilities
{

    /// <summary>
    /// Return a string identifying file contents
    /// </summary>
    public class VMDMimeType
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

        private VMDMimeType()
        {
        }

        /// <summary>Is it a QuickTime video?</summary>
        public bool IsQuickTime
        {
            get
            {
                // Substring match, so "video/quicktime" and "Video/QuickTime" both give true, as
                // would any value that merely contains the word.
                if (!string.IsNullOrEmpty(value)
                    && value.ToLower().Contains("quicktime"))
                    return true;

                return false;
            }
        }

        /// <summary>Is it a certain Neroscript file?</summary>
        public bool IsNSLA
        {
            get
            {
                // The same pattern: any value containing "nsla" in any case gives true.
                if (!string.IsNullOrEmpty(value)
                    && value.ToLower().Contains("nsla"))
                    return true;

                return false;
            }
        }

        /// <summary>Is it a PNG image?</summary>
        public bool IsPng
        {
            get
            {
                // The same pattern: "image/png" gives true.
                if (!string.IsNullOrEmpty(value)
                    && value.ToLower().Contains("png"))
                    return true;

                return false;
            }
        }

        /// <summary>Factory method: Create a new VMDMimeType</summary>
        public static VMDMimeType FromString(string mimeType)
        {
            // Null becomes empty, which every Is check treats as false.
            return new VMDMimeType { value = mimeType == null ? string.Empty : mimeType };
        }

        /************************************************************************/
        // Operator Overloads
        /************************************************************************/

        /// <summary>Convert VMDMimeType into a string, presentation purposes only</summary>
        public override string ToString()
        {
            return value;
        }

        #region Operators ==, != , >, and <
        public static bool operator ==(VMDMimeType lhs, VMDMimeType rhs)
        {
            if (object.ReferenceEquals(lhs, rhs))
                return true;

            if (object.ReferenceEquals(lhs, null) || object.ReferenceEquals(rhs, null))
                return false;

            // Case-sensitive, unlike the Is checks. "image/PNG" and "image/png" both pass IsPng
            // but are not ==.
            return lhs.value == rhs.value;
        }

        public static bool operator !=(VMDMimeType lhs, VMDMimeType rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    }
}
