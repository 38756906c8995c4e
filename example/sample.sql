-- Sample rows for the example site: both site maps, a board and its posts.
INSERT INTO SiteMap (id, parentId, url, title, description, iconFile, menuOrder, visible, roles, objectName, classParam, nodeObjectParam)
VALUES (1, 0, '~/Default.aspx', 'Home', 'Start page', NULL, 0, 1, NULL, 'SqlSiteMap.GeneralSiteMapNode, SqlSiteMap', NULL, NULL);
INSERT INTO SiteMap (id, parentId, url, title, description, iconFile, menuOrder, visible, roles, objectName, classParam, nodeObjectParam)
VALUES (2, 1, '', 'Community', NULL, NULL, 1, 1, NULL, 'SqlSiteMap.GeneralSiteMapNode, SqlSiteMap', NULL, NULL);
INSERT INTO SiteMap (id, parentId, url, title, description, iconFile, menuOrder, visible, roles, objectName, classParam, nodeObjectParam)
VALUES (3, 2, '', '', NULL, NULL, 1, 1, NULL, 'SqlSiteMap.BoardSiteMapNode, SqlSiteMap', NULL, 'boardNo=1;maximumChildNodes=2');
GO
INSERT INTO Board (no, subject, tableName) VALUES (1, 'Free board', 'BoardPost');
INSERT INTO BoardPost (no, title, writerName, regDate) VALUES (1, 'First post', 'kim', '2026-01-01 09:00:00');
INSERT INTO BoardPost (no, title, writerName, regDate) VALUES (2, 'Second post', 'lee', '2026-01-02 09:00:00');
INSERT INTO BoardPost (no, title, writerName, regDate) VALUES (3, 'Third post', 'park', '2026-01-03 09:00:00');
GO
INSERT INTO SsmSiteMap (id, parentId, url, title, description, iconFile, menuOrder, visible) VALUES (1, 0, '~/Default.aspx', 'Start', NULL, NULL, 0, 1);
INSERT INTO SsmSiteMap (id, parentId, url, title, description, iconFile, menuOrder, visible) VALUES (2, 1, '~/About.aspx', 'About', NULL, NULL, 2, 1);
INSERT INTO SsmSiteMap (id, parentId, url, title, description, iconFile, menuOrder, visible) VALUES (3, 1, '~/News.aspx', 'News', NULL, NULL, 1, 1);
INSERT INTO SsmSiteMap (id, parentId, url, title, description, iconFile, menuOrder, visible) VALUES (4, 1, '~/Draft.aspx', 'Draft', NULL, NULL, 3, 0);
GO
