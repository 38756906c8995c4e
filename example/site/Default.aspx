<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<script runat="server">
    void Menu(SiteMapNode node)
    {
        Response.Write("<li><a href=\"" + (node.Url == null ? "" : ResolveUrl(node.Url)) + "\">" + node.Title + "</a><ul>");
        if (node.ChildNodes != null)
            foreach (SiteMapNode child in node.ChildNodes)
                Menu(child);
        Response.Write("</ul></li>");
    }
</script>
<html>
<body>
    <p><%= SimpleProvider.SomeService.GetMessage() %></p>
    <p><%= new SimpleLibrary.ExternalClass().GetMessage() %></p>
    <% SimpleLog.SimpleLog.WriteLog(Request.FilePath, Request.UserHostAddress); %>
    <h2>Log (<%= SimpleLog.SimpleLog.ProviderName %>)</h2>
    <table>
    <% foreach (DataRowView row in SimpleLog.SimpleLog.GetLogList()) { %>
        <tr><td><%= row["PageName"] %></td><td><%= row["UserIP"] %></td><td><%= row["Time"] %></td></tr>
    <% } %>
    </table>
    <h2>GeneralSiteMapProvider</h2>
    <ul><% Menu(SiteMap.Providers["GeneralSiteMapProvider"].RootNode); %></ul>
    <h2>SqlSiteMapProvider</h2>
    <ul><% Menu(SiteMap.Providers["SqlSiteMapProvider"].RootNode); %></ul>
</body>
</html>
