using System.Configuration;
using System.Reflection;

namespace ConstantAPI
{
    /// <summary>
    /// Loads the assembly named by the "basicProvider" setting and expects it to hold a class named
    /// "&lt;setting&gt;.APIProvider" implementing IBasicAPI.
    /// </summary>
    class DALFactory
    {
        internal static IBasicAPI Create()
        {
            // read provider and let dynamical call
            string AssemblyPath = ConfigurationManager.AppSettings["basicProvider"];
            string ClassNamespace = AssemblyPath + ".APIProvider";
            Assembly asm = Assembly.Load(AssemblyPath);
            return (IBasicAPI)asm.CreateInstance(ClassNamespace);
        }
    }
}
