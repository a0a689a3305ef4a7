using System;
using SelleVan.Common;

namespace SelleVan.Movie.Interface
{
    /// <summary>
    /// Id type of MovieItem.
    /// </summary>
    public class ItemId : IEquatable<ItemId>
    {
        private Guid _id;

        private ItemId()
        {
            _id = System.Guid.NewGuid();
        }

        /// <summary>
        /// Create a new ItemId object.
        /// </summary>
        public static ItemId NewID()
        {
            return new ItemId();
        }

        /// <summary>
        /// Gets hash code of current ItemId.
        /// </summary>
        public override int GetHashCode()
        {
            return _id.GetHashCode();

        }

        /// <summary>
        /// Check if two object equal or not.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is ItemId) && Equals((ItemId)obj);
        }

        /// <summary>
        /// Gets the description of current item.
        /// </summary>
        public override string ToString()
        {
            return _id.ToString();
        }

        #region IEquatable<ItemId> Members

        /// <summary>
        /// Check if two object equal or not.
        /// </summary>
        public bool Equals(ItemId other)
        {
            if ((object)other == null)
            {
                return false;
            }

            if ((object)this == (object)other)
            {
                return true;
            }

            if (this.GetType() != other.GetType())
            {
                return false;
            }

            return _id == other._id;
        }
        #endregion

        #region Operator
        /// <summary>
        /// Check if two object equal or not.
        /// </summary>
        public static bool operator ==(ItemId lhs, ItemId rhs)
        {
            // Check for null.
            if ((object)lhs == (object)rhs)
            {
                return true;
            }

            // If only one is null, then the references are different so no need to compare .Values.
            if (((object)lhs == null) || ((object)rhs == null))
            {
                return false;
            }

            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Check if two object not equal.
        /// </summary>
        public static bool operator !=(ItemId lhs, ItemId rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    }
}
