using System;
using System.Collections.Generic;

namespace SelleVan.Editing
{
    public class VisualItemRangeCompare : IEqualityComparer<VisualItem>
    {
        public bool Equals(VisualItem x, VisualItem y)
        {
            //Check whether the compared objects reference the same data.
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }
            //Check whether any of the compared objects is null.
            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            {
                return false;
            }

            if (x.StartTime >= y.StartTime && x.StartTime < y.StartTime + y.Duration ||
                (y.StartTime > x.StartTime && y.StartTime < x.StartTime + x.Duration))
            {
                return true;
            }
            return false;
        }

        public int GetHashCode(VisualItem obj)
        {
            return 0;
        }
    }
}
