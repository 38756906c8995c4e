/*
 * Each site gets a fresh database from StandIn.Start, the example site with the SiteB folder
 * copied over it, and a web.config whose defaultProvider is rewritten. Every Request then runs the
 * host as its own process and returns the page's HTML.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace Backend.Tests
{
    /// <summary>SimpleLogB needs a request (its Cache), so it runs in the site under SiteB/ through the example's host.</summary>
    public class SimpleLogBTests
    {
        static Site SiteB(string defaultProvider)
        {
            // Only the exact text defaultProvider="Sql" is replaced, so asking for Sql leaves
            // web.config as it is.
            return new Site(StandIn.Start(), "SiteB",
                c => c.Replace("defaultProvider=\"Sql\"", "defaultProvider=\"" + defaultProvider + "\""));
        }

        [Fact]
        public void WritesAndListsVisitsInSqlServer()
        {
            Site site = SiteB("Sql");
            DateTime before = DateTime.Now.AddSeconds(-1);  // the page shows whole seconds
            site.Request("/Default.aspx");
            string page = site.Request("/Default.aspx");
            Assert.Contains("<p>Sql: visits in SQL Server</p>", page);
            MatchCollection rows = Regex.Matches(page, "<tr><td>/Default.aspx</td><td>127.0.0.1</td><td>(.*)</td></tr>");
            // Two requests give two rows: the second page lists the first visit and its own.
            Assert.Equal(2, rows.Count);
            foreach (Match row in rows)
                Assert.InRange(DateTime.Parse(row.Groups[1].Value), before, DateTime.Now);
        }

        [Fact]
        public void ClearedRemovedAndUnloadableProvidersCanNotBeLoaded()
        {
            foreach (string provider in new[] { "Cleared", "Removed", "Unknown" })
                Assert.Contains("[System.Exception]: Unable to load provider", SiteB(provider).Request("/Default.aspx"));
        }
    }
}
