/*
 * Instantiates the provider type named in the basicProvider app setting through reflection.
 */
using System;
using System.Configuration;

namespace BasicConstantAPI{
    class ProviderFactory{
        public static ServiceProviderBase Create(){
            var typeToCreate = ConfigurationManager.AppSettings["basicProvider"];
            // An unknown type name throws here instead of returning null.
            var type = Type.GetType(typeToCreate, true);
            return (ServiceProviderBase)Activator.CreateInstance(type);
        }
    }
}
