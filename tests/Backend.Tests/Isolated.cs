/*
 * Isolated.Run writes the given configuration to a temporary file, creates an AppDomain that
 * shares this domain's base directory but reads that file, and makes an Isolated object inside it.
 * Because Isolated derives from MarshalByRefObject, that object comes back as a proxy, so Call
 * runs the delegate in the new domain and only the string result returns. The domain is unloaded
 * and the file deleted whether the call returns or throws.
 */
using System;
using System.IO;

namespace Backend.Tests
{
    /// <summary>
    /// Runs a call in an AppDomain of its own whose configuration file is the given text, since
    /// appSettings are read-only at run time and SimpleLog initialises once per AppDomain.
    /// </summary>
    public class Isolated : MarshalByRefObject
    {
        /// <summary>
        /// configSections must be the first element of a configuration, so callers put this text
        /// ahead of everything else.
        /// </summary>
        public const string SimpleLogSection =
            "<configSections><sectionGroup name='system.web' type='System.Web.Configuration.SystemWebSectionGroup, System.Web, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a'>"
            + "<section name='SimpleLog' type='SimpleLog.SimpleLogConfigurationHandler, SimpleLog'/></sectionGroup></configSections>";

        public static string Run(string configuration, Func<string> call)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<?xml version='1.0'?><configuration>" + configuration + "</configuration>");
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            setup.ConfigurationFile = file;
            AppDomain domain = AppDomain.CreateDomain("case", null, setup);
            try
            {
                Isolated inside = (Isolated)domain.CreateInstanceAndUnwrap(typeof(Isolated).Assembly.FullName, typeof(Isolated).FullName);
                return inside.Call(call);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(file);
            }
        }

        public static string AppSetting(string value)
        {
            return "<appSettings><add key='basicProvider' value='" + value + "'/></appSettings>";
        }

        public string Call(Func<string> call)
        {
            return call();
        }
    }
}
