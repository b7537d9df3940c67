UPDATE DatabaseVersion SET databaseVersionNumber = 6 WHERE databaseVersionId = 1
GO
