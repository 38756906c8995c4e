using System;
using System.Configuration.Provider;
using System.Collections.Specialized;
using System.Reflection;
using System.Web;

namespace SimpleLogB
{
	/// <summary>
	/// Concrete providers need a public constructor taking (string name, NameValueCollection
	/// attributes), because Instance() looks up only that signature.
	/// </summary>
	public abstract class SimpleLogProvider : ProviderBase
	{
		public abstract System.Collections.ICollection GetLogList();
		public abstract void WriteLog(string pageName, string userHostAddress);

		/// <summary>Returns an instance of the provider type specified in the config file.</summary>
		public static SimpleLogProvider Instance() 
		{
			// Look for a cache entry
			System.Web.Caching.Cache cache = HttpContext.Current.Cache;
			Type providerType = null;
			string cacheKey = null;
			
			// Get provider information from the configuration file
			SimpleLogConfiguration config = SimpleLogConfiguration.GetConfig();
			ProviderData providerAttributes = (ProviderData) config.Providers[config.DefaultProvider];
			
			// Cache the constructor for the provider
			cacheKey = "SimpleLog::" + config.DefaultProvider;
			// Only the constructor is cached, under a key per provider name, so every call still
			// creates a new provider instance.
			if (cache[cacheKey] == null) 
			{
				// Get the provider type information from the configuration and attempt to load it
				try
				{
					providerType = Type.GetType(providerAttributes.Type);
					Type[] paramTypes = {typeof(String), typeof(NameValueCollection)};
					cache.Insert(cacheKey, providerType.GetConstructor(paramTypes));			
				}
				catch(Exception ex)
				{
					// Also covers an unknown type name, for which Type.GetType returns null.
					throw new Exception("Unable to load provider", ex);
				}	
			}
				
			// Each provider gets a copy, since ProviderBase.Initialize removes "description" from it.
			object[] paramValues = {providerAttributes.Name, new NameValueCollection(providerAttributes.Attributes)};
			ConstructorInfo constructor = (ConstructorInfo) cache[cacheKey];
			return (SimpleLogProvider) constructor.Invoke(paramValues);
		}
	}
}
