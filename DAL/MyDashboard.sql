-- Creates the MyDashboard database: sqlcmd -S .\SQLEXPRESS -E -i MyDashboard.sql
CREATE DATABASE MyDashboard
GO
USE MyDashboard
GO
CREATE TABLE TaskBoard (
    ID int IDENTITY(1,1) PRIMARY KEY,
    TaskFromDate datetime NOT NULL,
    TaskToDate datetime NULL,
    TaskInfo nvarchar(max) NULL,
    Active bit NOT NULL,
    Status nvarchar(50) NULL
)
GO
CREATE TABLE Settings (
    ID int IDENTITY(1,1) PRIMARY KEY,
    [Column] nvarchar(100) NOT NULL,
    [Value] nvarchar(max) NULL
)
GO
CREATE TABLE Reminders (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Subject nvarchar(max) NULL,
    StartDate datetime NULL,
    EndDate datetime NULL,
    Status nvarchar(10) NULL,
    Priority nvarchar(50) NULL,
    Active bit NOT NULL,
    ReminderType nvarchar(50) NULL
)
GO
CREATE TABLE Library (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Keywords nvarchar(max) NULL,
    [Content] nvarchar(max) NULL,
    Active bit NOT NULL,
    IsPrivate bit NULL
)
GO
CREATE FUNCTION dbo.SplitAll(@Separator nvarchar(10))
RETURNS TABLE
AS
RETURN
WITH Words (Data, Rest) AS (
    SELECT CAST(SUBSTRING(CONCAT(Keywords, @Separator), 1, CHARINDEX(@Separator, CONCAT(Keywords, @Separator)) - 1) AS nvarchar(4000)),
           CAST(SUBSTRING(CONCAT(Keywords, @Separator), CHARINDEX(@Separator, CONCAT(Keywords, @Separator)) + 1, 4000) AS nvarchar(4000))
    FROM Library
    WHERE Active = 1
    UNION ALL
    SELECT CAST(SUBSTRING(Rest, 1, CHARINDEX(@Separator, Rest) - 1) AS nvarchar(4000)),
           CAST(SUBSTRING(Rest, CHARINDEX(@Separator, Rest) + 1, 4000) AS nvarchar(4000))
    FROM Words
    WHERE Rest <> N''
)
SELECT Data FROM Words WHERE Data <> N''
GO
