/*
 * Identifies a library asset by a GUID and also holds the media or effect object it stands for.
 * Instances come only from the internal NewID factories. The one-argument forms draw a fresh GUID,
 * and the two-argument forms reuse the GUID of an existing id for a new asset object. Equality,
 * hashing and ToString use the GUID alone.
 */
using System;
using SelleVan.Common;

namespace SelleVan.Assets.Interface
{
    public class AssetId : IEquatable<AssetId>
    {
        private Guid _id;
        /// <summary>
        /// Holds whichever asset NewID was given. MediaAsset and EffectAsset each cast it with as,
        /// so each gives null when the stored object is the other kind.
        /// </summary>
        private object _asset;

        private AssetId()
        {
            this._id = Guid.NewGuid();
        }

        private AssetId(Guid id)
        {
            this._id = id;
        }

        /// <summary>
        /// Media is checked first, so an object implementing both interfaces reports its media
        /// type; an id holding neither reports AssetType.None.
        /// </summary>
        public AssetType Type
        {
            get
            {
                if (this.MediaAsset != null)
                {
                    return this.MediaAsset.Type;
                }
                if (this.EffectAsset != null)
                {
                    return this.EffectAsset.Type;
                }
                return AssetType.None;
            }
        }
        public IMediaAsset MediaAsset
        {
            get { return this._asset as IMediaAsset; }
        }
        public IEffectAsset EffectAsset
        {
            get { return this._asset as IEffectAsset; }
        }

        internal static AssetId NewID(IMediaAsset asset)
        {
            return new AssetId() { _asset = asset };
        }

        internal static AssetId NewID(IEffectAsset asset)
        {
            return new AssetId() { _asset = asset };
        }

        /// <summary>
        /// The result equals copyFrom and shares its hash code even though it points at a different
        /// asset object. A null copyFrom throws a NullReferenceException.
        /// </summary>
        internal static AssetId NewID(IMediaAsset asset, AssetId copyFrom)
        {
            return new AssetId(copyFrom._id) { _asset = asset };
        }

        internal static AssetId NewID(IEffectAsset asset, AssetId copyFrom)
        {
            return new AssetId(copyFrom._id) { _asset = asset };
        }

        public override int GetHashCode()
        {
            return this._id.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return (obj is AssetId) && this.Equals((AssetId)obj);
        }
        public override string ToString()
        {
            return this._id.ToString();
        }

        public bool Equals(AssetId other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            if (this.GetType() != other.GetType())
            {
                return false;
            }

            return this._id == other._id;
        }
        /// <summary>
        /// Two null references compare equal; a null compared with a non-null gives false.
        /// </summary>
        public static bool operator ==(AssetId lhs, AssetId rhs)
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
        public static bool operator !=(AssetId lhs, AssetId rhs)
        {
            return !(lhs == rhs);
        }
    }
}
