-- Table and procedures that SqlSiteMapProvider reads.
-- The root node is the row whose parentId is 0; @checkVisible = 1 returns visible rows only.
CREATE TABLE SsmSiteMap (
    id int NOT NULL PRIMARY KEY,
    parentId int NOT NULL,
    url nvarchar(200) NOT NULL,
    title nvarchar(100) NOT NULL,
    description nvarchar(200) NULL,
    iconFile nvarchar(200) NULL,
    menuOrder smallint NOT NULL,
    visible bit NOT NULL
)
GO
CREATE PROCEDURE SSM_GetRootNode @checkVisible bit AS
SELECT * FROM SsmSiteMap WHERE parentId = 0 AND (visible = 1 OR @checkVisible = 0)
GO
CREATE PROCEDURE SSM_GetNodeByParentId @parentId int, @checkVisible bit AS
SELECT * FROM SsmSiteMap WHERE parentId = @parentId AND (visible = 1 OR @checkVisible = 0) ORDER BY menuOrder
GO
