/*
 * A Site is built by copying example/site into a fresh temporary folder and copying an optional
 * folder from tests/Backend.Tests over it. It then swaps the connection string in web.config for
 * the given one before any other edit. Request runs the copy's bin/Host.exe under mono as a new
 * process for each request, so nothing but the database and the files carries from one request to
 * the next.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Backend.Tests
{
    /// <summary>A copy of the example site, served one request at a time by the example's host.</summary>
    public class Site
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "site-" + Guid.NewGuid().ToString("N"));

        /// <summary>Copies the example site, with a folder under tests/ over it, pointing it at the stand-in.</summary>
        public Site(string connectionString, string overlay = null, Func<string, string> editWebConfig = null)
        {
            Copy(Path.Combine(StandIn.Root, "example", "site"), Dir);
            if (overlay != null)
                Copy(Path.Combine(StandIn.Root, "tests", "Backend.Tests", overlay), Dir);
            string webConfig = Path.Combine(Dir, "web.config");
            string text = File.ReadAllText(webConfig).Replace(
                "Data Source=127.0.0.1,14330;User ID=sa;Password=stand-in;Initial Catalog=Backend", connectionString);
            File.WriteAllText(webConfig, editWebConfig == null ? text : editWebConfig(text));
        }

        public string Request(string page, string query = "")
        {
            // The query is quoted so that an empty one still reaches the host as its second
            // argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Dir, "bin", "Host.exe") + "\" " + page + " \"" + query + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process host = Process.Start(start))
            {
                // Output is read to the end before waiting, so the host can't stall on a full
                // pipe.
                string response = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                return response;
            }
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}
