CREATE TABLE DatabaseVersion (databaseVersionId int NOT NULL PRIMARY KEY, databaseVersionNumber int NOT NULL)
GO
INSERT INTO DatabaseVersion (databaseVersionId, databaseVersionNumber) VALUES (1, 9)
GO
CREATE TABLE SoftwareSettings (softwareSettingsId int NOT NULL PRIMARY KEY, companyName nvarchar(100) NULL, companyLogo nvarchar(255) NULL, installationName nvarchar(100) NULL, saveFileLocation nvarchar(255) NULL, defaultDownloadDataLocation nvarchar(255) NULL, defaultExportDataLocation nvarchar(255) NULL, defaultPassword nvarchar(100) NULL, passwordInterval int NOT NULL DEFAULT 7, autoLogoutTime int NOT NULL DEFAULT 3600, ES_GUID uniqueidentifier NOT NULL, PC_GUID uniqueidentifier NULL)
GO
CREATE TABLE EmailSettings (emailSettingsId int NOT NULL PRIMARY KEY, outgoingSMTPServer nvarchar(255) NULL, outgoingSMTPPortNumber int NULL, username nvarchar(255) NULL, password nvarchar(255) NULL, fromAddress nvarchar(255) NULL, enableSecureConnection bit NOT NULL DEFAULT 0)
GO
CREATE TABLE AdminEmails (emailAddress nvarchar(255) NOT NULL)
GO
CREATE TABLE Users (userId int IDENTITY (1,1) PRIMARY KEY, username nvarchar(100) NOT NULL, firstName nvarchar(100) NOT NULL, surname nvarchar(100) NOT NULL, password nvarchar(200) NULL, salt nvarchar(200) NULL, userType smallint NOT NULL DEFAULT 0, userRights int NOT NULL DEFAULT 0, active bit NOT NULL DEFAULT 1, USER_GUID uniqueidentifier NULL, passwordLastResetDate datetime NULL, incorrectLoginCount int NOT NULL DEFAULT 0, successfulLoginDate datetime NULL)
GO
INSERT INTO Users (username, firstName, surname, password, salt, userType, userRights, active) VALUES ('nonuserfailedlogincount*', 'imnotarealuser', 'justignoreme', '', '', 0, 0, 0)
GO
CREATE TABLE Actions (actionId int NOT NULL PRIMARY KEY, actionName nvarchar(100) NOT NULL)
GO
INSERT INTO Actions (actionId, actionName) VALUES (1, 'SoftwareInstallation')
GO
INSERT INTO Actions (actionId, actionName) VALUES (2, 'UserCreated')
GO
INSERT INTO Actions (actionId, actionName) VALUES (3, 'UserEdited')
GO
INSERT INTO Actions (actionId, actionName) VALUES (4, 'UserLogsIn')
GO
INSERT INTO Actions (actionId, actionName) VALUES (5, 'UserLogsOut')
GO
INSERT INTO Actions (actionId, actionName) VALUES (6, 'FailedLogIn')
GO
INSERT INTO Actions (actionId, actionName) VALUES (7, 'UserPasswordChanged')
GO
INSERT INTO Actions (actionId, actionName) VALUES (8, 'UserPasswordCreated')
GO
INSERT INTO Actions (actionId, actionName) VALUES (9, 'SoftwareSettingsChanged')
GO
INSERT INTO Actions (actionId, actionName) VALUES (10, 'UsersPasswordReset')
GO
INSERT INTO Actions (actionId, actionName) VALUES (11, 'SytaVanSecureDatabaseMovedLocation')
GO
INSERT INTO Actions (actionId, actionName) VALUES (12, 'LoggerIsInitialised')
GO
INSERT INTO Actions (actionId, actionName) VALUES (13, 'LoggerIsStopped')
GO
INSERT INTO Actions (actionId, actionName) VALUES (14, 'DataIsDownloaded')
GO
INSERT INTO Actions (actionId, actionName) VALUES (15, 'CommentsAreAddedOrEdited')
GO
INSERT INTO Actions (actionId, actionName) VALUES (16, 'DataIsApprovedOrUnaproved')
GO
INSERT INTO Actions (actionId, actionName) VALUES (17, 'DataIsExported')
GO
INSERT INTO Actions (actionId, actionName) VALUES (18, 'UserDisabled')
GO
INSERT INTO Actions (actionId, actionName) VALUES (19, 'UserEnabled')
GO
INSERT INTO Actions (actionId, actionName) VALUES (20, 'UsersExported')
GO
INSERT INTO Actions (actionId, actionName) VALUES (21, 'SettingsExported')
GO
INSERT INTO Actions (actionId, actionName) VALUES (22, 'SettingsImported')
GO
INSERT INTO Actions (actionId, actionName) VALUES (23, 'UserImported')
GO
CREATE TABLE SoftwareAudit (softwareAuditId int IDENTITY (1,1) PRIMARY KEY, userId int NULL, USER_GUID uniqueidentifier NULL, actionId int NOT NULL, action nvarchar(100) NULL, eventDateTime datetime NOT NULL, companyName nvarchar(100) NULL, userFullName nvarchar(200) NULL, comments ntext NULL, PC_GUID uniqueidentifier NULL, ES_GUID uniqueidentifier NULL, SD_GUID uniqueidentifier NULL, serial nvarchar(20) NULL, sessionNo int NULL, loggerType int NULL)
GO
CREATE TABLE Sessions (SD_GUID uniqueidentifier NOT NULL, sessionNo int NULL, sessionDatabaseFileName nvarchar(255) NULL, sessionDatabaseFileLocation nvarchar(500) NULL)
GO
