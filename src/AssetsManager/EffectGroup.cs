/*
 * Reads an effect pack description from XML into objects. EffectGroup reads the root element's
 * name and source URI, then hands each child element as its own subtree reader to MetaInfo or to a
 * CustomEffect, which in turn passes its Thumbnail, Properties and Category children to their
 * readers. MetaInfo keeps a static localizer through which effect names and category names are
 * translated, and CustomEffect looks up its category in the parent group's MetaInfo, so the
 * MetaInfo element must come before the Effect elements for either to apply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using SelleVan.Common;

namespace SelleVan.AssetsManager
{
  public sealed class MetaInfo : IXmlDeserializeble, IXmlNodeTree
  {
    /// <summary>
    /// Shared by all instances: it is reset at the start of each MetaInfo read and set when a
    /// LocalizationFile element is met, so it holds the localizer of the pack read most recently.
    /// </summary>
    private static NlotLocalizer _localizer;

    #region properties

    public IXmlNodeTree Parent { get; set; }

    public String Author { get; set; }

    public String Name { get; set; }

    public String Guid { get; set; }

    public String LocalizationFile { get; set; }

    public IList<String> Categories { get; set; }

    public Int32 PackId { get; set; }

    #endregion

    #region IXmlDeserializeble Members

    public void ReadXml(XmlReader reader)
    {
      if (null == reader)
      {
        return;
      }

      // Clearing it here keeps a previous pack's translations from being applied to this pack.
      _localizer = null;

      // The first Read moves onto the MetaInfo element itself; the loop then walks its
      // descendants.
      if (!reader.Read())
      {
        return;
      }

      while (reader.Read())
      {
        if (XmlNodeType.Element == reader.NodeType)
        {
          string tag = reader.Name;
          switch (tag)
          {
            case "Author":
              this.Author = reader.ReadElementContentAsString();
              break;
            case "Name":
              this.Name = reader.ReadElementContentAsString();
              break;
            case "GUID":
              this.Guid = reader.ReadElementContentAsString();
              break;
            case "LocalizationFile":
              // The file name is resolved against the folder of the XML file, which is found from
              // the reader's base URI.
              this.LocalizationFile = Path.Combine(
                  Path.GetDirectoryName((new Uri(reader.BaseURI)).LocalPath),
                  reader.ReadElementContentAsString());
              _localizer = new NlotLocalizer();
              _localizer.LocalizationFile = this.LocalizationFile;
              _localizer.CurrentUICulture = LicenseHelper.Language;
              break;
            case "PackID":
              // Parsed with the invariant culture; text that is not an integer throws
              // FormatException.
              this.PackId = int.Parse(reader.ReadElementContentAsString(),
                  NumberStyles.Integer,
                  CultureInfo.InvariantCulture);
              break;
            case "Category":
              // Categories are translated only if the LocalizationFile element came earlier in the
              // pack.
              string content = GetLocalizeString(reader.ReadElementContentAsString());
              if (this.Categories == null)
              {
                this.Categories = new List<String>();
              }
              this.Categories.Add(content);
              break;
          }
        }
      }
    }

    #endregion

    public static String GetLocalizeString(string input)
    {
      // Without a localizer, the input comes back unchanged.
      return _localizer == null ? input : _localizer.GetLocalText(input);
    }
  }

  public sealed class EffectThumbnail : IXmlDeserializeble, IXmlNodeTree
  {

    #region property

    public IXmlNodeTree Parent { get; set; }
    public String Uri { get; private set; }

    #endregion

    #region IXmlDeserializeble Members

    public void ReadXml(XmlReader reader)
    {
      if (reader == null || !reader.Read())
      {
        return;
      }
      // Example: a uri of thumb\a.png in a file under C:\packs\fx gives C:\packs\fx\thumb\a.png.
      String attr = reader.GetAttribute("uri");
      this.Uri = GetFilePath(reader.BaseURI, attr);
    }

    #endregion

    private String GetFilePath(String basePath, String relativePath)
    {
      return Path.Combine(Path.GetDirectoryName((new Uri(basePath)).LocalPath),
          relativePath);
    }
  }

  public sealed class EffectProperty : IXmlDeserializeble, IXmlNodeTree
  {
    #region property

    public IXmlNodeTree Parent { get; set; }

    #region XMLファイルからPropertiesのAttribute取得下限

    public String Index { get; private set; }
    public String Type { get; private set; }
    public String Content { get; private set; }

    #endregion

    #endregion

    #region IXmlDeserializeble Members

    public void ReadXml(XmlReader reader)
    {
      if (reader == null || !reader.Read())
      {
        return;
      }
      // The attributes are read while the reader is still on the element, before ReadElementString
      // consumes it and moves past its end tag.
      this.Index = reader.GetAttribute("index");
      this.Type = reader.GetAttribute("type");
      this.Content = reader.ReadElementString();
    }

    #endregion
  }

  public sealed class CustomEffectPropertySet : List<EffectProperty>, IXmlDeserializeble, IXmlNodeTree
  {
    public IXmlNodeTree Parent { get; set; }

    public void ReadXml(XmlReader reader)
    {
      if (reader == null || !reader.Read())
      {
        return;
      }

      while (reader.Read())
      {
        if (XmlNodeType.Element == reader.NodeType)
        {
          var subtree = reader.ReadSubtree();
          if (subtree != null)
          {
            // The outer reader stays on the child element until the subtree is closed, so its Name
            // still gives the child's tag here.
            switch (reader.Name)
            {
              case "Property":
                var property = new EffectProperty();
                property.ReadXml(subtree);
                this.Add(property);
                break;
            }
            // Closing the subtree moves the outer reader to the end of the child element, so the
            // loop goes on with the next sibling.
            subtree.Close();
          }
        }
      }
    }
  }

  public sealed class CustomEffect : IXmlDeserializeble, IXmlNodeTree
  {
    #region property

    public IXmlNodeTree Parent { get; set; }

    #region 読み込み

    //effectのname
    public String Name { get; private set; }

    //effectのguid
    public Guid Guid { get; private set; }

    //検索用
    public String SubId { get; private set; }

    //effectのthumbnail
    public EffectThumbnail Thumbnail { get; private set; }

    //effectの属性一覧
    public CustomEffectPropertySet Properties { get; private set; }

    //effectのcategory
    public String Category { get; private set; }

    #endregion

    #endregion

    #region IXmlDeserializeble Members

    public void ReadXml(XmlReader reader)
    {
      if (reader != null && reader.Read())
      {
        // When a textid attribute is present, the name attribute is not read and Name stays null.
        if (string.IsNullOrEmpty(reader.GetAttribute("textid")))
        {
          this.Name = reader.GetAttribute("name");
          this.Name = MetaInfo.GetLocalizeString(this.Name);
        }
        // A missing or malformed guid attribute makes the Guid constructor throw.
        this.Guid = new Guid(reader.GetAttribute("guid"));
        this.SubId = reader.GetAttribute("subid");
        while (reader.Read())
        {
          if (XmlNodeType.Element == reader.NodeType)
          {
            var subtree = reader.ReadSubtree();
            if (subtree != null)
            {
              switch (reader.Name)
              {
                case "Thumbnail":
                  this.Thumbnail = new EffectThumbnail();
                  this.Thumbnail.ReadXml(subtree);
                  break;
                case "Properties":
                  this.Properties = new CustomEffectPropertySet();
                  this.Properties.ReadXml(subtree);
                  break;
                case "Category":
                  if (subtree.Read())
                  {
                    // The index attribute counts from one: index 1 picks the first category of the
                    // pack's MetaInfo.
                    int index = Int32.Parse(subtree.GetAttribute("index"), CultureInfo.InvariantCulture);
                    // Parent has to be set before ReadXml, as EffectGroup does; otherwise no
                    // category is assigned.
                    EffectGroup group = this.Parent as EffectGroup;
                    if (group != null &&
                        group.MetaInfo != null)
                    {

                      MetaInfo mInfo = group.MetaInfo;
                      if (mInfo.Categories != null)
                      {
                        this.Category = mInfo.Categories[index - 1];
                      }
                    }
                  }
                  break;
              }
              subtree.Close();
            }
          }
        }
      }
    }

    #endregion
  }

  public sealed class EffectGroup : IXmlDeserializeble, IXmlNodeTree
  {

    #region property

    public IXmlNodeTree Parent { get; set; }

    #region 読み込み

    //Pack-nameを格納
    public String Name { get; private set; }

    //グループファイルのディレクトリ位置
    public String SourceUri { get; private set; }

    //Pack-metainfoを格納
    public MetaInfo MetaInfo { get; private set; }

    //Effectを格納
    public IList<CustomEffect> CustomEffects { get; private set; }

    #endregion

    #endregion

    #region IXmlDeserializeble Members

    public void ReadXml(XmlReader reader)
    {
      if (reader != null && reader.Read())
      {
        this.Name = reader.GetAttribute("name");
        this.SourceUri = reader.BaseURI;
        // Once the root element has been read, the list exists even when the pack has no Effect
        // elements, so it is empty rather than null.
        this.CustomEffects = new List<CustomEffect>();
        while (reader.Read())
        {
          if (reader.NodeType == XmlNodeType.Element)
          {
            var subtree = reader.ReadSubtree();
            if (subtree != null)
            {
              string tag = reader.Name;
              switch (tag)
              {
                case "MetaInfo":
                  this.MetaInfo = new MetaInfo();
                  this.MetaInfo.ReadXml(subtree);
                  break;
                case "Effect":
                  var effect = new CustomEffect();
                  // Parent is set before reading so that the effect can find this group's MetaInfo
                  // for its category.
                  effect.Parent = this;
                  effect.ReadXml(subtree);
                  this.CustomEffects.Add(effect);
                  break;
              }
              subtree.Close();
            }
          }
        }
      }
    }

    #endregion
  }
}
