ALTER TABLE SoftwareAudit ADD loggerType int NULL
GO
