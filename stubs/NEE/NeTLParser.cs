// Stand-in for the NEE timeline XML parser (NeTLParserClass): writes the object tree to XML and reads it back; also writes the movie-theme package file.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;
using System.Xml;
using System.Xml.Linq;

namespace NEE
{
    public class NeTLParserClass : INeTLParser
    {
        public void Timeline2XMLFile(NeTimeline timeline, string fileName)
        {
            new XDocument(new XDeclaration("1.0", "utf-8", null), WriteTimeline(timeline)).Save(fileName);
        }

        public string Timeline2XMLString(NeTimeline timeline)
        {
            return WriteTimeline(timeline).ToString(SaveOptions.DisableFormatting);
        }

        public void XMLFile2Timeline(NeTimeline timeline, string fileName)
        {
            ReadTimeline(timeline, () => XDocument.Load(fileName).Root);
        }

        public void XMLString2Timeline(NeTimeline timeline, string xml)
        {
            ReadTimeline(timeline, () => XDocument.Parse(xml).Root);
        }

        public void XMLStream2Timeline(NeTimeline timeline, IStream stream)
        {
            ReadTimeline(timeline, () =>
            {
                STATSTG stat;
                stream.Stat(out stat, 1);
                byte[] data = new byte[stat.cbSize];
                stream.Read(data, data.Length, IntPtr.Zero);
                return XDocument.Load(new MemoryStream(data)).Root;
            });
        }

        /// <summary>
        /// Writes folder\themeName.nmwt2: the theme's meta information (with the 16:9 thumbnail that
        /// is saved beside it) followed by the timeline.
        /// </summary>
        public void Timeline2MovieThemeFile(NeTimeline timeline, string folder, string themeName, string categoryName,
            string description, double introDuration, double outroDuration, uint packageId)
        {
            TLVideoFormat video = new TLVideoFormat();
            for (int i = 0; i < timeline.GroupsCount; i++)
            {
                if (timeline.GetGroup(i).Type == TLGroupType.TLGroupVideo)
                {
                    video = timeline.GetGroup(i).OutputFormat.VideoFormat;
                }
            }

            XElement metaInfo = new XElement("MetaInfo",
                new XElement("Name", themeName),
                new XElement("Category", categoryName),
                new XElement("GUID", Guid.NewGuid().ToString("B")),
                new XElement("ThumbnailFile", themeName + "_thumbnail_16_9.png"),
                new XElement("Variant", new XAttribute("type", "Resolution"),
                    string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", video.Width, video.Height, RatioText(video))),
                new XElement("PackageAffiliation", packageId),
                new XElement("IntroDuration", Text(introDuration)),
                new XElement("OutroDuration", Text(outroDuration)));
            if (!string.IsNullOrEmpty(description))
            {
                metaInfo.Add(new XElement("Description", description));
            }

            new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XElement("MovieTheme", metaInfo, WriteTimeline(timeline))).Save(Path.Combine(folder, themeName + ".nmwt2"));
        }

        private static string RatioText(TLVideoFormat video)
        {
            switch (video.AspectRatio)
            {
                case TLAspectRatio.TLAspectRatio16x9:
                case TLAspectRatio.TLAspectRatio16x9_0verScan:
                    return "16:9";
                case TLAspectRatio.TLAspectRatio9x16:
                    return "9:16";
                case TLAspectRatio.TLAspectRatio4x3:
                case TLAspectRatio.TLAspectRatio4x3_OverScan:
                    return "4:3";
                case TLAspectRatio.TLAspectRatio2x1:
                    return "2:1";
                default:
                    return video.Width + ":" + video.Height;
            }
        }

        #region Writing

        private static XElement WriteTimeline(NeTimeline timeline)
        {
            XElement element = new XElement("NeTimeline");
            WriteData(element, timeline);
            for (int i = 0; i < timeline.GroupsCount; i++)
            {
                element.Add(WriteGroup(timeline.GetGroup(i)));
            }
            return element;
        }

        private static XElement WriteGroup(INeTimelineGroup group)
        {
            TLOutputFormat format = group.OutputFormat;
            XElement element = new XElement("Group", new XAttribute("Type", (int)group.Type),
                new XElement("OutputFormat", new XAttribute("Type", (int)format.Type),
                    new XElement("Video",
                        new XAttribute("Width", format.VideoFormat.Width),
                        new XAttribute("Height", format.VideoFormat.Height),
                        new XAttribute("AspectRatio", (int)format.VideoFormat.AspectRatio),
                        new XAttribute("Color", (int)format.VideoFormat.Color),
                        new XAttribute("FrameDuration", format.VideoFormat.FrameDuration),
                        new XAttribute("PreviewQuality", (int)format.VideoFormat.PreviewQuality)),
                    new XElement("Audio",
                        new XAttribute("Channels", (int)format.AudioFormat.Channels),
                        new XAttribute("BitsPerSample", format.AudioFormat.BitsPerSample),
                        new XAttribute("SamplesPerSecond", format.AudioFormat.SamplesPerSecond))));
            WriteComposition(element, group);
            return element;
        }

        private static void WriteComposition(XElement element, INeTimelineComposition composition)
        {
            element.Add(new XAttribute("Visible", composition.IsVisible));
            WriteData(element, composition);
            WriteEffects(element, composition as INeEffectable);
            for (int i = 0; i < composition.VTracksCount; i++)
            {
                INeTimelineVTrack vtrack = composition.GetVTrack(i);
                if (vtrack is INeTimelineComposition)
                {
                    XElement child = new XElement("Composition");
                    WriteComposition(child, (INeTimelineComposition)vtrack);
                    element.Add(child);
                }
                else if (vtrack is INeTimelineTrack)
                {
                    element.Add(WriteTrack((INeTimelineTrack)vtrack));
                }
            }
        }

        private static XElement WriteTrack(INeTimelineTrack track)
        {
            XElement element = new XElement("Track", new XAttribute("Visible", track.IsVisible), new XAttribute("Mixable", track.IsMixable));
            WriteData(element, track);
            WriteEffects(element, track as INeEffectable);
            WriteTransitions(element, track as INeTransitionable);
            for (int i = 0; i < track.SourcesCount; i++)
            {
                element.Add(WriteSource(track.GetSource(i)));
            }
            return element;
        }

        private static XElement WriteSource(NeTimelineSource source)
        {
            XElement element = new XElement("Source", new XAttribute("StreamIndex", source.StreamIndex));
            if (source.MediaName != null)
            {
                element.Add(new XAttribute("MediaName", source.MediaName));
            }
            WriteSpan(element, "", source.TimelineTime);
            WriteSpan(element, "Media", source.MediaTime);
            WriteData(element, source);
            WriteEffects(element, source);
            WriteTransitions(element, source);

            if (source.Content is INeTextContent)
            {
                INeTextContent text = (INeTextContent)source.Content;
                XElement content = new XElement("TextContent", new XAttribute("TextEffectGUID", text.TextEffectGUID));
                AddText(content, "Description", text.Description);
                AddText(content, "Background", text.Background);
                AddConfig(content, text.TextPropertyConfig);
                element.Add(content);
            }
            else if (source.Content is INeSceneContent)
            {
                INeSceneContent scene = (INeSceneContent)source.Content;
                XElement content = new XElement("SceneContent", new XAttribute("EmbeddedAssetsEffectGUID", scene.EmbeddedAssetsEffectGUID));
                AddText(content, "Description", scene.Description);
                AddText(content, "SceneTemplate", scene.SceneTemplate);
                WriteSpan(content, "Media", scene.MediaTime);
                AddConfig(content, scene.EmbeddedAssetsEffectPropertyConfig);
                element.Add(content);
            }
            else if (source.Content is INeTimelineGroupContent)
            {
                INeTimelineGroupContent group = (INeTimelineGroupContent)source.Content;
                XElement content = new XElement("GroupContent");
                WriteSpan(content, "Media", group.MediaTime);
                if (group.TimelineGroup != null)
                {
                    content.Add(WriteGroup(group.TimelineGroup));
                }
                element.Add(content);
            }
            return element;
        }

        private static void WriteEffects(XElement element, INeEffectable effectable)
        {
            for (int i = 0; effectable != null && i < effectable.EffectsCount; i++)
            {
                NeTimelineEffect effect = effectable.GetEffect(i);
                element.Add(WriteEffectBase("Effect", effect, new XAttribute("Priority", effect.Priority)));
            }
        }

        private static void WriteTransitions(XElement element, INeTransitionable transitionable)
        {
            for (int i = 0; transitionable != null && i < transitionable.TransitionsCount; i++)
            {
                NeTimelineTransition transition = transitionable.GetTransition(i);
                element.Add(WriteEffectBase("Transition", transition, new XAttribute("Reverted", transition.IsReverted)));
            }
        }

        private static XElement WriteEffectBase(string name, INeTimelineEffectBase effect, XAttribute attribute)
        {
            XElement element = new XElement(name, new XAttribute("GUID", effect.GUID), attribute);
            WriteSpan(element, "", effect.TimelineTime);
            WriteData(element, effect);
            AddConfig(element, effect.PropertyConfig);
            return element;
        }

        private static void WriteSpan(XElement element, string prefix, REFERENCE_TIME_SPAN span)
        {
            element.Add(new XAttribute(prefix + "Start", span.StartTime), new XAttribute(prefix + "Stop", span.StopTime));
        }

        private static void AddText(XElement element, string name, string value)
        {
            if (value != null)
            {
                element.Add(new XAttribute(name, value));
            }
        }

        private static void AddConfig(XElement element, NFX.IFXPropertyConfig config)
        {
            if (config != null)
            {
                element.Add(NFX.FXPropertyConfigClass.ToXml(config));
            }
        }

        /// <summary>
        /// Custom data of simple values (numbers, text, flags, enums as their number, Guids);
        /// objects of the caller's own live only in memory.
        /// </summary>
        private static void WriteData(XElement element, object node)
        {
            NeTimelineNode timelineNode = node as NeTimelineNode;
            if (timelineNode == null)
            {
                return;
            }

            foreach (var data in timelineNode.CustomData)
            {
                object value = data.Value;
                TypeCode typeCode = Convert.GetTypeCode(value);
                string text;
                if (value is Guid)
                {
                    text = value.ToString();
                }
                else if (typeCode == TypeCode.Empty)
                {
                    text = string.Empty;
                }
                else if (typeCode != TypeCode.Object && typeCode != TypeCode.DBNull)
                {
                    text = Text(Convert.ChangeType(value, typeCode, CultureInfo.InvariantCulture));
                }
                else
                {
                    continue;
                }
                element.Add(new XElement("Data", new XAttribute("Id", data.Key),
                    new XAttribute("Type", value is Guid ? "Guid" : typeCode.ToString()), new XAttribute("Value", text)));
            }
        }

        private static string Text(object value)
        {
            if (value is double || value is float)
            {
                return ((IFormattable)value).ToString("R", CultureInfo.InvariantCulture);
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Reading

        /// <summary>
        /// Replaces the timeline's groups with those of the document; a document that can't be read
        /// fails as the engine does, with a COMException.
        /// </summary>
        private static void ReadTimeline(NeTimeline timeline, Func<XElement> load)
        {
            XElement root;
            try
            {
                root = load();
                if (root != null && root.Name == "MovieTheme")
                {
                    root = root.Element("NeTimeline");
                }
                if (root == null || root.Name != "NeTimeline")
                {
                    throw new FormatException("Not a NEE timeline document.");
                }
            }
            catch (Exception ex)
            {
                if (ex is XmlException || ex is FormatException || ex is IOException || ex is UnauthorizedAccessException)
                {
                    throw new COMException(ex.Message, unchecked((int)0x80004005));
                }
                throw;
            }

            timeline.RemoveAllGroups();
            ReadData(root, timeline);
            foreach (XElement group in root.Elements("Group"))
            {
                timeline.AddGroup(ReadGroup(group));
            }
        }

        private static NeTimelineGroup ReadGroup(XElement element)
        {
            NeTimelineGroupClass group = new NeTimelineGroupClass();
            group.Type = (TLGroupType)Int(element, "Type");
            XElement format = element.Element("OutputFormat");
            if (format != null)
            {
                XElement video = format.Element("Video");
                XElement audio = format.Element("Audio");
                TLOutputFormat outputFormat = new TLOutputFormat();
                outputFormat.Type = (TLGroupType)Int(format, "Type");
                if (video != null)
                {
                    outputFormat.VideoFormat.Width = Int(video, "Width");
                    outputFormat.VideoFormat.Height = Int(video, "Height");
                    outputFormat.VideoFormat.AspectRatio = (TLAspectRatio)Int(video, "AspectRatio");
                    outputFormat.VideoFormat.Color = (TLColorSpace)Int(video, "Color");
                    outputFormat.VideoFormat.FrameDuration = Long(video, "FrameDuration");
                    outputFormat.VideoFormat.PreviewQuality = (TLPreviewQuality)Int(video, "PreviewQuality");
                }
                if (audio != null)
                {
                    outputFormat.AudioFormat.Channels = (TLAudioChannels)Int(audio, "Channels");
                    outputFormat.AudioFormat.BitsPerSample = Int(audio, "BitsPerSample");
                    outputFormat.AudioFormat.SamplesPerSecond = Int(audio, "SamplesPerSecond");
                }
                group.OutputFormat = outputFormat;
            }
            ReadComposition(element, group);
            return group;
        }

        private static void ReadComposition(XElement element, NeTimelineCompositionClass composition)
        {
            composition.IsVisible = Bool(element, "Visible", true);
            ReadData(element, composition);
            ReadEffects(element, composition);
            foreach (XElement child in element.Elements())
            {
                if (child.Name == "Composition")
                {
                    NeTimelineCompositionClass vtrack = new NeTimelineCompositionClass();
                    ReadComposition(child, vtrack);
                    composition.AddVTrackBefore(vtrack, -1);
                }
                else if (child.Name == "Track")
                {
                    composition.AddVTrackBefore(ReadTrack(child), -1);
                }
            }
        }

        private static NeTimelineTrackClass ReadTrack(XElement element)
        {
            NeTimelineTrackClass track = new NeTimelineTrackClass();
            track.IsVisible = Bool(element, "Visible", true);
            track.IsMixable = Bool(element, "Mixable", true);
            ReadData(element, track);
            ReadEffects(element, track);
            ReadTransitions(element, track);
            foreach (XElement child in element.Elements("Source"))
            {
                track.AddSource(ReadSource(child));
            }
            return track;
        }

        private static NeTimelineSource ReadSource(XElement element)
        {
            NeTimelineSourceClass source = new NeTimelineSourceClass();
            source.MediaName = (string)element.Attribute("MediaName");
            source.StreamIndex = Int(element, "StreamIndex");
            source.TimelineTime = Span(element, "");
            source.MediaTime = Span(element, "Media");
            ReadData(element, source);
            ReadEffects(element, source);
            ReadTransitions(element, source);

            XElement text = element.Element("TextContent");
            XElement scene = element.Element("SceneContent");
            XElement group = element.Element("GroupContent");
            if (text != null)
            {
                NeTextContentClass content = new NeTextContentClass();
                content.TextEffectGUID = (Guid)text.Attribute("TextEffectGUID");
                content.Description = (string)text.Attribute("Description");
                content.Background = (string)text.Attribute("Background");
                ReadConfig(text, content.TextPropertyConfig);
                source.Content = content;
            }
            else if (scene != null)
            {
                NeSceneContentClass content = new NeSceneContentClass();
                content.EmbeddedAssetsEffectGUID = (Guid)scene.Attribute("EmbeddedAssetsEffectGUID");
                content.Description = (string)scene.Attribute("Description");
                content.SceneTemplate = (string)scene.Attribute("SceneTemplate");
                content.MediaTime = Span(scene, "Media");
                ReadConfig(scene, content.EmbeddedAssetsEffectPropertyConfig);
                source.Content = content;
            }
            else if (group != null)
            {
                NeTimelineGroupContentClass content = new NeTimelineGroupContentClass();
                content.MediaTime = Span(group, "Media");
                if (group.Element("Group") != null)
                {
                    content.TimelineGroup = ReadGroup(group.Element("Group"));
                }
                source.Content = content;
            }
            return source;
        }

        private static void ReadEffects(XElement element, INeEffectable effectable)
        {
            foreach (XElement child in element.Elements("Effect"))
            {
                NeTimelineEffectClass effect = new NeTimelineEffectClass();
                ReadEffectBase(child, effect);
                effect.Priority = Int(child, "Priority");
                effectable.AddEffect(effect);
            }
        }

        private static void ReadTransitions(XElement element, INeTransitionable transitionable)
        {
            foreach (XElement child in element.Elements("Transition"))
            {
                NeTimelineTransitionClass transition = new NeTimelineTransitionClass();
                ReadEffectBase(child, transition);
                transition.IsReverted = Bool(child, "Reverted", false);
                transitionable.AddTransition(transition);
            }
        }

        private static void ReadEffectBase(XElement element, NeTimelineEffectBaseNode effect)
        {
            effect.GUID = (Guid)element.Attribute("GUID");
            effect.TimelineTime = Span(element, "");
            ReadData(element, effect);
            ReadConfig(element, effect.PropertyConfig);
        }

        private static void ReadConfig(XElement element, NFX.IFXPropertyConfig config)
        {
            XElement configElement = element.Element("PropertyConfig");
            if (configElement != null)
            {
                config.CopyFrom(NFX.FXPropertyConfigClass.FromXml(configElement));
            }
        }

        private static void ReadData(XElement element, INeCustomData node)
        {
            foreach (XElement data in element.Elements("Data"))
            {
                string type = (string)data.Attribute("Type");
                string text = (string)data.Attribute("Value");
                object value;
                if (type == "Guid")
                {
                    value = new Guid(text);
                }
                else
                {
                    TypeCode typeCode = (TypeCode)Enum.Parse(typeof(TypeCode), type);
                    value = typeCode == TypeCode.Empty ? null : Convert.ChangeType(text, typeCode, CultureInfo.InvariantCulture);
                }
                node.SetData((Guid)data.Attribute("Id"), value);
            }
        }

        private static REFERENCE_TIME_SPAN Span(XElement element, string prefix)
        {
            return new REFERENCE_TIME_SPAN { StartTime = Long(element, prefix + "Start"), StopTime = Long(element, prefix + "Stop") };
        }

        private static int Int(XElement element, string name)
        {
            return (int?)element.Attribute(name) ?? 0;
        }

        private static long Long(XElement element, string name)
        {
            return (long?)element.Attribute(name) ?? 0;
        }

        private static bool Bool(XElement element, string name, bool defaultValue)
        {
            return (bool?)element.Attribute(name) ?? defaultValue;
        }

        #endregion
    }
}
