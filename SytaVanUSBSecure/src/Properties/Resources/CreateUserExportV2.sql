CREATE TABLE UserExportData (userId int NOT NULL, username nvarchar(100) NOT NULL, firstName nvarchar(100) NOT NULL, surname nvarchar(100) NOT NULL, userRights int NOT NULL, userType smallint NOT NULL, USER_GUID uniqueidentifier NOT NULL, PC_GUID uniqueidentifier NULL, ES_GUID uniqueidentifier NULL, installationName nvarchar(100) NULL, active bit NOT NULL)
GO
CREATE TABLE SoftwareExportData (softwareRowId int IDENTITY (1,1) PRIMARY KEY, companyNameSelected bit NOT NULL DEFAULT 0, defaultDownloadSelected bit NOT NULL DEFAULT 0, autoLogOutSelected bit NOT NULL DEFAULT 0, emailSettingsSelected bit NOT NULL DEFAULT 0, companyName nvarchar(100) NULL, installationName nvarchar(100) NULL, defaultDownloadDataLocation nvarchar(255) NULL, defaultExportDataLocation nvarchar(255) NULL, autoLogoutTime int NULL, passwordInterval int NULL, databaseVersionNumber int NULL, PC_GUID uniqueidentifier NULL, ES_GUID uniqueidentifier NULL, emailSettingsId int NULL, outGoingSMTPServer nvarchar(255) NULL, outGoingSMTPPortNumber int NULL, username nvarchar(255) NULL, password nvarchar(255) NULL, fromAddress nvarchar(255) NULL, enableSecureConnection bit NULL)
GO
CREATE TABLE UsersExportDatabaseVersion (usersExportDatabaseVersionId int NOT NULL PRIMARY KEY, usersExportDatabaseVersionNumber int NOT NULL)
GO
INSERT INTO UsersExportDatabaseVersion (usersExportDatabaseVersionId, usersExportDatabaseVersionNumber) VALUES (1, 2)
GO
CREATE TABLE AdminEmails (emailAddress nvarchar(255) NOT NULL)
GO
