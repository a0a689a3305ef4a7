/*
 * Finds the sub id of a special effect variant from an engine effect's static properties.
 * Pan-and-zoom effects are matched by an enumeration property's index, and mask crossfade
 * transitions by a file path property; anything else gives -1. Each property is tried alone,
 * wrapped in a one-property EffectPropertySet and looked up through CategoryManager.
 */
using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace SelleVan.Assets
{
    #region MediaAsset
    public class MediaAsset
    {
    }

    #endregion

    #region SubIdProvider
    internal class SubIdProvider
    {
        public static int GetSubIdFromNETLEffect(NEE.INeTimelineEffectBase neEffectBase)
        {
            // -1 is the result when no variant matches, the effect is not one of the two handled
            // kinds, or a step throws.
            int subId = -1;

            Guid effectGuid = neEffectBase.GUID;
            if (neEffectBase is NEE.INeTimelineEffect)
            {
                // Both tests must hold, so only the pan-and-zoom guid, and only while it counts as
                // a capsule effect, reaches the property search.
                if ((SelleVan.AssetsManager.EffectGuids.IsCapsuleEffect(effectGuid)
                    ) &&
                    (SelleVan.AssetsManager.EffectGuids.PanAndZoomLinearEffect == effectGuid))
                {
                    try
                    {
                        NFX.IFXStaticPropertySet staticPropertySet = (NFX.IFXStaticPropertySet)neEffectBase.PropertyConfig.StaticPropertySet;

                        // The first index whose enumeration value matches a special effect returns
                        // that sub id at once, so later properties are not looked at.
                        for (uint i = 0; i < staticPropertySet.PropertyCount; i++)
                        {
                            // Every static property is cast as an enumeration; a cast that throws
                            // ends the search in the catch below, leaving -1.
                            NFX.IFXPropertyEnum propertyEnum =
                                (NFX.IFXPropertyEnum)staticPropertySet.GetProperty(i);

                            EffectPropertySet propertySet = new EffectPropertySet();

                            propertySet.AddProperty((int)i, EffectPropertySet.PropertyTypes.PropertyEnum, propertyEnum.Index);

                            SelleVan.AssetsManager.SpecialEffect spcEffect =
                                SelleVan.AssetsManager.CategoryManager.Instance.GetSpecialEffectByValue(effectGuid, propertySet) as SelleVan.AssetsManager.SpecialEffect;

                            if (spcEffect != null)
                            {
                                subId = spcEffect.SubId;
                                return subId;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else if (neEffectBase is NEE.INeTimelineTransition)
            {
                if ((SelleVan.AssetsManager.EffectGuids.IsCapsuleEffect(effectGuid)
                    ) &&
                    (SelleVan.AssetsManager.EffectGuids.MaskCrossfadeEffect == effectGuid))
                {
                    try
                    {
                        NFX.IFXStaticPropertySet staticPropertySet = (NFX.IFXStaticPropertySet)neEffectBase.PropertyConfig.StaticPropertySet;

                        // Unlike the effect branch, this loop does not stop on a match: a later
                        // matching path property overwrites subId, so the last match wins.
                        for (uint i = 0; i < staticPropertySet.PropertyCount; i++)
                        {
                            NFX.IFXProperty property = staticPropertySet.GetProperty(i);
                            // Only file path properties are compared, and a path matches
                            // regardless of letter case.
                            if (property.PropertyType == NFX.FXPropertyType.FXFilePath)
                            {
                                NFX.IFXPropertyFrame propertyFrame =
                                    (NFX.IFXPropertyFrame)property;

                                EffectPropertySet propertySet = new EffectPropertySet();

                                propertySet.AddProperty((int)i, EffectPropertySet.PropertyTypes.PropertyPath, propertyFrame.FilePath);

                                SelleVan.AssetsManager.SpecialEffect spcEffect =
                                    SelleVan.AssetsManager.CategoryManager.Instance.GetSpecialEffectByValue(effectGuid, propertySet) as SelleVan.AssetsManager.SpecialEffect;

                                if (spcEffect != null)
                                {
                                    subId = spcEffect.SubId;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Also reached after a swallowed exception in the transition branch, returning
            // whatever sub id was found before it.
            return subId;
        }
    }
    #endregion
}
