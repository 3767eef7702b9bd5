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

-- Rows the source readings need (settings documents, a plug-in timeline, statistics, timesheets,
-- a tag shortcut, servers and tag sources).
INSERT INTO DatabaseSettings VALUES
  ('PinnedActivityTags', '{"PinnedTags":[{"Tags":["work","mail"],"Notes":"inbox"}]}'),
  ('LastActiveTagController', '{"ActiveTags":["work"],"IsRunning":false}'),
  ('StopwatchLastActiveTag', '{"Tags":["work"],"Notes":"stopwatch"}'),
  ('TimerLastDurations', '{"DurationList":[{"Key":"Break","Value":"00:05:00"}]}'),
  ('LastPomodoroTag', '{"WorkTag":{"Tags":["work"],"Notes":null},"BreakTag":{"Tags":["break"],"Notes":null}}'),
  ('RecentSearches', '{"Searches":[{"SearchText":"notes","TimelineId":1},{"SearchText":"gone","TimelineId":9}]}'),
  ('QuickBooksExportSettings', '{"JobItem":"J1","JobText":"Job","IsItemUnderJob":true,"Billable":1}'),
  ('JsonRenamedFoldersKeyValuePair', '[{"Key":"Editors","Value":"Text editors"}]'),
  ('OldRenamedFolderBrowsers', 'Web browsers');

INSERT INTO Timelines VALUES
  (3, 'GoogleCalendarTimeline', 'Calendar', 3, 'GoogleCalendarTimeline', 'Plugin', NULL, 15,
    '<GoogleCalendarTextData><GroupColor>3</GroupColor><TimelineKey>calendar-work</TimelineKey><CalendarName>Work</CalendarName></GoogleCalendarTextData>');

INSERT INTO Statistics VALUES (1, '2020-01-31 00:00:00', '2020-02-01 00:00:00', 'Day', 1, 1800, 1, 1800, NULL);

INSERT INTO TimeSheets VALUES
  (1, '{"Name":"Weekly","DateRangeViewSave":{"DateRangeType":1,"From":0,"To":0},"ColumnsViewSave":{"IncludeComments":true,"ColumnTypes":[0,1]},"TimelineSelectViewSave":{"SelectedTimelines":["1","9"]},"RoundViewSave":{"EnableRounding":true,"RoundingPrecision":15},"UseTimeFormat":true}', 0),
  (2, '{"Name":"Deleted"}', 1);

INSERT INTO TagShortcuts VALUES (1, '{"Key":"w","TagGroups":["work"],"Notes":null}');

CREATE TABLE Servers (Id INT PRIMARY KEY, Version BIGINT, Name NVARCHAR(256), Url NVARCHAR(1024), Guid NVARCHAR(64), LastConnected NVARCHAR(64));
INSERT INTO Servers VALUES (1, NULL, 'Not set up', NULL, '7a1c2e90-5b3d-4f6e-9c8a-1d2e3f4a5b6c', NULL);
INSERT INTO Servers VALUES (2, 3, 'Office', 'http://127.0.0.1:8080', '0d6f3b1e-2a44-4c1f-8e57-3f2b9a6c1d20', '2020-01-31T09:00:00');

CREATE TABLE TagSourceInstances (TagSourceIndex INT, SubIndex INT, TagSourceName NVARCHAR(256), TagSourceGuid NVARCHAR(64),
  DocumentGuid NVARCHAR(64), DocumentData NTEXT, DocumentDescription NVARCHAR(256));
INSERT INTO TagSourceInstances VALUES
  (1, 0, 'Server projects', 'Project', '7b1e9d2c-5a3f-4e8b-9c61-0f2d4a7e3b10', '{"ServerId":2}', 'Projects of the office server'),
  (3, 0, 'Old projects', 'Project', '5d2f8a1b-6c4e-4f90-8b3a-2e7c9d1f4a62', '{"ServerId":1}', 'Projects of the server never set up'),
  (2, 0, 'Clients', 'List', '3c8a1f6e-9b2d-4d47-a5e0-6e1b7c9d2f31', '{"Items":["Acme"]}', 'Client list');
CREATE TABLE TagSourceInstanceCaches (TagSourceIndex INT, SubIndex INT, TagSourceName NVARCHAR(256), TagSourceGuid NVARCHAR(64),
  DocumentGuid NVARCHAR(64), DocumentData NTEXT, DocumentDescription NVARCHAR(256), DocumentCacheId NVARCHAR(64), IsInCache BIGINT);
INSERT INTO TagSourceInstanceCaches VALUES
  (2, 0, 'Clients', 'List', '3c8a1f6e-9b2d-4d47-a5e0-6e1b7c9d2f31', '{"Tags":[{"Tags":["Acme","support"],"Notes":null,"DurationInSeconds":5400},{"Tags":["Acme"],"Notes":null}],"UnknownDurationInSeconds":600}', 'Client list', 'c2', 1);
INSERT INTO documentcontent VALUES ('DailyTimeEntryPerProject', '{"PluginOwnedTimeEntryIds":["7"],"Index1":"2020-01-31","Index2":"42"}', 1);

-- Rows the migration flow's rules need: group 4 repeats group 1 (same key, same folder), and group
-- list 2 holds groups that map onto the same new groups as list 1.
INSERT INTO Groups VALUES (4, 'Text editor', 255, NULL, NULL, 1, NULL, hex('Text editor'), 0, 0);
INSERT INTO GroupLists VALUES (2, '4,2');

-- A document timeline: its two built-in folders (web sites, files), a group in each, an activity each.
INSERT INTO Timelines VALUES (4, 'DocumentTimeline', 'Documents', 4, 'DocumentTimeline', 'Local', NULL, 0, NULL);
INSERT INTO Folders VALUES (3, 'Web sites', 100, hex('WebSite'), 4), (4, 'Files', 200, hex('File'), 4);
INSERT INTO Groups VALUES
  (5, 'example.com', 1, NULL, NULL, 3, NULL, hex('example.com'), 0, 0),
  (6, 'report.md', 2, NULL, NULL, 4, NULL, hex('report.md'), 0, 0);
INSERT INTO Activities VALUES
  (4, 'example.com', 4, '2020-01-31 08:00:00', '2020-01-31 08:10:00', 5, NULL, NULL, 0),
  (5, 'report.md', 4, '2020-01-31 08:10:00', '2020-01-31 08:20:00', 6, NULL, NULL, 0);
