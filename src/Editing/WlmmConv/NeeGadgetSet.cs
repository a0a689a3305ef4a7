/*
 * Fills the list with one NeeGadget for each NeGadget element under the NeGadgetSet child of the
 * Extent element it is given. When that element has a TargetType attribute, it sets TargetType
 * from it. Each gadget reads from its own subtree reader, using the calculator passed in.
 */
using System;
using System.Xml;
using System.Collections.Generic;


namespace SelleVan.Editing.WlmmConv
{
	/// <summary>
	/// Neestudio template.
	/// </summary>
	internal sealed class NeeGadgetSet:List<NeeGadget>,  IXmlDeserializeble
	{
		public TargetType TargetType { get; set; }

		#region IXmlDeserializeble Members

		public void ReadXml(IContentCalculator calculator, XmlReader reader)
		{
			// A null or empty reader adds nothing and throws nothing.
			if (reader != null && reader.Read())
			{
                string s = reader.GetAttribute("TargetType");
                if (!string.IsNullOrEmpty(s))
                {
                    // Parsed case-insensitively; an unknown name throws ArgumentException, which
                    // GetNeeGadgets reports as null.
                    TargetType = (TargetType)Enum.Parse(typeof(TargetType), s, true);
                }

				reader.ReadToDescendant("NeGadgetSet");
				if (reader.ReadToDescendant("NeGadget"))
				{
					do
					{
						NeeGadget ng = new NeeGadget();

						XmlReader xmlNeeGadgetReader = reader.ReadSubtree();
						ng.ReadXml(calculator, xmlNeeGadgetReader);
						if (xmlNeeGadgetReader != null)
							xmlNeeGadgetReader.Close();

						this.Add(ng);
					}
					while (reader.ReadToFollowing("NeGadget"));
				}
			}
		}

		#endregion
	}
}
