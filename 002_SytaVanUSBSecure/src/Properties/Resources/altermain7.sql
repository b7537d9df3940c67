UPDATE DatabaseVersion SET databaseVersionNumber = 7 WHERE databaseVersionId = 1
GO
