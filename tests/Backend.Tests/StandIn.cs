/*
 * Gives tests connection strings to freshly started SQL Server instances that carry the schemas of
 * the log and both site map parts. Start launches the server. Execute runs positional-parameter
 * statements, and Node and SsmNode build on it to insert rows into the two site map tables. Root
 * is computed once, when the type is first used.
 */
using System;
using System.Data.SqlClient;
using System.IO;

namespace Backend.Tests
{
    /// <summary>Starts SQL Server stand-ins, each with the parts' schemas in a database of its own.</summary>
    public static class StandIn
    {
        public static readonly string Root = FindRoot();

        public static string Start()
        {
            // Start returns the port the server listens on, and that port goes into the connection
            // string.
            int port = SqlServerStandIn.Server.Start(0,
                Path.Combine(Root, "SqlSimpleLogProvider", "SimpleLog.sql"),
                Path.Combine(Root, "SqlSiteMap", "SqlSiteMap.sql"),
                Path.Combine(Root, "SqlSiteMapProvider", "SqlSiteMapProvider.sql"));
            return "Data Source=127.0.0.1," + port + ";User ID=sa;Password=stand-in;Initial Catalog=Backend";
        }

        /// <summary>Runs a statement whose values are @p0, @p1, ...</summary>
        public static void Execute(string connectionString, string sql, params object[] values)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                SqlCommand command = new SqlCommand(sql, connection);
                // Parameters are named by position, so values[0] is @p0. A null becomes
                // DBNull.Value, because a parameter whose value is null counts as not supplied and
                // the statement fails.
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                // The using block closes the connection even if ExecuteNonQuery throws.
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public static void SsmNode(string connectionString, int id, int parentId, string url, string title, short menuOrder, bool visible)
        {
            Execute(connectionString, "INSERT INTO SsmSiteMap (id, parentId, url, title, menuOrder, visible) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                id, parentId, url, title, menuOrder, visible);
        }

        /// <summary>A row of GeneralSiteMapProvider's table, of the node class SqlSiteMap.nodeClass.</summary>
        public static void Node(string connectionString, int id, int parentId, string url, string title, short menuOrder, bool visible,
            string nodeClass, string roles = null, string nodeObjectParam = null)
        {
            // objectName is an assembly-qualified type name, for example
            // "SqlSiteMap.BoardSiteMapNode, SqlSiteMap". Omitted roles or nodeObjectParam are
            // stored as NULL.
            Execute(connectionString, "INSERT INTO SiteMap (id, parentId, url, title, menuOrder, visible, objectName, roles, nodeObjectParam)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                id, parentId, url, title, menuOrder, visible, "SqlSiteMap." + nodeClass + ", SqlSiteMap", roles, nodeObjectParam);
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test output folder to the first folder that holds Backend.slnx.
            // TrimEnd is needed because GetDirectoryName of a path ending in a separator returns
            // the same folder. With no such ancestor, dir ends up null and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "Backend.slnx")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }
    }
}
