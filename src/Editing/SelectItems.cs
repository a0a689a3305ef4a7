/*
 * Ties a group id and its item ids to a start offset, so a list of such groups can be sorted by
 * start position.
 */
using System;
using System.Collections.Generic;
using SelleVan.Movie.Interface;

namespace SelleVan.Editing
{
    public class SelectItems : IComparable
    {
        public long StartOffset;
        public Guid GroupId;
        public List<ItemId> ItemIds = new List<ItemId>();

        /// <summary>
        /// Orders ascending by StartOffset. Equal offsets give 0, so GroupId and items never break
        /// ties.
        /// </summary>
        public int CompareTo(object obj)
        {
            int result = 0;

            // A null or non-SelectItems argument fails in the cast or field read and is rethrown
            // as a plain Exception carrying the original's inner exception.
            try
            {
                var selectItems = (SelectItems)obj;
                if (StartOffset > selectItems.StartOffset)
                    result = 1;
                else if (StartOffset < selectItems.StartOffset)
                    result = -1;
            }
            catch (Exception ex)
            {
                throw new Exception("sort error!", ex.InnerException);
            }
            return result;
        }
    }
}
