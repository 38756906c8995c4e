<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<% SimpleLogB.SimpleLog.WriteLog(Request.FilePath, Request.UserHostAddress); %>
<p><%= SimpleLogB.SimpleLog.ProviderName %>: <%= SimpleLogB.SimpleLog.ProviderDescription %></p>
<table>
<% foreach (DataRowView row in SimpleLogB.SimpleLog.GetLogList()) { %>
<tr><td><%= row["PageName"] %></td><td><%= row["UserIP"] %></td><td><%= ((DateTime)row["Time"]).ToString("s") %></td></tr>
<% } %>
</table>
