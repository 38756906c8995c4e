/*
 * Loads the assembly named by the basicProvider app setting and creates its APIProvider class as
 * the IBasicAPI that BasicAPI.GetMessage calls.
 */
using System.Configuration;
using System.Reflection;

namespace ConstantAPI
{
    class DALFactory
    {
        internal static IBasicAPI Create()
        {
            // read provider and let dynamical call
            string assemblyName = ConfigurationManager.AppSettings["basicProvider"];
            // For a setting "X", the type looked up is "X.APIProvider".
            string className = assemblyName + ".APIProvider";
            Assembly asm = Assembly.Load(assemblyName);
            return (IBasicAPI)asm.CreateInstance(className);
        }
    }
}
