/*
 * Runs a Site over a database seeded with two site map tables, a board and its posts, requests
 * pages from it and checks the rendered HTML and the log file it writes. ExampleSite must call
 * StandIn.Start first, because the seeding helpers and the Site constructor all take the
 * connection string it returns. Each test builds its own site, so no data is shared between tests.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Backend.Tests
{
    public class SiteTests
    {
        /// <summary>The example site on a stand-in holding both site maps, a board and its posts.</summary>
        static Site ExampleSite(System.Func<string, string> editWebConfig = null)
        {
            string db = StandIn.Start();
            StandIn.Node(db, 1, 0, "~/Default.aspx", "Home", 0, true, "GeneralSiteMapNode");
            StandIn.Node(db, 2, 1, "~/Guide.aspx", "Guide", 2, true, "GeneralSiteMapNode");
            // The board node gets no url or title of its own. The first test shows it rendered as
            // "Notice board", linking to List.aspx?board=7, with at most two posts under it
            // because of maximumChildNodes=2.
            StandIn.Node(db, 3, 1, "", "", 1, true, "BoardSiteMapNode", null, "boardNo=7;maximumChildNodes=2");
            StandIn.Execute(db, "INSERT INTO Board (no, subject, tableName) VALUES (@p0, @p1, @p2)", 7, "Notice board", "BoardPost");
            // Three posts whose regDate grows with their number, so the two newest are posts 3 and
            // 2.
            for (int no = 1; no <= 3; no++)
                StandIn.Execute(db, "INSERT INTO BoardPost (no, title, writerName, regDate) VALUES (@p0, @p1, @p2, @p3)",
                    no, "post " + no, "writer" + no, new System.DateTime(2026, 1, no));
            StandIn.SsmNode(db, 1, 0, "~/Default.aspx", "Start", 0, true);
            StandIn.SsmNode(db, 2, 1, "~/News.aspx", "News", 1, true);
            return new Site(db, editWebConfig: editWebConfig);
        }

        [Fact]
        public void DefaultPageShowsBothMenusAndTheBoardsLatestPosts()
        {
            string page = ExampleSite().Request("/Default.aspx");
            Assert.Contains("선택된 프로바이더 : BasicProviderOne", page);
            Assert.Contains("외부 어셈블리의 클래스입니다.", page);
            Assert.Contains("<td>/Default.aspx</td><td>127.0.0.1</td>", page);
            // Under Home, the board (menuOrder 1) comes before Guide (menuOrder 2). The board
            // lists posts 3 then 2 as title(writer), and post 1 is cut by the two-child limit.
            Assert.Contains("<li><a href=\"/Default.aspx\">Home</a><ul><li><a href=\"/Board/List.aspx?board=7\">Notice board</a><ul>"
                + "<li><a href=\"/Board/Content.aspx?board=7&no=3\">post 3(writer3)</a><ul></ul></li>"
                + "<li><a href=\"/Board/Content.aspx?board=7&no=2\">post 2(writer2)</a><ul></ul></li></ul></li>"
                + "<li><a href=\"/Guide.aspx\">Guide</a><ul></ul></li></ul></li>", page);
            // The second menu comes from the SsmSiteMap rows, not from the SiteMap table.
            Assert.Contains("<li><a href=\"/Default.aspx\">Start</a><ul><li><a href=\"/News.aspx\">News</a><ul></ul></li></ul></li>", page);
        }

        [Fact]
        public void ContentPageHasItsBoardInThePath()
        {
            // The breadcrumb is HTML-encoded, so each separator appears as &gt;.
            Assert.Contains("&gt; Home &gt; Notice board &gt; dummy_7", ExampleSite().Request("/Board/Content.aspx", "board=7&no=2"));
        }

        [Fact]
        public void XmlProviderLogsEachRequestToItsFile()
        {
            // Swaps the default log provider in the web config text. If that exact text is absent,
            // Replace leaves the config unchanged and the assertions below fail.
            Site site = ExampleSite(c => c.Replace("defaultProvider=\"Sql\"", "defaultProvider=\"Xml\""));
            site.Request("/Default.aspx");
            string page = site.Request("/Default.aspx");
            Assert.Contains("Log (Xml)", page);
            // Two requests give two entries, so the list is read back from entries that persist
            // between requests.
            Assert.Equal(2, Regex.Matches(page, "<td>/Default.aspx</td><td>127.0.0.1</td>").Count);
            Assert.Equal(2, Regex.Matches(File.ReadAllText(Path.Combine(site.Dir, "SimpleLog.xml")), "<log PageName=\"/Default.aspx\" UserIP=\"127.0.0.1\" Time=").Count);

            // Requests on threads of their own log and list at the same time.
            File.WriteAllText(Path.Combine(site.Dir, "Parallel.aspx"), "<%@ Page Language=\"C#\" %><% SimpleLog.SimpleLog.GetLogList();"
                + " System.Threading.Tasks.Parallel.For(0, 40, i => {"
                + " SimpleLog.SimpleLog.WriteLog(\"/Parallel.aspx\", \"127.0.0.1\"); SimpleLog.SimpleLog.GetLogList(); }); %>");
            // The page writes 40 entries in parallel while reading the list in between. Exactly 40
            // matches means no write was lost.
            site.Request("/Parallel.aspx");
            Assert.Equal(40, Regex.Matches(File.ReadAllText(Path.Combine(site.Dir, "SimpleLog.xml")), "<log PageName=\"/Parallel.aspx\"").Count);
        }
    }
}
