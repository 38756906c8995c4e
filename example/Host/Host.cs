using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace Example
{
    /// <summary>
    /// Does the web server's part for the example site: serves one request of the site whose bin/
    /// holds this program, through Mono's ASP.NET, and prints the response.
    /// Usage: mono site/bin/Host.exe /Default.aspx [query]
    /// </summary>
    public class Host : MarshalByRefObject
    {
        public static void Main(string[] args)
        {
            string site = Path.GetDirectoryName(Path.GetDirectoryName(typeof(Host).Assembly.Location));
            Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
            Console.Write(host.Process(args[0].TrimStart('/'), args.Length > 1 ? args[1] : ""));
        }

        public string Process(string page, string query)
        {
            StringWriter response = new StringWriter();
            HttpRuntime.ProcessRequest(new Request(page, query, response));
            return response.ToString();
        }

        /// <summary>A request for a page that may lie in a folder of the site.</summary>
        class Request : SimpleWorkerRequest
        {
            readonly string _page;

            public Request(string page, string query, TextWriter output) : base(page, query, output)
            {
                _page = page;
            }

            public override string GetFilePath()
            {
                return GetUriPath();
            }

            public override string GetFilePathTranslated()
            {
                return Path.Combine(GetAppPathTranslated(), _page);
            }

            public override string GetPathInfo()
            {
                return "";
            }
        }
    }
}
