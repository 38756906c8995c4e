/*
 * Runs SimpleLog against a database from StandIn.Start in isolated AppDomains, each with a
 * configuration built from the SimpleLog section declaration, a connection string named Log and
 * the test's SimpleLog element. The tests check what the section reports, that each configuration
 * error comes back alike from every entry point, and that the Sql provider writes visits and reads
 * them back.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Configuration.Provider;
using Xunit;

namespace Backend.Tests
{
    public class SimpleLogTests
    {
        /// <summary>
        /// One database, started when the class is first used, serves every test here.
        /// </summary>
        static readonly string Database = StandIn.Start();

        static string Configuration(string simpleLog)
        {
            return Isolated.SimpleLogSection
                + "<connectionStrings><add name='Log' connectionString='" + Database + "'/></connectionStrings>"
                + "<system.web>" + simpleLog + "</system.web>";
        }

        const string Providers = "<providers>"
            + "<add name='Sql' type='SqlSimpleLogProvider.SqlSimpleLogProvider, SqlSimpleLogProvider' connectionString='Log' description='visits in SQL Server'/>"
            + "<add name='Other' type='SqlSimpleLogProvider.SqlSimpleLogProvider, SqlSimpleLogProvider' connectionString='Log'/>"
            + "</providers>";

        static string Describe()
        {
            // For the providers above, with Sql as default, this gives "Sql|visits in SQL
            // Server|2".
            return SimpleLog.SimpleLog.ProviderName + "|" + SimpleLog.SimpleLog.ProviderDescription + "|" + SimpleLog.SimpleLog.Providers.Count;
        }

        [Fact]
        public void SectionGivesProvidersAndTheTrimmedDefault()
        {
            Assert.Equal("Sql|visits in SQL Server|2", Isolated.Run(
                Configuration("<SimpleLog defaultProvider=' Sql '>" + Providers + "</SimpleLog>"), Describe));
        }

        [Fact]
        public void BadConfigurationIsReportedOnEveryCall()
        {
            // Describe and WriteLog are both called and must fail with the same type and message,
            // so the error must be raised again on the second use, not only on the first.
            Func<string> twice = () =>
            {
                string first = "", second = "";
                try { Describe(); } catch (Exception e) { first = e.GetType().Name + ":" + e.Message; }
                try { SimpleLog.SimpleLog.WriteLog("/", "127.0.0.1"); } catch (Exception e) { second = e.GetType().Name + ":" + e.Message; }
                Assert.Equal(first, second);
                return first;
            };
            Assert.Equal(typeof(ProviderException).Name + ":기본프로바이더가 지정되지 않았습니다.", Isolated.Run(
                Configuration("<SimpleLog>" + Providers + "</SimpleLog>"), twice));
            // StartsWith is used here, as the message may carry more after this text.
            Assert.StartsWith(typeof(ConfigurationErrorsException).Name + ":지정된 기본프로바이더가 존재하지 않습니다", Isolated.Run(
                Configuration("<SimpleLog defaultProvider='Xml'>" + Providers + "</SimpleLog>"), twice));
            // With no providers at all, the expected error is a ProviderException, not the
            // ConfigurationErrorsException given when providers exist but none has the default's
            // name.
            Assert.Equal(typeof(ProviderException).Name + ":SimpleLog 프로바이더의 구성이 올바르지 않습니다.", Isolated.Run(
                Configuration("<SimpleLog defaultProvider='Sql'><providers/></SimpleLog>"), twice));
        }
    
        [Fact]
        public void SqlProviderWritesAndListsVisits()
        {
            DateTime before = DateTime.Now.AddSeconds(-1);
            string list = Isolated.Run(Configuration("<SimpleLog defaultProvider='Sql'>" + Providers + "</SimpleLog>"), () =>
            {
                SimpleLog.SimpleLog.WriteLog("/sql/one.aspx", "10.1.2.3");
                SimpleLog.SimpleLog.WriteLog("/sql/two.aspx", "10.1.2.4");
                List<string> found = new List<string>();
                foreach (DataRowView row in SimpleLog.SimpleLog.GetLogList())
                    if (((string)row["PageName"]).StartsWith("/sql/"))
                        found.Add(row["PageName"] + " " + row["UserIP"] + " " + ((DateTime)row["Time"]).Ticks);
                return string.Join("\n", found);
            });
            string[] rows = list.Split('\n');
            Assert.Equal(2, rows.Length);
            Assert.StartsWith("/sql/one.aspx 10.1.2.3 ", rows[0]);
            Assert.StartsWith("/sql/two.aspx 10.1.2.4 ", rows[1]);
            foreach (string row in rows)
                Assert.InRange(new DateTime(long.Parse(row.Split(' ')[2])), before, DateTime.Now);
        }
    }
}
