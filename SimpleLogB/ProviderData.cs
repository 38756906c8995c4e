/*
 * Holds one provider's settings read from an XML element: the name and type attributes are kept
 * apart, and every other attribute goes into a name/value collection passed on to the provider.
 */
using System;
using System.Xml;
using System.Collections.Specialized;

namespace SimpleLogB
{
	public class ProviderData 
	{
		public ProviderData(XmlAttributeCollection attributes) 
		{
			// Both attributes must be present, or the indexer returns null and reading Value
			// throws.
			name = attributes["name"].Value;
			providerType = attributes["type"].Value;

			providerAttributes = new NameValueCollection();
			foreach (XmlAttribute attrib in attributes) 
			{
				// We already extracted our known attribute items above
				if (attrib.Name == "name" || attrib.Name == "type") continue;
				// Add the rest to the name/value provider collection
				providerAttributes.Add(attrib.Name, attrib.Value);
			}
		}

		public string Name { get { return name; } }
		public string Type { get { return providerType; } }
		public NameValueCollection Attributes { get { return providerAttributes; } }

		private string name, providerType;
		private NameValueCollection providerAttributes;
	}
}
