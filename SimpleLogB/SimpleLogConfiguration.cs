using System.Collections;
using System.Configuration;
using System.Xml;

namespace SimpleLogB {
	internal class SimpleLogConfiguration 
	{

		public SimpleLogConfiguration() 
		{
			_providers = new Hashtable();
		}

		public static SimpleLogConfiguration GetConfig()
		{
			// Returns null if no section is registered at this path.
			return (SimpleLogConfiguration) ConfigurationManager.GetSection("system.web/SimpleLog");
		}

		public void LoadValuesFromConfigurationXml(XmlNode node) 
		{
			// Get attribute values from the main config section element
			XmlAttributeCollection attributes = node.Attributes;
			// The defaultProvider attribute is required; without it this throws
			// NullReferenceException.
			_defaultProvider = attributes["defaultProvider"].Value;

			// Move to the child elements and get attributes that way
			foreach (XmlNode child in node.ChildNodes) 
			{
				if (child.Name == "providers") GetProviders(child);
			}
		}

		private void GetProviders(XmlNode node)
		{
			foreach (XmlNode provider in node.ChildNodes) 
			{
				// Elements apply in document order, so a clear element drops every earlier add;
				// other element names are ignored.
				switch(provider.Name) 
				{
					// This element allows the user to add a new provider to the list.
					// The provider the <add> element describes contains a type name
					// so our provider loader can create it on the fly
					case "add":
						// Hashtable.Add throws on a duplicate name unless that name was removed
						// first.
						_providers.Add(provider.Attributes["name"].Value, new ProviderData(provider.Attributes));
						break;
					// This element removes any named providers
					case "remove":
						_providers.Remove(provider.Attributes["name"].Value);
						break;
					// This element just clears the whole list
					case "clear":
						_providers.Clear();
						break;
				}
			}
		}

		public string DefaultProvider 
		{
			get { return _defaultProvider; }
		}

		public Hashtable Providers 
		{
			get { return _providers; }
		}

		private string _defaultProvider;
		private Hashtable _providers;
	}
}
