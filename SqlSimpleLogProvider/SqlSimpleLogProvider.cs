/*
 * Stores and reads page-visit records in a SQL Server table named SimpleLog, acting as a provider
 * for the SimpleLog framework. Initialize must run first because it resolves the connection string
 * that every later call uses, and each read or write builds its own connection.
 */
using System.Collections;
using System.Configuration;
using System.Data;
using System.Collections.Specialized;
using System;
using SimpleLog;

namespace SqlSimpleLogProvider
{
    class SqlSimpleLogProvider : SimpleLogProvider
    {
        private string _connectionString;

        public SqlSimpleLogProvider() : base() { }

        public override void Initialize(string name, NameValueCollection configValues)
        {
            // The config value is the name of an entry in the application's connectionStrings
            // section, not the connection string itself; if no entry matches, the lookup yields
            // null and reading ConnectionString throws.
            _connectionString = ConfigurationManager.ConnectionStrings[configValues["connectionString"]].ConnectionString;
            base.Initialize(name, configValues);
        }

        public override ICollection GetLogList()
        {
            string commandText = "SELECT * FROM SimpleLog";
            IDbConnection connection = new System.Data.SqlClient.SqlConnection(_connectionString);
            IDbCommand dbCommand = new System.Data.SqlClient.SqlCommand();
            dbCommand.CommandText = commandText;
            dbCommand.Connection = connection;
            IDbDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter();
            adapter.SelectCommand = dbCommand;
            DataSet dataSet = new DataSet();
            // Fill opens the closed connection itself and closes it again after loading the rows,
            // so no explicit Open is needed here.
            adapter.Fill(dataSet);
            // Callers get a view over every row of the single result table, with no filter or sort
            // applied.
            return dataSet.Tables[0].DefaultView;
        }

        public override void WriteLog(string pageName, string userHostAddress)
        {
            string commandText = "INSERT INTO SimpleLog(PageName, UserIP, Time) VALUES (@pageName, @userIP, @time)";
            IDbConnection connection = new System.Data.SqlClient.SqlConnection(_connectionString);
            IDbCommand dbCommand = new System.Data.SqlClient.SqlCommand();
            
            dbCommand.CommandText = commandText;
            dbCommand.Connection = connection;

            IDataParameter parameter = new System.Data.SqlClient.SqlParameter("@pageName",System.Data.SqlDbType.VarChar,100);
            parameter.Value = pageName;
            dbCommand.Parameters.Add(parameter);

            parameter = new System.Data.SqlClient.SqlParameter("@userIP", System.Data.SqlDbType.VarChar, 20);
            parameter.Value = userHostAddress;
            dbCommand.Parameters.Add(parameter);

            parameter = new System.Data.SqlClient.SqlParameter("@time", System.Data.SqlDbType.DateTime);
            // The timestamp comes from this machine's local clock, not the database server's.
            parameter.Value = DateTime.Now;
            dbCommand.Parameters.Add(parameter);

            // The finally block closes the connection even when the insert throws.
            connection.Open();
            try
            {
                dbCommand.ExecuteNonQuery();
            }
            finally
            {
                connection.Close();
            }
        }
    }
}
