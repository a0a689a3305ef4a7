/*
 * Deserializes one NeGadget element of a template. It reads the type attribute and a guid
 * attribute that is first evaluated as a formula, then reads every PropConfig inside the element,
 * each through its own subtree reader, into PropConfigSet. The first Read must land on the
 * NeGadget element itself.
 */
using System;
using System.Xml;
using SelleVan.Common;


namespace SelleVan.Editing.WlmmConv
{
	/// <summary>
	/// Neestudio object.
	/// </summary>
	internal sealed class NeeGadget : IXmlDeserializeble
	{
		public string Type { get; private set; }
		public Guid Guid { get; private set; }
		public PropConfigSet PropConfigSet { get; set; }


		public void ReadXml(IContentCalculator calculator, XmlReader reader)
		{
			if (reader != null && reader.Read())
			{
				if(0 == string.Compare(reader.Name, "NeGadget", StringComparison.OrdinalIgnoreCase))
				{
					this.Type = reader.GetAttribute("type");
				
					string g = reader.GetAttribute("guid");
					// The formula must evaluate to a string holding a GUID, such as a literal; any
					// other result fails the cast.
					string realGuid = (string)calculator.GetResult(g);
					this.Guid = new Guid(realGuid);

					// At least one PropConfig is required. ReadToFollowing stays within this
					// gadget when given a subtree reader, as NeeGadgetSet does.
					if (reader.ReadToDescendant("PropConfig"))
					{
						if (this.PropConfigSet == null)
							this.PropConfigSet = new PropConfigSet();

						do
						{
							PropConfig pc = new PropConfig();
							XmlReader xmlNeeGadgetReader = reader.ReadSubtree();
							pc.ReadXml(calculator, xmlNeeGadgetReader);
							if (xmlNeeGadgetReader != null)
								xmlNeeGadgetReader.Close();

							this.PropConfigSet.Add(pc);

						}
						while (reader.ReadToFollowing("PropConfig"));
					}
					else
					{
						throw new InvalidOperationException("The xml deserialize can't find \"PropConfig\" element.");
					}
				}
				else
				{
					throw new InvalidOperationException("The xml deserialize can not find \"NeeGadget\" element.");
				}
			}
			else
			{
				throw new InvalidOperationException("The xml deserialize can not find \"NeeGadget\" element.");
			}
		}

	}
}
