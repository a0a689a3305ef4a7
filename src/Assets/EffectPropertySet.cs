using System;
using System.Collections.Generic;
using System.Globalization;

namespace SelleVan.Assets
{
    /// <summary>
    /// Property values of an effect, matched against the property set of a special effect to find
    /// which variant of the effect they are.
    /// </summary>
    public class EffectPropertySet
    {
        public enum PropertyTypes
        {
            PropertyEnum,
            PropertyPath
        }

        private Dictionary<int, KeyValuePair<PropertyTypes, object>> _properties = new Dictionary<int, KeyValuePair<PropertyTypes, object>>();

        public void AddProperty(int index, PropertyTypes type, object value)
        {
            _properties[index] = new KeyValuePair<PropertyTypes, object>(type, value);
        }

        /// <summary>
        /// Whether the property set holds each property added here with the same value: the same index
        /// of an enumeration, or the same path whatever its letter case.
        /// </summary>
        public bool IsMatch(Dictionary<int, object> propertySet)
        {
            if (propertySet == null || _properties.Count == 0)
            {
                return false;
            }

            foreach (KeyValuePair<int, KeyValuePair<PropertyTypes, object>> property in _properties)
            {
                object value;
                if (!propertySet.TryGetValue(property.Key, out value) || value == null || property.Value.Value == null)
                {
                    return false;
                }

                if (property.Value.Key == PropertyTypes.PropertyEnum)
                {
                    if (Convert.ToInt32(value, CultureInfo.InvariantCulture) != Convert.ToInt32(property.Value.Value, CultureInfo.InvariantCulture))
                    {
                        return false;
                    }
                }
                else if (string.Compare(Convert.ToString(value, CultureInfo.InvariantCulture),
                    Convert.ToString(property.Value.Value, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase) != 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
