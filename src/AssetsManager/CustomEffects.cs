/*
 * Loads one effect pack XML file into an EffectGroup: it opens the file, moves to the root element
 * and lets EffectGroup.ReadXml read that element's subtree.
 */
using System;
using System.Xml;
using SelleVan.Common;

namespace SelleVan.AssetsManager
{
  public class CustomEffects
  {

    #region 解析済み内容を返却

    public EffectGroup ReadEffectsFrom(string path)
    {
      EffectGroup group = null;
      XmlTextReader base_reader = null;
      try
      {
        base_reader = new XmlTextReader(path);
        // A null resolver stops the reader from fetching external resources that the file refers
        // to.
        base_reader.XmlResolver = null;

        group = new EffectGroup();

        if (base_reader.MoveToContent() == XmlNodeType.Element)
        {
          var subtree = base_reader.ReadSubtree();
          if (subtree != null)
          {
            group.ReadXml(subtree);
            subtree.Close();
          }
        }

        // If no root element is found, an empty EffectGroup is returned rather than null.
        return group;
      }
      catch (Exception ex)
      {
        // Any failure is traced and returned as null, which CustomEffectCreator.Done treats as a
        // pack to skip.
        NVTrace.ExceptionOutput(ex);
        return null;
      }
      finally
      {
        if (base_reader != null)
        {
          base_reader.Close();
        }
      }

    }

    #endregion

  }
}
