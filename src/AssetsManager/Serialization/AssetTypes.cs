/*
 * Shapes media data for XmlSerializer. A Group, written as the MediaData root, holds MediaFile
 * assets, with AudioFile declared as a known derived type, and stores its media type as an
 * attribute. A MediaFile can carry sub-clips bounded by Start and Stop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace SelleVan.AssetsManager.Serialization
{
    [XmlRoot("MediaData", IsNullable = false)]
    [XmlInclude(typeof(MediaFile))]
    [XmlInclude(typeof(AudioFile))]
    public class Group
    {
        /// <summary>
        /// Name is never written to or read from the XML.
        /// </summary>
        [XmlIgnore]
        public string Name;

        public List<MediaFile> Assets;

        [XmlAttribute]
        public MediaTypes Type;
    }

    public class MediaFile:Asset
    {
        public string FullName;
        public string CheckSum;
        [DefaultValue(false)]
        public bool IsSampleFile;
        public List<SubClip> SubClips;

        public SubClip InnerClip;
        public DateTime ImportTime;
    }


    public class SubClip : Asset
    {
        [DefaultValue(0)]
        public long Start;
        public long Stop;
    }

}
