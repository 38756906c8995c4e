<%@ Page Language="C#" %>
<html>
<body>
    <p>
    <% string path = "";
       for (SiteMapNode node = SiteMap.CurrentNode; node != null; node = node.ParentNode)
           path = " &gt; " + node.Title + path;
       Response.Write(path); %>
    </p>
</body>
</html>
