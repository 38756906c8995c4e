using System;
using System.IO;

namespace Backend.Tests
{
    /// <summary>The SQL Server stand-in, started once for the test run with the parts' schemas.</summary>
    public static class StandIn
    {
        public static readonly string Root = FindRoot();
        static readonly Lazy<int> port = new Lazy<int>(() => SqlServerStandIn.Server.Start(0,
            Path.Combine(Root, "009_SqlSimpleLogProvider", "SimpleLog.sql")));

        public static string ConnectionString
        {
            get { return "Data Source=127.0.0.1," + port.Value + ";User ID=sa;Password=stand-in;Initial Catalog=Backend"; }
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Backend.slnx")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }
    }
}
