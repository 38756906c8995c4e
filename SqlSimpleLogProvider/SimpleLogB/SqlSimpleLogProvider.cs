/*
 * Records page accesses in, and lists them from, a SQL Server table named SimpleLog. The
 * constructor resolves a named connection string from configuration before base initialization,
 * and each call then opens its own connection. WriteLog inserts one row per call, while GetLogList
 * reads every row back.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using SimpleLogB;

namespace SqlSimpleLogProvider {
  /// <summary>
  /// SQL Server 版のアクセスログ管理クラス
  /// </summary>
  internal class SqlSimpleLogProvider : SimpleLogProvider {
    /// <summary>
    /// Resolved once in the constructor and reused by every query.
    /// </summary>
    private string _connectionString;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="name">初期化に使用するプロバイダーの名前</param>
    /// <param name="configValues">プロバイダーの初期化に必要な構成値のコレクション</param>
    public SqlSimpleLogProvider(string name, NameValueCollection configValues) {
      //Web.configから接続文字列を作成。
      _connectionString = ConfigurationManager.ConnectionStrings[configValues["connectionString"]].ConnectionString;
      //基底クラスを初期化。
      Initialize(name, configValues);
    }
    public override ICollection GetLogList() {
      const string commandText = "SELECT * FROM SimpleLog";
      IDbConnection connection = new SqlConnection(_connectionString);
      IDbCommand command = new SqlCommand();
      command.CommandText = commandText;
      command.Connection = connection;

      IDbDataAdapter adapter = new SqlDataAdapter();
      adapter.SelectCommand = command;

      // Fill opens and closes the still-closed connection itself, so no explicit Open is needed
      // here.
      DataSet logList = new DataSet();
      adapter.Fill(logList);

      // Hands back a view over the single result table; an empty table yields an empty view.
      return logList.Tables[0].DefaultView;
    }

    /// <summary>
    /// ログを記録する。
    /// </summary>
    /// <param name="pageName">ページ名</param>
    /// <param name="userHostAddress">ユーザーIP</param>
    public override void WriteLog(string pageName, string userHostAddress) {
      const string commandText = @"INSERT INTO SimpleLog(PageName, UserIP, Time) VALUES (@pageName, @userIP, @time)";

      IDbConnection connection = new SqlConnection(_connectionString);
      IDbCommand command = new SqlCommand();
      command.CommandText = commandText;
      command.Connection = connection;

      IDataParameter parameter;
      parameter = new SqlParameter("@pageName", SqlDbType.VarChar, 100);
      parameter.Value = pageName;
      command.Parameters.Add(parameter);
      parameter = new SqlParameter("@userIP", SqlDbType.VarChar, 20);
      parameter.Value = userHostAddress;
      command.Parameters.Add(parameter);
      parameter = new SqlParameter("@time", SqlDbType.DateTime);
      // Stamped with the server's local time, not UTC.
      parameter.Value = DateTime.Now;
      command.Parameters.Add(parameter);

      connection.Open();
      // Closing in finally releases the connection even when the insert throws.
      try {
        command.ExecuteNonQuery();
      } finally {
        connection.Close();
      }
    }
  }
}
