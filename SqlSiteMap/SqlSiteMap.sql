-- Tables and procedures that GeneralSiteMapProvider and BoardSiteMapNode read.
-- The root node is the row whose parentId is 0; @checkVisible = 1 returns visible rows only.
CREATE TABLE SiteMap (
    id int NOT NULL PRIMARY KEY,
    parentId int NOT NULL,
    url nvarchar(200) NULL,
    title nvarchar(100) NOT NULL,
    description nvarchar(200) NULL,
    iconFile nvarchar(200) NULL,
    menuOrder smallint NOT NULL,
    visible bit NOT NULL,
    roles nvarchar(200) NULL,
    objectName nvarchar(200) NOT NULL,
    classParam nvarchar(200) NULL,
    nodeObjectParam nvarchar(200) NULL
)
GO
-- Boards: tableName names the table of the board's posts.
CREATE TABLE Board (
    no int NOT NULL PRIMARY KEY,
    subject nvarchar(100) NOT NULL,
    tableName nvarchar(100) NOT NULL
)
GO
CREATE TABLE BoardPost (
    no int NOT NULL PRIMARY KEY,
    title nvarchar(200) NOT NULL,
    writerName nvarchar(50) NOT NULL,
    regDate datetime NOT NULL
)
GO
CREATE PROCEDURE SM_GetRootNode @checkVisible bit AS
SELECT * FROM SiteMap WHERE parentId = 0 AND (visible = 1 OR @checkVisible = 0)
GO
CREATE PROCEDURE SM_GetNodeByParentId @parentId int, @checkVisible bit AS
SELECT * FROM SiteMap WHERE parentId = @parentId AND (visible = 1 OR @checkVisible = 0) ORDER BY menuOrder
GO
CREATE PROCEDURE SM_GetBoardInfoByNo @no int AS
SELECT no, subject, tableName FROM Board WHERE no = @no
GO
