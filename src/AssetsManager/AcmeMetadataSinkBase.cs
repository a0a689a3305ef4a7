/*
 * Gives IAcmeMetadataSink implementations a common base. It stores the category, media type and
 * format that OpenAcme reads to choose content types and filters, and leaves item handling to
 * subclasses. Item members a subclass does not override throw NotImplementedException, except
 * SetEnabled, which ignores its value.
 */
using System;
using System.Collections.Generic;
using SelleVan.Common;

namespace SelleVan.AssetsManager
{
  internal abstract class AcmeMetadataSinkBase : IAcmeMetadataSink
  {
    #region member variable

    private CategoryType _categoryType;
    private MediaTypes _mediaType;
    private AssetFormat _assetFormat;

    #endregion

    #region IAcmeMetadataSink Members

    public virtual IList<Asset> AssetList
    {
      get { throw new NotImplementedException("No Asset created."); }
    }

    public virtual CategoryType CategoryType
    {
      get { return _categoryType; }
      set { _categoryType = value; }
    }

    public virtual MediaTypes MediaType
    {
      get { return _mediaType; }
      set { _mediaType = value; }
    }

    public virtual AssetFormat Format
    {
      get { return _assetFormat; }
      set { _assetFormat = value; }
    }

    public virtual void SetMetadata(string identify, object value)
    {
      throw new NotImplementedException();
    }

    public virtual void New(Guid guid)
    {
      throw new NotImplementedException();
    }

    public virtual bool Done()
    {
      throw new NotImplementedException();
    }

    public virtual void SetEnabled(bool enabled)
    {

    }
    #endregion

    #region Parse methods

    /// <summary>
    /// The match is ordinal and case-insensitive, so "name" matches "Name".
    /// </summary>
    protected static bool IdentifyMatch(string a, string b)
    {
      return String.Compare(a, b, StringComparison.OrdinalIgnoreCase) == 0;
    }

    #endregion
  }
}
