/*
 * Identifies a library by a GUID drawn fresh on each NewID call, so every call gives a distinct
 * id; the private constructor leaves NewID as the only way to make one. Equality, hashing and
 * ToString use the GUID alone. The == and != operators treat two nulls as equal and one null as
 * unequal.
 */
using System;

namespace SelleVan.Assets.Interface
{
    public class LibraryId : System.IEquatable<LibraryId>
    {
        private Guid _id;

        private LibraryId()
        {
            this._id = Guid.NewGuid();
        }

        public static LibraryId NewID()
        {
            return new LibraryId();
        }

        public override int GetHashCode()
        {
            return this._id.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return (obj is LibraryId) && this.Equals((LibraryId)obj);
        }
        public override string ToString()
        {
            return this._id.ToString();
        }

        public bool Equals(LibraryId other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            // A subclass instance never equals a plain LibraryId, even when both hold the same
            // GUID.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            return this._id == other._id;
        }
        public static bool operator ==(LibraryId lhs, LibraryId rhs)
        {
            if (object.ReferenceEquals(lhs, rhs))
            {
                return true;
            }
            if (object.ReferenceEquals(lhs, null) || object.ReferenceEquals(rhs, null))
            {
                return false;
            }
            return lhs.Equals(rhs);
        }
        public static bool operator !=(LibraryId lhs, LibraryId rhs)
        {
            return !(lhs == rhs);
        }
    }
}
