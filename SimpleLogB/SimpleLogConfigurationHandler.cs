using System.Configuration;
using System.Xml;

namespace SimpleLogB {
	// This class is declared by other configuration classes as their config section handler
	// It decodes the top-level config element, and then uses the information there to create
	// the section.
	internal class SimpleLogConfigurationHandler : IConfigurationSectionHandler
	{
		/// <summary>
		/// parent and configContext are ignored, so settings from parent config files are not
		/// merged in.
		/// </summary>
		public object Create(object parent, object configContext, XmlNode section) 
		{
			SimpleLogConfiguration c = new SimpleLogConfiguration();
			c.LoadValuesFromConfigurationXml(section);
			return c;
		}
	}

}
