-- Sample source database for 003 (the migrator), in the plainest form its readers query: the
-- tables of the plain SQL in SourceDatabaseReader*.cs with SQL Server Compact column types, read
-- back through the SqlServerCe stand-in (values typed by declared column type).
-- Build it with:  sqlite3 <file> < tests/Part003.Tests/data/sample-source.sql
-- Folder and group keys are TextHelper.CreateHashString values: the hex of the name's UTF-8 bytes.

CREATE TABLE DatabaseSettings (SettingName NVARCHAR(256) PRIMARY KEY, SettingValue NTEXT);
INSERT INTO DatabaseSettings VALUES
  ('Settings', '{"DatabaseId":"5f0c6a52-3c1e-4f57-9a43-2b1d0c7e9a10","InstanceName":"data","IsDefaultInstanceName":false}'),
  ('LastCheckDate', '20200131');

CREATE TABLE Timelines (TimelineId INT PRIMARY KEY, TypeName NVARCHAR(256), DisplayName NVARCHAR(256),
  DisplayOrder INT, GenericTypeName NVARCHAR(256), SourceTypeName NVARCHAR(256), SourceAddress NVARCHAR(1024),
  UpdateInterval INT, TextData NTEXT);
INSERT INTO Timelines VALUES
  (1, 'ApplicationTimeline', 'Applications', 1, 'ApplicationTimeline', 'Local', NULL, 0, NULL),
  (2, 'ComputerUsageTimeline', 'Computer usage', 2, 'ComputerUsageTimeline', 'Local', NULL, 0, NULL);

CREATE TABLE Folders (FolderId INT PRIMARY KEY, DisplayName NVARCHAR(256), Color INT, FolderKey NVARCHAR(512), TimelineId INT);
INSERT INTO Folders VALUES
  (1, 'Editors', 255, hex('Editors'), 1),
  (2, 'Browsers', 65280, hex('Browsers'), 1);

CREATE TABLE Groups (GroupId INT PRIMARY KEY, Name NVARCHAR(256), Color INT, Icon16 IMAGE, Icon32 IMAGE,
  FolderId INT NULL, TextData NTEXT, GroupKey NVARCHAR(512), DeleteWhenNotUsed BIT, SkipColor BIT);
INSERT INTO Groups VALUES
  (1, 'Text editor', 255, NULL, NULL, 1, NULL, hex('Text editor'), 0, 0),
  (2, 'Web browser', 65280, NULL, NULL, 2, NULL, hex('Web browser'), 0, 0),
  (3, 'Terminal', 16711680, NULL, NULL, NULL, NULL, hex('Terminal'), 1, 0);

CREATE TABLE GroupLists (GroupListId INT PRIMARY KEY, GroupKey NVARCHAR(512));
INSERT INTO GroupLists VALUES (1, '1,2');

CREATE TABLE Activities (ActivityId INT PRIMARY KEY, ActivityKey NVARCHAR(512), TimelineId INT,
  StartDate DATETIME, EndDate DATETIME, GroupId INT, GroupDurations NTEXT, DatabaseProperties NTEXT, Flags INT);
INSERT INTO Activities VALUES
  (1, 'notes.txt', 1, '2020-01-31 08:00:00', '2020-01-31 08:30:00', 1, NULL,
    '<Properties><Item Name="Title" ValueType="String">notes.txt</Item></Properties>', 0),
  (2, 'example.org', 1, '2020-01-31 08:30:00', '2020-01-31 09:15:00', 2, NULL, NULL, 0),
  (3, 'shell', 1, '2020-01-31 09:15:00', '2020-01-31 09:20:00', 3, NULL, NULL, 0);

CREATE TABLE Statistics (StatisticsId INT PRIMARY KEY, StartDate DATETIME, EndDate DATETIME, StatisticsKey NVARCHAR(256),
  GroupId INT, GroupDuration INT, FolderId INT, FolderDuration INT, TimelineId INT);
CREATE TABLE TimeSheets (TimeSheetId INT PRIMARY KEY, Data NTEXT, IsDeleted BIT);
CREATE TABLE TagShortcuts (Id INT PRIMARY KEY, Data NTEXT);
CREATE TABLE documentcontent (sid NVARCHAR(256), content NTEXT, documentId NUMERIC);
