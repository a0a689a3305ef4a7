/*
 * Turns graphic items from an ACME scan into GraphicsAsset entries, keeping only PNG pictures. The
 * constructor presets the graphic object category and image media type, so the scan asks for
 * graphics content. New starts an empty asset and resets the aspect ratio. The AbsolutePath
 * metadata replaces that asset with one built from a PNG file, or with null for any other picture.
 * Later metadata fills in the name, group, thumbnail, type and package, and Done adds whatever
 * asset is current.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelleVan.Assets.Interface;
using SelleVan.Common;

namespace SelleVan.AssetsManager
{
  internal class GraphicAssetCreator : AcmeMetadataSinkBase
  {
    #region member variable

    private IList<Asset> _assetList = new List<Asset>();
    private GraphicsAsset _currentAsset;
    /// <summary>
    /// Holds the aspect ratio sent by ParseVariant, which arrives before the item's own metadata,
    /// until AbsolutePath builds the asset.
    /// </summary>
    private AspectRatio _currentAspect;

    #endregion

    public GraphicAssetCreator()
      : base()
    {
      CategoryType = AssetsManager.CategoryType.GraphicObject;
      MediaType = MediaTypes.Image;
    }

    #region overrides

    public override IList<Asset> AssetList
    {
      get
      {
        return _assetList;
      }
    }

    public override void SetMetadata(string identify, object value)
    {
      // A picture that isn't a PNG gives no asset (CreateAssetByPNGPictureFile); its metadata is skipped.
      if (_currentAsset == null)
      {
        return;
      }
      if (AcmeMetadataSinkBase.IdentifyMatch(identify, VariantKeys.AspectRatio))
      {
        // The value must be a boxed AspectRatio, as ParseResolution sends, or the cast fails.
        AspectRatio aspectRatio = (AspectRatio)value;

        if (
            aspectRatio == AspectRatio.Fit_4x3
            )
        {
          _currentAspect = AspectRatio.Fit_4x3;
          return;
        }
        if (
            aspectRatio == AspectRatio.Fit_16x9
          )
        {
          _currentAspect = AspectRatio.Fit_16x9;
          return;
        }

        // Fullscreen and Undefined both end up as Undefined; only 4:3 and 16:9 are kept.
        _currentAspect = AspectRatio.Undefined;
      }
      else if (AcmeMetadataSinkBase.IdentifyMatch(identify, "AbsolutePath"))
      {
        string path = Convert.ToString(value, CultureInfo.InvariantCulture);
        // If the path does not give a PictureFile, the empty asset from New stays current and Done
        // still saves it.
        PictureFile pf = MediaAssetManager.Instant.TryGetMediaAsset(path, false) as PictureFile;
        if (pf != null)
        {
          _currentAsset = CreateAssetByPNGPictureFile(pf);
          if (_currentAsset != null)
          {
            // Overrides the 16:9 set by CreateAssetByPNGPictureFile. An AspectRatio that arrives
            // after this point changes only _currentAspect, not the asset.
            _currentAsset.AspectRatio = _currentAspect;
          }
        }
      }
      else if (AcmeMetadataSinkBase.IdentifyMatch(identify, "ThumbnailFile"))
      {
        FrameSource fs = new FrameSource(Convert.ToString(value, CultureInfo.InvariantCulture));
        _currentAsset.ThumbnailSource = fs;
      }
      else if (AcmeMetadataSinkBase.IdentifyMatch(identify, "GraphicObjectType"))
      {
        string gotype = Convert.ToString(value, CultureInfo.InvariantCulture);
        _currentAsset.GraphicTypeName = gotype;
      }
      else if (IdentifyMatch(identify, "Name"))
      {
        string name = Convert.ToString(value, CultureInfo.InvariantCulture);
        _currentAsset.Name = name;
      }
      else if (IdentifyMatch(identify, "Category"))
      {
        string category = Convert.ToString(value, CultureInfo.InvariantCulture);
        _currentAsset.GroupName = category;
      }
      else if (IdentifyMatch(identify, "PackageAffiliation"))
      {
        int packageAffiliation = (int)Convert.ToInt32(value, CultureInfo.InvariantCulture);
        _currentAsset.PackageAffiliation = packageAffiliation;
      }
    }

    public override void New(Guid guid)
    {
      //Create a empty Asset, and fill it later
      _currentAsset = new GraphicsAsset(String.Empty);
      _currentAspect = AspectRatio.Undefined;
    }
    #endregion

    #region member methods

    private void SaveCurrentAsset()
    {
      if (_currentAsset == null)
      {
        return;
      }
      _assetList.Add(_currentAsset);
      // Clearing the asset makes a later SetEnabled for this item do nothing. There is no ID check
      // here, so an item reported twice is added twice.
      _currentAsset = null;
    }
    #endregion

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

    /// <summary>
    /// Creates a PNG GraphicsAsset from a PictureFile.
    /// </summary>
    /// <param name="picture">PictureFile</param>
    /// <returns>new GraphicsAsset based on the PictureFile.
    /// If the picture is not a PNG, it will return null, this must be checked by the caller
    /// before using the returned GraphicsAsset.</returns>
    private static GraphicsAsset CreateAssetByPNGPictureFile(PictureFile picture)
    {
      // Only a non-null PNG picture yields an asset, and its checksum is computed from the file at
      // FullName.
      if (picture != null && picture.MimeType.IsPng)
      {
        GraphicsAsset itMaybe = new GraphicsAsset(picture.FullName, picture.ThumbnailSource);
        itMaybe.CheckSum = AssetHelper.GetFileAssetCheckSum(picture.FullName, false);
        itMaybe.Width = picture.Width;
        itMaybe.Height = picture.Height;
        itMaybe.AspectRatio = AspectRatio.Fit_16x9;
        itMaybe.StreamFormat = picture.ImageFormat.StreamFormat;
        itMaybe.ColorDepth = picture.ImageFormat.ColorDepth;
        return itMaybe;
      }
      return null;
    }
  }
}
