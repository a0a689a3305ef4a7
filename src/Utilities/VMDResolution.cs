/*
 * Holds a frame size as width and height in pixels. It is made only through FromInt and shown as
 * text such as "1920x1080". IsSD and IsHD test exact sizes. The ordering operators rank by width
 * first and use height only to break ties. == compares both dimensions and handles nulls, while >
 * and < read both operands directly.
 */
namespace SelleVan.Utilities
{

    /// <summary>
    /// the video resolution.
    /// </summary>
    public class VMDResolution
    {
        /************************************************************************/
        // Data members
        /************************************************************************/
        private int width;
        private int height;

        /************************************************************************/
        // Properties
        /************************************************************************/


        /// <summary>Get the width of this resolution</summary>
        public int Width
        {
            get { return width; }
        }

        /// <summary>Get the height of this resolution</summary>
        public int Height
        {
            get { return height; }
        }

        /// <summary>Human-readable string</summary>
        public string DisplayString
        {
            get { return ToString(); }
        }

        /// <summary>Is this a standard definition (SD) resolution [720x480, 720x576]?</summary>
        public bool IsSD
        {
            get
            {
                // Exact match only, so 704x576 is neither SD nor HD.
                if (width == 720 && (height == 480 || height == 576)) return true;

                return false;
            }
        }

        /// <summary>Is this a high definition (HD) resolution [1280x720, 1440x1080, 1920x1080]?</summary>
        public bool IsHD
        {
            get
            {
                if (width == 1280 && height == 720) return true;
                if (width == 1440 && height == 1080) return true;
                if (width == 1920 && height == 1080) return true;

                return false;
            }
        }

        /// <summary>Is this frame taller than it is wide?</summary>
        public bool IsPortraitVideo
        {
            get { return height > width; }
        }

        /************************************************************************/
        // Constructions & Destruction
        /************************************************************************/

        /// <summary>Private constructor, use the factory methods</summary>
        private VMDResolution()
        {
        }

        /// <summary>Factory method: Create a new VMDResolution from width and height</summary>
        public static VMDResolution FromInt(int width, int height)
        {
            // The values are not checked, so zero or negative sizes are stored as given.
            return new VMDResolution { width = width, height = height };
        }

        /************************************************************************/
        // Operator Overloads
        /************************************************************************/

        /// <summary>Convert VMDResolution into a string, presentation purposes only</summary>
        public override string ToString()
        {
            return width.ToString() + "x" + height.ToString();
        }

        #region Operators ==, !=, >, and <
        public static bool operator ==(VMDResolution lhs, VMDResolution rhs)
        {
            if (object.ReferenceEquals(lhs, rhs))
                return true;

            if (object.ReferenceEquals(lhs, null) || object.ReferenceEquals(rhs, null))
                return false;

            // Both dimensions must match. 1920x1080 and 1080x1920 are not equal.
            return (lhs.width == rhs.width && lhs.height == rhs.height);
        }

        public static bool operator !=(VMDResolution lhs, VMDResolution rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Compares width first, then height. 1280x720 &gt; 720x1080 is true because the widths
        /// differ, and 1920x1080 &gt; 1920x720 is true through the height tie-break. Both operands
        /// must be non-null.
        /// </summary>
        public static bool operator >(VMDResolution lhs, VMDResolution rhs)
        {
            if (lhs.width == rhs.width)
            {
                if (lhs.height > rhs.height)
                    return true;
                else
                    return false;
            }
            else
            {
                if (lhs.width > rhs.width)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// The mirror of &gt;. For equal sizes both operators return false. Both operands must be
        /// non-null.
        /// </summary>
        public static bool operator <(VMDResolution lhs, VMDResolution rhs)
        {
            if (lhs.width == rhs.width)
            {
                if (lhs.height < rhs.height)
                    return true;
                else
                    return false;
            }
            else
            {
                if (lhs.width < rhs.width)
                    return true;
                else
                    return false;
            }
        }
        #endregion
    }
}
