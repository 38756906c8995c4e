/*
 * One test fills a database from StandIn.Start with site map nodes, boards, posts and Ssm nodes,
 * serves Maps.aspx from the SiteMaps copy of the site, and compares the whole page text with the
 * expected listing. The others run in-process. One checks, in an isolated AppDomain carrying a
 * MainDB connection string, which exception each Initialize call gives; the other sorts nodes with
 * each provider's comparer.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xunit;

namespace Backend.Tests
{
    public class SiteMapTests
    {
        [Fact]
        public void ProvidersBuildEditAndReloadTheMapFromTheDatabase()
        {
            string db = StandIn.Start();
            // Under Home, the expected listing puts children in the order of the sixth argument:
            // Free board 1, Guide 2, node 6 3, Q and A 4, No link 5, node 9 6.
            StandIn.Node(db, 1, 0, "~/Default.aspx", "Home", 0, true, "GeneralSiteMapNode", "Admin, User");
            StandIn.Node(db, 2, 1, "~/Guide.aspx", "Guide", 2, true, "GeneralSiteMapNode", "Admin, User");
            // Node 3 is not visible, and in the expected text it and the Ssm node Draft appear
            // only in edit mode.
            StandIn.Node(db, 3, 2, "~/Hidden.aspx", "Hidden", 0, false, "GeneralSiteMapNode");
            // Board 1 has three posts but maximumChildNodes=2, so the map lists post 3 and post 2,
            // and after post 4 is added, post 4 and post 3. Node 5, under this board, appears in
            // no listing.
            StandIn.Node(db, 4, 1, "", "", 1, true, "BoardSiteMapNode", null, "boardNo=1;maximumChildNodes=2");
            StandIn.Node(db, 5, 4, "~/Under.aspx", "Under board", 0, true, "GeneralSiteMapNode");
            // Boards 99 and 98 have no Board row, so nodes 6 and 9 show the not-found text with
            // their id. Board 2 exists and gives Q and A.
            StandIn.Node(db, 6, 1, "", "", 3, true, "BoardSiteMapNode", null, "boardNo=99;childNodesDisplayMode=None");
            StandIn.Node(db, 7, 1, "", "", 4, true, "BoardSiteMapNode", null, "boardNo=2;childNodesDisplayMode=None");
            StandIn.Node(db, 8, 1, null, "No link", 5, true, "GeneralSiteMapNode");
            StandIn.Node(db, 9, 1, "", "", 6, true, "BoardSiteMapNode", null, "boardNo=98");
            StandIn.Execute(db, "INSERT INTO Board (no, subject, tableName) VALUES (1, @p0, @p1), (2, @p2, @p1)", "Free board", "BoardPost", "Q and A");
            for (int no = 1; no <= 3; no++)
                StandIn.Execute(db, "INSERT INTO BoardPost (no, title, writerName, regDate) VALUES (@p0, @p1, @p2, @p3)",
                    no, "post " + no, "writer" + no, new DateTime(2026, 1, no));
            StandIn.SsmNode(db, 1, 0, "~/Default.aspx", "Start", 0, true);
            StandIn.SsmNode(db, 2, 1, "~/About.aspx", "About", 2, true);
            StandIn.SsmNode(db, 3, 1, "~/Draft.aspx", "Draft", 1, false);

            string general = @"
Home ~/Default.aspx Admin|User ro
  Free board ~/Board/List.aspx?board=1  ro
    post 3(writer3) ~/Board/Content.aspx?board=1&no=3  rw
    post 2(writer2) ~/Board/Content.aspx?board=1&no=2  rw
  Guide ~/Guide.aspx Admin|User ro
  <i>지정된 게시판을 찾을 수 없습니다.</i>(id=6)  * ro
  Q and A ~/Board/List.aspx?board=2  ro
  No link   ro
  <i>지정된 게시판을 찾을 수 없습니다.</i>(id=9)  * ro";
            // Carriage returns are stripped from the expected text, so a verbatim literal saved
            // with CRLF line ends still matches.
            Assert.Equal(("General:" + general + @"
Ssm:
Start ~/Default.aspx  ro
  About ~/About.aspx  ro
General in edit mode:
Home ~/Default.aspx Admin|User rw
  Free board ~/Board/List.aspx?board=1 * rw (children not listed)
  Guide ~/Guide.aspx Admin|User rw
    Hidden ~/Hidden.aspx * rw
  <i>지정된 게시판을 찾을 수 없습니다.</i>(id=6)  * rw
  Q and A ~/Board/List.aspx?board=2 * rw
  No link  * rw
  <i>지정된 게시판을 찾을 수 없습니다.</i>(id=9)  * rw (children not listed)
Ssm in edit mode:
Start ~/Default.aspx  rw
  Draft ~/Draft.aspx  rw
  About ~/About.aspx  rw
General updated:" + general + @"
  Added ~/Added.aspx  ro
Ssm updated:
Start ~/Default.aspx  ro
  About ~/About.aspx  ro
  Added ~/Added.aspx  ro
Connection strings: MainDB MainDB
Posts read before post 4 was added: post 3(writer3), post 2(writer2); after: post 4(writer4), post 3(writer3)").Replace("\r", ""), new Site(db, "SiteMaps").Request("/Maps.aspx").Trim());
        }

        [Fact]
        public void InitializeRefusesASecondCallAndMissingSettings()
        {
            Func<string> initialize = () =>
            {
                string errors = "";
                Action<Action> expect = call =>
                {
                    try { call(); errors += "none|"; }
                    catch (Exception e) { errors += e.GetType().Name + "|"; }
                };
                // A new collection is built for each call, so each Initialize gets its own
                // settings, and removing a key from one copy leaves the others whole.
                Func<NameValueCollection> settings = () => new NameValueCollection {
                    { "connectionStringName", "MainDB" }, { "boardRelativeDirectory", "~/Board/" } };
                SqlSiteMap.GeneralSiteMapProvider general = new SqlSiteMap.GeneralSiteMapProvider();
                expect(() => general.Initialize("General", settings()));
                expect(() => general.Initialize("General", settings()));
                NameValueCollection noConnection = settings();
                noConnection.Remove("connectionStringName");
                expect(() => new SqlSiteMap.GeneralSiteMapProvider().Initialize("General", noConnection));
                NameValueCollection noBoard = settings();
                noBoard.Remove("boardRelativeDirectory");
                expect(() => new SqlSiteMap.GeneralSiteMapProvider().Initialize("General", noBoard));
                SqlSiteMapProvider.SqlSiteMapProvider ssm = new SqlSiteMapProvider.SqlSiteMapProvider();
                expect(() => ssm.Initialize("Ssm", settings()));
                expect(() => ssm.Initialize("Ssm", settings()));
                expect(() => new SqlSiteMapProvider.SqlSiteMapProvider().Initialize("Ssm", noConnection));
                return errors;
            };
            // Each provider's first Initialize succeeds, a second on the same object gives
            // InvalidOperationException, and a missing connectionStringName or
            // boardRelativeDirectory gives ConfigurationErrorsException.
            Assert.Equal("none|InvalidOperationException|ConfigurationErrorsException|ConfigurationErrorsException|"
                + "none|InvalidOperationException|ConfigurationErrorsException|", Isolated.Run(
                "<connectionStrings><add name='MainDB' connectionString='Data Source=127.0.0.1,1'/></connectionStrings>", initialize));
        }

        [Fact]
        public void ComparersOrderNodesByMenuOrder()
        {
            SqlSiteMap.GeneralSiteMapProvider general = new SqlSiteMap.GeneralSiteMapProvider();
            SqlSiteMapProvider.SqlSiteMapProvider ssm = new SqlSiteMapProvider.SqlSiteMapProvider();
            List<SqlSiteMap.SiteMapNodeBase> nodes = new List<SqlSiteMap.SiteMapNodeBase>();
            List<SqlSiteMapProvider.SsmSiteMapNode> ssmNodes = new List<SqlSiteMapProvider.SsmSiteMapNode>();
            foreach (short order in new short[] { 3, 1, 2 })
            {
                // Each node's key is given as its menu order in text, so after sorting, the nodes
                // added as 3, 1, 2 are expected to read 1, 2, 3.
                nodes.Add(new SqlSiteMap.GeneralSiteMapNode(general, order, order.ToString(), null, null) { MenuOrder = order });
                ssmNodes.Add(new SqlSiteMapProvider.SsmSiteMapNode(ssm, order, order.ToString()) { MenuOrder = order });
            }
            nodes.Sort(new SqlSiteMap.SiteMapNodeBaseComparer());
            ssmNodes.Sort(new SqlSiteMapProvider.SsmSiteMapNodeComparer());
            Assert.Equal(new[] { "1", "2", "3" }, nodes.ConvertAll(n => n.Key));
            Assert.Equal(new[] { "1", "2", "3" }, ssmNodes.ConvertAll(n => n.Key));
        }
    }
}
