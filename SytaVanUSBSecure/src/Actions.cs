namespace SytaVanUSBSecure
{
    /// <summary>
    /// Audit actions. Each number is the actionId of a row in the Actions table, whose actionName
    /// is the member's name.
    /// </summary>
    public enum Actions
    {
        SoftwareInstallation = 1,
        UserCreated = 2,
        UserEdited = 3,
        UserLogsIn = 4,
        UserLogsOut = 5,
        FailedLogIn = 6,
        UserPasswordChanged = 7,
        UserPasswordCreated = 8,
        SoftwareSettingsChanged = 9,
        UsersPasswordReset = 10,
        SytaVanSecureDatabaseMovedLocation = 11,
        LoggerIsInitialised = 12,
        LoggerIsStopped = 13,
        DataIsDownloaded = 14,
        CommentsAreAddedOrEdited = 15,
        DataIsApprovedOrUnaproved = 16,
        DataIsExported = 17,
        UserDisabled = 18,
        UserEnabled = 19,
        UsersExported = 20,
        SettingsExported = 21,
        SettingsImported = 22,
        UserImported = 23
    }
}
