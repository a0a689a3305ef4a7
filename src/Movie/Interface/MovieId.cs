using System;
using SelleVan.Common;

namespace SelleVan.Movie.Interface
{
    /// <summary>
    /// Movie id type.
    /// </summary>
    public class MovieId : IEquatable<MovieId>
    {
        private Guid _id;

        private MovieId()
        {
            _id = System.Guid.NewGuid();
        }

        /// <summary>
        /// Create a new MovieId object.
        /// </summary>
        public static MovieId NewID()
        {
            return new MovieId();
        }

        /// <summary>
        /// Create a new MovieId object with specified guid.
        /// </summary>
        public static MovieId NewID(Guid guid)
        {
            return new MovieId() { _id = guid };
        }

        /// <summary>
        /// Gets hash code of current MovieId.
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
            return (obj is MovieId) && Equals((MovieId)obj);
        }

        /// <summary>
        /// Gets the description of current object.
        /// </summary>
        public override string ToString()
        {
            return _id.ToString();
        }

        #region IEquatable<MovieId> Members

        /// <summary>
        /// Check if two object equal or not.
        /// </summary>
        public bool Equals(MovieId other)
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
        public static bool operator ==(MovieId lhs, MovieId rhs)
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
        public static bool operator !=(MovieId lhs, MovieId rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    }
}
