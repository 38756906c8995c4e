/*
 * Reads a provider type name from the basicProvider app setting, creates an instance and returns
 * its message, building a new instance on every call.
 */
using System;
using System.Configuration;

namespace SimpleProvider
{
   public class SomeService {
      public static string GetMessage() {
         ServiceProviderBase providerBase = Create();
         return providerBase.GetMessage();
      }
      
      private static ServiceProviderBase Create() {
         // Read the type name from the config file
         string providerType = ConfigurationManager.AppSettings["basicProvider"];
         // Passing true makes an unresolvable type name throw instead of returning null.
         Type t = Type.GetType(providerType, true);
         // The type needs a public parameterless constructor and must derive from
         // ServiceProviderBase, or the cast throws.
         return (ServiceProviderBase)Activator.CreateInstance(t);
      }
   }
}
