/*
 * Builds an EffectAsset for each effect the scan reports and keeps at most one per ID in
 * AssetList. New starts an asset, SetMetadata fills in its name, categories, thumbnail and hidden
 * flag, SetEnabled sets CanUse, and Done adds the asset unless one with the same ID is already
 * listed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SelleVan.Assets.Interface;

namespace SelleVan.AssetsManager
{
  internal sealed class EffectAssetCreator : AcmeMetadataSinkBase
  {
    private IList<Asset> _assetList = new List<Asset>();
    private EffectAsset _currentAsset = null;

    #region override properties

    public override IList<Asset> AssetList
    {
      get
      {
        return _assetList;
      }
    }

    #endregion

    #region override methods

    public override void SetMetadata(string identify, object value)
    {
      // Items skipped in New, such as pan and zoom, leave no current asset, so their metadata is
      // ignored.
      if (_currentAsset == null)
      {
        return;
      }
      if (AcmeMetadataSinkBase.IdentifyMatch(identify, "Category"))
      {
        _currentAsset.CategoryName = Convert.ToString(value, CultureInfo.CurrentCulture);
      }
      else if (AcmeMetadataSinkBase.IdentifyMatch(identify, "Name"))
      {
        _currentAsset.Name = Convert.ToString(value, CultureInfo.CurrentCulture);
      }
      else if (AcmeMetadataSinkBase.IdentifyMatch(identify, "ThumbnailFile"))
      {
        string _tp = Convert.ToString(value, CultureInfo.CurrentCulture);
        _currentAsset.ThumbnailSource = new FrameSource(_tp);
      }
      else if (AcmeMetadataSinkBase.IdentifyMatch(identify, "TopCategory"))
      {
        _currentAsset.TopCategoryName = Convert.ToString(value, CultureInfo.CurrentCulture);
      }
      else if (AcmeMetadataSinkBase.IdentifyMatch(identify, "CategoryIsHidden"))
      {
        _currentAsset.CategoryIsHidden = Convert.ToBoolean(value, CultureInfo.CurrentCulture);
      }
    }

    public override void New(Guid guid)
    {
      // Cleared first, so a skipped item cannot fill in or re-save the previous asset.
      _currentAsset = null;

      // Pan and zoom content gives no asset.
      if (EffectGuids.IsContentPanAndZoom(guid))
        return;

      // Name metadata later overwrites the constructor name, and MediaType is the sink's own
      // property, set before the scan.
      _currentAsset = new EffectAsset("Dummy", MediaType, guid);
      _currentAsset.CategoryIsHidden = false;
    }

    public override bool Done()
    {
      SaveCurrentAsset();

      return true;
    }

    public override void SetEnabled(bool enabled)
    {
      if (_currentAsset != null)
      {
        _currentAsset.CanUse = enabled;
      }
    }

    #endregion

    #region member method

    #region XMLファイルから末端属性のEffectをMultimediaListへ代入             

    private void SaveCurrentAsset()
    {
      if (_currentAsset != null)
      {
        foreach (var item in _assetList)
        {
          // The first asset with a given ID wins. An item reported in both license passes
          // therefore keeps the CanUse value from the first pass, which is true.
          if ((item as EffectAsset).ID == _currentAsset.ID)
          {
            return;
          }
        }
        _assetList.Add(_currentAsset);
      }
    }

    #endregion

    #endregion
  }
}
