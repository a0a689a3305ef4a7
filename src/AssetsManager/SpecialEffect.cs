using System;
using System.Collections.Generic;



using SelleVan.Assets.Interface;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Represents a special effect asset
    /// </summary>
    public class SpecialEffect : EffectAsset, IFavorite
    {
        private int _subId;  //effect sub id, this is useful for those effects which have multiple variant, like sampling special effect
        private Dictionary<int, object> _propertySet;

        /// <summary>
        /// SubId, for those special effect with multiple variants, the subID is extended
        /// </summary>
        public int SubId
        {
            get { return _subId; }
        }

        /// <summary>
        /// PropertySet, property of this special effect
        /// </summary>
        public Dictionary<int, object> PropertySet
        {
            get { return _propertySet; }
            internal set
            {
                _propertySet = value;
            }
        }

        public static AudioFadeType GetAudioFadeType(SpecialEffect effect)
        {
            if (effect == null)
            {
                return AudioFadeType.None;
            }

            if (effect.ID == EffectGuids.CrossfadeEffect && effect.SubId == 1)
            {
                return AudioFadeType.FadeIn;
            }
            else if (effect.ID == EffectGuids.CrossfadeEffect && effect.SubId == 2)
            {
                return AudioFadeType.FadeOut;
            }
            else if (effect.ID == EffectGuids.CrossfadeEffect && effect.SubId == 3)
            {
                return AudioFadeType.FadeInAndFadeOut;
            }
            else if (effect.ID == EffectGuids.CrossfadeEffect)
            {
                return AudioFadeType.CrossFade;
            }
            else
            {
                return AudioFadeType.None;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SpecialEffect(string name, MediaTypes type, Guid id, int subId, bool canUse, bool canShow)
            : base(name, type, id, canUse, canShow)
        {
            _subId = subId;
        }

        /// <summary>
        /// Clone operation
        /// </summary>
        public SpecialEffect(SpecialEffect specialEffect)
            :base(specialEffect)
        {
            if (specialEffect == null)
            {
                throw new ArgumentNullException("specialEffect");
            }

            _subId = specialEffect._subId;
            _propertySet = specialEffect._propertySet == null ? null : new Dictionary<int, object>(specialEffect._propertySet);
        }

        /// <summary>
        /// Make a clone of the special effect
        /// </summary>
        public override object Clone()
        {
            return new SpecialEffect(this);
        }

        public override FavoriteData GetDataForSave()
        {
            FavoriteData favoriteData = new FavoriteData();

            // Type
            favoriteData.Type = GetFavoriteType();

            // MarkIn, MarkOut
            favoriteData.MarkIn = -1;
            favoriteData.MarkOut = -1;

            // IsInnerClip
            favoriteData.IsSubClip = false;

            // ID
            favoriteData.ID = this.ID.ToString() + "_" + _subId.ToString();

            return favoriteData;
        }
    }
}
