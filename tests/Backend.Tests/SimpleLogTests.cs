using System;
using System.Configuration;
using System.Configuration.Provider;
using Xunit;

namespace Backend.Tests
{
    public class SimpleLogTests
    {
        static string Configuration(string simpleLog)
        {
            return Isolated.SimpleLogSection
                + "<connectionStrings><add name='Log' connectionString='Data Source=127.0.0.1,1'/></connectionStrings>"
                + "<system.web>" + simpleLog + "</system.web>";
        }

        const string Providers = "<providers>"
            + "<add name='Sql' type='SqlSimpleLogProvider.SqlSimpleLogProvider, SqlSimpleLogProvider' connectionString='Log' description='visits in SQL Server'/>"
            + "<add name='Other' type='SqlSimpleLogProvider.SqlSimpleLogProvider, SqlSimpleLogProvider' connectionString='Log'/>"
            + "</providers>";

        static string Describe()
        {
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
            Assert.StartsWith(typeof(ConfigurationErrorsException).Name + ":지정된 기본프로바이더가 존재하지 않습니다", Isolated.Run(
                Configuration("<SimpleLog defaultProvider='Xml'>" + Providers + "</SimpleLog>"), twice));
            Assert.Equal(typeof(ProviderException).Name + ":SimpleLog 프로바이더의 구성이 올바르지 않습니다.", Isolated.Run(
                Configuration("<SimpleLog defaultProvider='Sql'><providers/></SimpleLog>"), twice));
        }
    }
}
