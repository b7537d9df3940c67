UPDATE DatabaseVersion SET databaseVersionNumber = 8 WHERE databaseVersionId = 1
GO
