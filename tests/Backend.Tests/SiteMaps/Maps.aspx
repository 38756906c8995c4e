<%@ Page Language="C#" ContentType="text/plain" %>
<%@ Import Namespace="System.Collections.Specialized" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="System.Data.SqlClient" %>
<script runat="server">
    // Writes each node as: title url roles ro|rw, its children indented below it.
    void Dump(string label, SiteMapNode node, string indent)
    {
        Response.Write(indent == "" ? label + ":" : "");
        Response.Write("\n" + indent + node.Title + " " + node.Url + " " + string.Join("|", (node.Roles ?? new string[0]).Cast<string>()) + (node.ReadOnly ? " ro" : " rw"));
        if (node.ChildNodes == null)
            Response.Write(" (children not listed)");
        else
            foreach (SiteMapNode child in node.ChildNodes)
                Dump(label, child, indent + "  ");
        Response.Write(indent == "" ? "\n" : "");
    }

    void Insert(string sql, params object[] values)
    {
        using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["MainDB"].ConnectionString))
        {
            SqlCommand command = new SqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i]);
            connection.Open();
            command.ExecuteNonQuery();
        }
    }
</script>
<%
    SiteMapProvider general = SiteMap.Providers["GeneralSiteMapProvider"];
    SiteMapProvider ssm = SiteMap.Providers["SqlSiteMapProvider"];
    Dump("General", general.RootNode, "");
    Dump("Ssm", ssm.RootNode, "");

    NameValueCollection settings = new NameValueCollection();
    settings["connectionStringName"] = "MainDB";
    settings["boardRelativeDirectory"] = "~/Board/";
    settings["boardSiteMapNode_ChildNodesDisplayMode"] = "SupportSiteMapPath";
    settings["allowAllUserIfEmptyUrl"] = "true";
    SqlSiteMap.GeneralSiteMapProvider generalEdit = new SqlSiteMap.GeneralSiteMapProvider(false);
    generalEdit.Initialize("GeneralEdit", settings);
    Dump("General in edit mode", generalEdit.RootNode, "");
    SqlSiteMapProvider.SqlSiteMapProvider ssmEdit = new SqlSiteMapProvider.SqlSiteMapProvider(false);
    settings["connectionStringName"] = "MainDB";  // GeneralSiteMapProvider.Initialize removed it
    ssmEdit.Initialize("SsmEdit", settings);
    Dump("Ssm in edit mode", ssmEdit.RootNode, "");

    Insert("INSERT INTO SiteMap (id, parentId, url, title, menuOrder, visible, objectName) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
        20, 1, "~/Added.aspx", "Added", (short)9, true, "SqlSiteMap.GeneralSiteMapNode, SqlSiteMap");
    Insert("INSERT INTO SsmSiteMap (id, parentId, url, title, menuOrder, visible) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
        20, 1, "~/Added.aspx", "Added", (short)9, true);
    SqlSiteMap.ProviderHelper.UpdateSiteMap(general);
    SqlSiteMapProvider.ProviderHelper.UpdateSiteMap(ssm);
    Dump("General updated", general.RootNode, "");
    Dump("Ssm updated", ssm.RootNode, "");
    Response.Write("Connection strings: " + SqlSiteMap.ProviderHelper.GetConnectionStringName(general) + " "
        + SqlSiteMapProvider.ProviderHelper.GetConnectionStringName(ssm));

    // A board's posts, once read, stay as they were when a later read finds a new post.
    SiteMapNode board = general.RootNode.ChildNodes[0];
    SiteMapNodeCollection posts = board.ChildNodes;
    Insert("INSERT INTO BoardPost (no, title, writerName, regDate) VALUES (@p0, @p1, @p2, @p3)", 4, "post 4", "writer4", new DateTime(2026, 1, 4));
    SiteMapNodeCollection newerPosts = board.ChildNodes;
    Response.Write("\nPosts read before post 4 was added: " + string.Join(", ", posts.Cast<SiteMapNode>().Select(post => post.Title))
        + "; after: " + string.Join(", ", newerPosts.Cast<SiteMapNode>().Select(post => post.Title)));
%>
