-- Table of the visit log that SqlSimpleLogProvider writes and lists.
CREATE TABLE SimpleLog (
    PageName varchar(100) NOT NULL,
    UserIP varchar(20) NOT NULL,
    Time datetime NOT NULL
)
GO
