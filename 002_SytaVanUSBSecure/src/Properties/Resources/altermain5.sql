UPDATE DatabaseVersion SET databaseVersionNumber = 5 WHERE databaseVersionId = 1
GO
