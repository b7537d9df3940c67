/*
 * Runs DBDataFunctions against real database files that TestDatabase builds, then checks the rows
 * left behind with TestDatabase's raw Scalar, Count and Execute queries and its Session and
 * UsersExport views of other files. Each test starts from Fresh, a newly scripted main database,
 * or from WithAdmin, where an administrator named admin with password secret1 is already logged in
 * as globalClass.LoggedInUser. Several data-layer calls read or fill globalClass statics such as
 * MainSoftwareSettings and SMTPSettings, so tests reload those after saving settings and before
 * the calls that depend on them. Mail paths are checked against a local SmtpListener, and export
 * files go to the temp folder and are deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using SytaVanUSBSecure;
using Xunit;

/// <summary>
/// The main program's data layer, DBDataFunctions, on databases made by its own scripts.
/// </summary>
public class DataLayerTests
{
    [Fact]
    public void StartCreatesTheMainDatabaseWithItsSeedRows()
    {
        // Fresh leaves a newly scripted main database, and the checks below read its seed rows
        // directly rather than through the data layer.
        DBDataFunctions db = TestDatabase.Fresh();
        string errorcode = "";

        Assert.True(File.Exists(TestDatabase.MainDatabase));
        // The script stamps schema version 9, the same version the upgrade test expects after
        // upgrading.
        Assert.Equal(9, Convert.ToInt32(TestDatabase.Scalar("SELECT databaseVersionNumber FROM DatabaseVersion WHERE databaseVersionId = 1")));
        // Each Actions enum member needs a row whose id is its integer value and whose name is its
        // member name.
        foreach (Actions action in Enum.GetValues(typeof(Actions)))
            Assert.Equal(action.ToString(), TestDatabase.Scalar("SELECT actionName FROM Actions WHERE actionId = @p0", (int)action));
        // One inactive sentinel user exists from the start; later tests count failed logins of
        // unknown names on it.
        Assert.Equal(1, TestDatabase.Count("Users", "username = 'nonuserfailedlogincount*' AND active = 0"));
        // CheckFirstRun stays true on the seeded database and turns false once an administrator
        // has been saved.
        Assert.True(db.CheckFirstRun(ref errorcode));

        db.SaveAdminAndEmailSettings("admin", "Ada", "Admin", "secret1", 0, "", 0, "", "", "", false, true);
        Assert.False(db.CheckFirstRun(ref errorcode));
    }

    [Fact]
    public void StartUpgradesAnOlderDatabaseAndRefusesOneBelowVersion4()
    {
        DBDataFunctions db = TestDatabase.Fresh();
        string errorcode = "";
        // Dropping loggerType and lowering the version number makes the file look like a version 4
        // database.
        TestDatabase.Execute("ALTER TABLE SoftwareAudit DROP COLUMN loggerType");
        TestDatabase.Execute("UPDATE DatabaseVersion SET databaseVersionNumber = 4");

        // VerifyDatabaseExists upgrades the file in place from 4 to 9; errorcode doubles as the
        // assertion message so a failure shows the reason.
        Assert.True(db.VerifyDatabaseExists(ref errorcode), errorcode);
        Assert.Equal(9, Convert.ToInt32(TestDatabase.Scalar("SELECT databaseVersionNumber FROM DatabaseVersion")));
        // The re-added loggerType column holds no values for audit rows that already existed.
        Assert.Equal(0, TestDatabase.Count("SoftwareAudit", "loggerType IS NOT NULL"));

        // At version 3 the call fails and errorcode names the version as not supported.
        TestDatabase.Execute("UPDATE DatabaseVersion SET databaseVersionNumber = 3");
        Assert.False(db.VerifyDatabaseExists(ref errorcode));
        Assert.Contains("not supported", errorcode);
    }

    [Fact]
    public void CheckFirstRunReportsAMissingDatabase()
    {
        TestDatabase.Fresh();
        File.Delete(TestDatabase.MainDatabase);
        string errorcode = "";
        // The flag is cleared first so that the assertion below proves CheckFirstRun itself set
        // it.
        globalClass.MainDatabaseNotFound = false;

        Assert.False(new DBDataFunctions().CheckFirstRun(ref errorcode));
        Assert.True(globalClass.MainDatabaseNotFound);
        Assert.Contains("DB not found", errorcode);
    }

    [Fact]
    public void FirstRunCreatesTheAdministratorSettingsAndAudit()
    {
        DBDataFunctions db = TestDatabase.Fresh();
        // The mail server, port, account, password, sender and SSL flag go to EmailSettings in the
        // same call, and the return value is the new administrator's userId.
        int adminId = db.SaveAdminAndEmailSettings("admin", "Ada", "Admin", "secret1", 0, "smtp.local", 25, "mailer", "pw", "from@local", true, false);

        Assert.True(adminId > 0);
        User admin = db.UserForId(adminId);
        Assert.True(admin.IsAdministrator(admin));
        Assert.NotEqual(Guid.Empty, admin.UserGUID);
        // The stored password differs from the plain text, and a non-empty salt is stored beside
        // it.
        Assert.NotEqual("secret1", TestDatabase.Scalar("SELECT password FROM Users WHERE userId = @p0", adminId));
        Assert.NotEqual("", TestDatabase.Scalar("SELECT salt FROM Users WHERE userId = @p0", adminId));
        // Saving the first administrator also gives the installation an ES_GUID in the global
        // settings.
        Assert.NotEqual(Guid.Empty, globalClass.MainSoftwareSettings.ES_GUID);
        Assert.Equal("smtp.local", TestDatabase.Scalar("SELECT outgoingSMTPServer FROM EmailSettings"));
        // Exactly one action 2 row is tied to the new administrator and exactly one action 1 row
        // exists.
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 2 AND userId = @p0", adminId));
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 1"));
    }

    [Fact]
    public void LogInChecksThePasswordAndAuditsBothOutcomes()
    {
        DBDataFunctions db = TestDatabase.WithAdmin();
        int adminId = globalClass.LoggedInUser.UserId;

        // A wrong password returns 0, raises incorrectLoginCount from 0 to 1 and audits action 6
        // against that user.
        Assert.Equal(0, db.Login("admin", "wrong1"));
        Assert.Equal(1, Convert.ToInt32(TestDatabase.Scalar("SELECT incorrectLoginCount FROM Users WHERE userId = @p0", adminId)));
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 6 AND userId = @p0", adminId));

        // The username match ignores case; success returns the userId, sets the count back to 0
        // and audits action 4.
        Assert.Equal(adminId, db.Login("ADMIN", "secret1"));
        Assert.Equal(0, Convert.ToInt32(TestDatabase.Scalar("SELECT incorrectLoginCount FROM Users WHERE userId = @p0", adminId)));
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 4 AND userId = @p0", adminId));

        // An unknown name is still audited, with no user GUID and the full name UNKNOWN.
        Assert.Equal(0, db.Login("nobody", "secret1"));
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 6 AND USER_GUID IS NULL AND userFullName = 'UNKNOWN'"));

        // CheckLogin returns the same ids as Login; across these three calls exactly one more
        // action 4 row appears, two in all.
        Assert.Equal(adminId, db.CheckLogin("admin", "secret1"));
        Assert.Equal(0, db.CheckLogin("admin", "wrong1"));
        db.LogThisUserIn(globalClass.LoggedInUser);
        Assert.Equal(2, TestDatabase.Count("SoftwareAudit", "actionId = 4"));

        // Without e-mail settings the third failure's mail can't go, and its audit says so.
        for (int i = 0; i < 3; i++)
            db.Login("admin", "wrong" + i);
        // Traced: the failure at the start left the count at 1 and the success reset it to 0, so
        // the loop's failures count 1, 2 and 3, and only the third tries to mail.
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 6 AND comments = 'Email sending failed'"));
    }

    [Fact]
    public void EveryThirdFailedLogInMailsTheAdministrators()
    {
        DBDataFunctions db = TestDatabase.WithAdmin();
        using (SmtpListener smtp = new SmtpListener())
        {
            // Mail goes to the listener's port without SSL; the settings are reloaded into
            // globalClass because the mail path reads them there, as the end of the e-mail test
            // shows.
            db.SaveEmailSettings("127.0.0.1", smtp.Port, "mailer", "pw", "alerts@example.com", false);
            db.SaveAdminEmails(new List<string> { "boss@example.com" });
            globalClass.SMTPSettings = db.GetSmtpSettings();

            // The admin's count runs 1 to 4; the third failure sends the one message and the
            // fourth sends none.
            for (int i = 0; i < 4; i++)
                db.Login("admin", "wrong" + i);

            Assert.Single(smtp.Messages);
            Assert.Contains("Log in Failure", smtp.Messages[0]);
            Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 6 AND comments = 'Email sent successfully'"));

            // Failures of unknown names count on the sentinel row; its count starts at 0.
            for (int i = 0; i < 4; i++)
                db.Login("stranger", "x1");
            // Same trace on the sentinel: four failures of stranger send one more message, two in
            // all, and the audit names the login that was tried.
            Assert.Equal(2, smtp.Messages.Count);
            Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 6 AND comments = 'Login Name: stranger, Email sent successfully'"));
        }
    }

    [Fact]
    public void PasswordsAreCheckedSaltedChangedResetAndExpire()
    {
        DBDataFunctions db = TestDatabase.WithAdmin();
        // Letters alone are rejected while letters mixed with digits pass.
        Assert.True(db.ValidPassword("abc123"));
        Assert.False(db.ValidPassword("abcdef"));

        string password = "abc123", salt = "";
        // With true a new salt is made and handed back through salt while password becomes its
        // hash; with false the given salt is reused, so the same input gives the same hash.
        Assert.True(db.EncryptPasswordWithSalt(ref password, ref salt, true));
        string again = "abc123";
        db.EncryptPasswordWithSalt(ref again, ref salt, false);
        Assert.Equal(password, again);

        // default1 becomes the default password and 30 the password interval; the settings are
        // reloaded into globalClass so the calls below see them.
        db.SaveSoftwareSettings("Acme", "", "Lab", "", "default1", 30, 3600, "", "");
        globalClass.MainSoftwareSettings = db.GetSoftwareSettings();
        int userId = db.AddUser("bob", "Bob", "Builder", "default1", 16, true);

        // A user created with the default password is flagged: CheckIfNeedNewPassword returns the
        // userId, and returns 0 once a real password is set.
        Assert.Equal(userId, db.CheckIfNeedNewPassword("bob"));
        Assert.True(db.UserForId(userId).NeedsNewPassword);
        // The long pass phrase is accepted, lets bob log in and is audited once with action 8.
        Assert.True(db.UpdateUserPassword(userId, "a long pass phrase of more than forty characters 9", Actions.UserPasswordCreated));
        Assert.Equal(userId, db.Login("bob", "a long pass phrase of more than forty characters 9"));
        Assert.Equal(0, db.CheckIfNeedNewPassword("bob"));
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 8 AND userId = @p0", userId));

        // Moving passwordLastResetDate far behind the 30-day interval makes the password expired
        // through both UserForId and GetUsersDictionary.
        TestDatabase.Execute("UPDATE Users SET passwordLastResetDate = @p0 WHERE userId = @p1", new DateTime(2020, 1, 1), userId);
        User expired = db.UserForId(userId);
        Assert.True(expired.PasswordExpired && expired.NeedsPasswordReset);
        Assert.True(db.GetUsersDictionary(false)[expired.UserGUID.ToString()].PasswordExpired);

        // ResetUserPassword makes the user need a new password again and writes one action 10
        // audit.
        Assert.True(db.ResetUserPassword(userId));
        Assert.Equal(userId, db.CheckIfNeedNewPassword("bob"));
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 10"));
    }

    [Fact]
    public void UserAccountsAreAddedEditedListedAndFound()
    {
        DBDataFunctions db = TestDatabase.WithAdmin();
        int adminId = globalClass.LoggedInUser.UserId;
        // Rights 2 | 16 give the logger-initialise and add/edit-comments rights but not export, as
        // checked below.
        int bobId = db.AddUser("bob", "Bob", "Builder", "pw", 2 | 16, true);

        // Both name checks ignore case, and the id passed is left out of the search so a user
        // doesn't clash with itself.
        Assert.False(db.CheckUsernameAvailable(0, "BOB"));
        Assert.True(db.CheckUsernameAvailable(bobId, "bob"));
        Assert.False(db.CheckFirstNameSurnameComboAvailable(0, "bob", "builder"));
        Assert.True(db.CheckFirstNameSurnameComboAvailable(0, "Bob", "Other"));
        // AddUser's newest action 2 audit is tied to the logged-in administrator and spells out
        // the rights granted.
        Assert.Contains("Add/edit comments:Yes", (string)TestDatabase.Scalar("SELECT comments FROM SoftwareAudit WHERE actionId = 2 AND userId = @p0 ORDER BY softwareAuditId DESC", adminId));

        User bob = db.UserForUsername("bob");
        Assert.Equal(bobId, bob.UserId);
        Assert.True(bob.CanInitialiseLogger(bob) && bob.CanAddEditComments(bob) && !bob.CanExportData(bob));
        Assert.Equal(bobId, db.UserForUserGuid(bob.UserGUID).UserId);
        Assert.Equal(new[] { "admin", "bob" }, db.GetListOfUsernames().OrderBy(n => n));
        Assert.Equal(2, db.GetUsersDictionary(false).Count);
        Assert.Equal(2, db.UsersList(false).Count);
        Assert.Equal(bob.UserGUID, db.UsersList(false).Single(u => u.UserId == bobId).UserGUID);

        // bob isn't an administrator yet, so the admin has no other.
        Assert.False(db.IsThereAnotherAdmin(adminId));
        // Gives bob administrator rights but makes him inactive; an inactive administrator still
        // doesn't count as another admin, and UsersDictionary(true) then returns a single user.
        Assert.True(db.UpdateUser(bobId, "bob", "Robert", "Builder", globalClass.ADMINRIGHTSVALUE, false, true, true, false));
        Assert.Equal("Robert", db.UserForId(bobId).FirstName);
        Assert.False(db.UserForId(bobId).Active);
        Assert.False(db.IsThereAnotherAdmin(adminId));
        Assert.Single(db.UsersDictionary(true));
        // That one update writes one audit each for actions 3, 10 and 18.
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 3"));
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 10"));
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 18"));

        // Reactivated with the last flag set, bob now counts as another administrator, and action
        // 19 is audited.
        Assert.True(db.UpdateUser(bobId, "bob", "Robert", "Builder", globalClass.ADMINRIGHTSVALUE, true, false, false, true));
        Assert.True(db.IsThereAnotherAdmin(adminId));
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 19"));
        // A call that changes the login name returns false.
        Assert.False(db.UpdateUser(bobId, "notbob", "Robert", "Builder", 0, true, false, false, false));
    }

    [Fact]
    public void SoftwareSettingsAreSavedAndReadBack()
    {
        DBDataFunctions db = TestDatabase.WithAdmin();
        // The seeded password interval is 7 before any save; SaveSoftwareSettings returns 1 on
        // success.
        Assert.Equal(7, globalClass.MainSoftwareSettings.PasswordInterval);
        Assert.Equal(1, db.SaveSoftwareSettings("Acme", "", "Lab 1", "", "default1", 30, 3600, "/downloads", "/exports"));

        MainSoftwareSettings settings = db.GetSoftwareSettings();
        Assert.Equal("Acme", settings.CompanyName);
        Assert.Equal("Lab 1", settings.InstallationName);
        Assert.Equal(30, settings.PasswordInterval);
        Assert.Equal("/exports", settings.DefaultExportDataLocation);
        // The database version is read back together with the settings.
        Assert.Equal(9, settings.DatabaseVersion);
        // The action 9 audit renders 3600 seconds of auto logout as the text 1 hour.
        Assert.Contains("Auto logout:1 hour", (string)TestDatabase.Scalar("SELECT comments FROM SoftwareAudit WHERE actionId = 9"));
    }

    [Fact]
    public void EmailSettingsAndTheAdministratorsAddressesSendRealMail()
    {
        DBDataFunctions db = TestDatabase.WithAdmin();
        string error = "";
        // With no EmailSettings row yet, GetSmtpSettings returns null.
        Assert.Null(db.GetSmtpSettings());

        using (SmtpListener smtp = new SmtpListener())
        {
            Assert.Equal(1, db.SaveEmailSettings("127.0.0.1", smtp.Port, "mailer", "pw", "alerts@example.com", false));
            // The leading space on the first address is trimmed when it is saved.
            Assert.True(db.SaveAdminEmails(new List<string> { " one@example.com", "two@example.com" }));
            Assert.Equal(new[] { "one@example.com", "two@example.com" }, db.GetAdminEmails());
            globalClass.SMTPSettings = db.GetSmtpSettings();
            Assert.Equal(smtp.Port, globalClass.SMTPSettings.SMTPOutgoingServerPort);

            Dictionary<Stream, string> attachments = new Dictionary<Stream, string> { { new MemoryStream(new byte[] { 1, 2, 3 }), "readings.txt" } };
            // Sends to both administrator addresses at high priority with one attachment; the
            // listener sees one message with two recipients.
            Assert.True(new Tools().SendEmail("", globalClass.SMTPSettings.SMPTPTo, "Subject line", "Body text", true, attachments, ref error), error);
            Assert.Single(smtp.Messages);
            Assert.Equal(2, smtp.Recipients.Count);
            Assert.Contains("Subject line", smtp.Messages[0]);
            Assert.Contains("readings.txt", smtp.Messages[0]);
            Assert.Contains("X-Priority: 1", smtp.Messages[0]);
        }

        // With no settings loaded, SendEmail still returns true but leaves the reason in error.
        globalClass.SMTPSettings = null;
        Assert.True(new Tools().SendEmail("", new List<string> { "a@b.c" }, "s", "m", false, ref error));
        Assert.Equal("Email settings have not been entered", error);
    }

    [Fact]
    public void SoftwareAuditRowsAreWrittenAndFoundBySession()
    {
        DBDataFunctions db = TestDatabase.WithAdmin();
        User admin = globalClass.LoggedInUser;
        Guid pc = Guid.NewGuid(), es = Guid.NewGuid(), sd = Guid.NewGuid();

        Assert.True(db.AddSoftwareAudit(admin.UserId, Actions.DataIsExported, "plain"));
        Assert.True(db.AddSoftwareAudit(admin.UserId, Actions.DataIsExported, "guids", pc, es));
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "comments = 'guids' AND PC_GUID = @p0", pc));
        // The full overload also carries user and company details, the three GUIDs, serial,
        // session number and logger type.
        Assert.True(db.AddSoftwareAudit(admin.UserId, Actions.LoggerIsInitialised, "start", admin.UserGUID, DateTime.Now, "Acme", admin.FullName, pc, es, sd, "1234", 7L, 30));

        // Serial 1234 is stored left-padded with zeros to nine characters, 000001234, and the
        // action's name is stored beside its id.
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "serial = '000001234' AND loggerType = 30 AND action = 'LoggerIsInitialised'"));
        // The lookup needs the action, session number, serial and SD GUID to match together, so a
        // different action on the same session is not found.
        Assert.True(db.DoesActionExistForSessionAndSerialAndSDGUID(Actions.LoggerIsInitialised, 7, "1234", sd));
        Assert.False(db.DoesActionExistForSessionAndSerialAndSDGUID(Actions.LoggerIsStopped, 7, "1234", sd));
        Assert.True(db.IsLoggerSessionGUIDInMainSoftwareAudit(sd));
        Assert.False(db.IsLoggerSessionGUIDInMainSoftwareAudit(Guid.NewGuid()));
    }

    [Fact]
    public void SessionFilesAreCreatedFilledAndAudited()
    {
        DBDataFunctions db = TestDatabase.WithAdmin();
        User admin = globalClass.LoggedInUser;
        Guid sd = Guid.NewGuid();
        string session = Path.Combine(TestDatabase.DataFolder, "session1.els");
        db.AddSoftwareAudit(admin.UserId, Actions.DataIsDownloaded, "download", admin.UserGUID, DateTime.Now, "Acme", admin.FullName, Guid.Empty, Guid.Empty, sd, "42", 3L, 30);

        // Creating the file registers it in the main Sessions table and seeds its SessionAudit
        // with action 14, 12 and 13 rows, the last two also written to the main SoftwareAudit.
        Assert.True(db.CreateSessionDatabase(session, sd, 3, "session1.els", TestDatabase.DataFolder, "", "42", null));
        Assert.Equal(1, TestDatabase.Count("Sessions", "SD_GUID = @p0 AND sessionDatabaseFileName = 'session1.els'", sd));
        Assert.Equal(1, TestDatabase.Session(session).Count("SessionAudit", "actionId = 14"));
        // Serial 42 is padded to 000000042 here, as in the main audit.
        Assert.Equal(1, TestDatabase.Session(session).Count("SessionAudit", "actionId = 12 AND serial = '000000042'"));
        Assert.Equal(1, TestDatabase.Session(session).Count("SessionAudit", "actionId = 13"));
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 12 AND SD_GUID = @p0", sd));
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 13 AND SD_GUID = @p0", sd));

        Assert.True(db.AddSessionHeaderData(session, sd, 3, "session1.els", "Fridge", "Temperature (°C)", "8", "2", null, null, null, null, "Batch", null, null, null, null, "42", 30));
        // The match needs the session number as well as the SD GUID and serial, so session 4 is
        // not the same file.
        Assert.True(db.IsThisTheSameDownloadFileForSession(3, sd, "000000042", session));
        Assert.False(db.IsThisTheSameDownloadFileForSession(4, sd, "000000042", session));

        DateTime start = new DateTime(2026, 1, 2, 3, 4, 5);
        Assert.True(db.AddSessionDownloadData(session, sd, 3, 1, start, 4.5f, 8f, 2f, null, null, null, null, "B1", null, null, null, null, "42"));
        // GetBlankDownloadData returns the empty SessionDownloadData schema, with readings typed
        // as double, for adding rows in bulk.
        DataTable readings = db.GetBlankDownloadData(session);
        Assert.Equal(typeof(double), readings.Columns["ch1Reading"].DataType);
        for (int i = 2; i <= 3; i++)
        {
            DataRow row = readings.NewRow();
            row["downloadRowId"] = i; row["SD_GUID"] = sd; row["sessionNo"] = 3; row["readingTime"] = start.AddMinutes(i);
            row["ch1Reading"] = 5.0 + i; row["loggerSerialNumber"] = "42";
            readings.Rows.Add(row);
        }
        // Rows 2 and 3 get readings of 5.0 + i, so row 3 holds 8.0; with row 1 the file holds
        // three readings, each with a padded serial.
        Assert.True(db.InsertSessionDateSqlCeUpdatableRecord(session, readings));
        Assert.Equal(3, TestDatabase.Session(session).Count("SessionDownloadData", "loggerSerialNumber = '000000042'"));
        Assert.Equal(8.0, Convert.ToDouble(TestDatabase.Session(session).Scalar("SELECT ch1Reading FROM SessionDownloadData WHERE downloadRowId = 3")));

        Assert.True(db.AddSessionAudit(admin.UserId, Actions.CommentsAreAddedOrEdited, "note", sd, "42", 3, session, DateTime.Now, admin.UserGUID, "Acme", admin.FullName, Guid.Empty, Guid.Empty));
        Assert.True(db.AddSoftwareAndSessionToSoftwareAudit(admin.UserId, Actions.DataIsExported, "both", sd, "42", 3, session, DateTime.Now, admin.UserGUID, "Acme", admin.FullName, Guid.Empty, Guid.Empty, 30));
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "comments = 'both'"));
        // Three seeded rows plus the session audit and the combined audit make five; the true flag
        // narrows the list to three of them.
        Assert.Equal(5, db.GetPreviousSessionAuditFromFile(session).Rows.Count);
        Assert.Equal(3, db.GetPreviousSessionAuditFromFile(session, true).Rows.Count);
    }

    [Fact]
    public void ASessionFileMadeAgainSkipsAuditRowsItAlreadyHolds()
    {
        DBDataFunctions db = TestDatabase.WithAdmin();
        User admin = globalClass.LoggedInUser;
        Guid sd = Guid.NewGuid();
        string first = Path.Combine(TestDatabase.DataFolder, "first.els"), second = Path.Combine(TestDatabase.DataFolder, "second.els");
        db.AddSoftwareAudit(admin.UserId, Actions.DataIsDownloaded, "download", admin.UserGUID, DateTime.Now, "Acme", admin.FullName, Guid.Empty, Guid.Empty, sd, "42", 3L, 30);
        db.CreateSessionDatabase(first, sd, 3, "first.els", TestDatabase.DataFolder, "", "42", null);

        // The second file gets the first file's filtered audit and false, and ends with no action
        // 14 row while still being registered in Sessions.
        Assert.True(db.CreateSessionDatabase(second, sd, 3, "second.els", TestDatabase.DataFolder, "", "42", db.GetPreviousSessionAuditFromFile(first, true), false));
        Assert.Equal(0, TestDatabase.Session(second).Count("SessionAudit", "actionId = 14"));
        Assert.Equal(1, TestDatabase.Count("Sessions", "SD_GUID = @p0 AND sessionDatabaseFileName = 'second.els'", sd));

        // Without the main database the new file can't be filled, and that is reported.
        File.Delete(TestDatabase.MainDatabase);
        Assert.False(db.CreateSessionDatabase(Path.Combine(TestDatabase.DataFolder, "third.els"), sd, 3, "third.els", TestDatabase.DataFolder, "", "42", null));
    }

    [Fact]
    public void UsersAndSettingsAreExportedAndImportedOnAnotherInstallation()
    {
        DBDataFunctions db = TestDatabase.WithAdmin();
        db.SaveSoftwareSettings("Acme", "", "Lab 1", "", "default1", 30, 1800, "/downloads", "/exports");
        globalClass.MainSoftwareSettings = db.GetSoftwareSettings();
        db.AddUser("bob", "Bob", "Builder", "pw", 16, true);
        db.AddUser("cat", "Cat", "Stevens", "pw", 64, true);
        Dictionary<string, User> users = db.GetUsersDictionary(false);
        foreach (User user in users.Values)
            user.UserIsSelected = true;
        string export = Path.Combine(Path.GetTempPath(), "users-" + Guid.NewGuid() + ".els");
        string reason = "";

        // Users-only export to a throwaway file: the action 20 audit names the exported users, and
        // no action 21 settings audit is written.
        Assert.True(db.CreateUsersExportDatabase(export + ".users", users, false, false, false, false, true, false, ref reason), reason);
        Assert.Contains("bob", (string)TestDatabase.Scalar("SELECT comments FROM SoftwareAudit WHERE actionId = 20"));
        Assert.Equal(0, TestDatabase.Count("SoftwareAudit", "actionId = 21"));
        File.Delete(export + ".users");

        // Exports the same users with settings; the file holds three user rows, admin included,
        // and the action 21 audit lists the company name.
        Assert.True(db.CreateUsersExportDatabase(export, users, true, true, false, false, true, true, ref reason), reason);
        Assert.Equal(3, TestDatabase.UsersExport(export).Count("UserExportData", "1 = 1"));
        Assert.Contains("Company Name:Acme", (string)TestDatabase.Scalar("SELECT comments FROM SoftwareAudit WHERE actionId = 21"));

        // A new installation whose administrator has the same name as one exported.
        db = TestDatabase.WithAdmin();
        // Reading the file back gives all three users and marks which settings it carries: company
        // name and auto logout, not e-mail.
        var model = db.UsersAndSettingsFromDbFile(export);
        Assert.Equal(3, model.ImportedUsersDictionary.Count);
        Assert.True(model.CompanyNameSelected && model.AutoLogoutSelected && !model.EmailSettingsSelected);
        Assert.Equal(1800, model.ImportedSoftwareSettings.AutoLogout);

        // Only bob and cat are offered, and unticking cat keeps him out of the import.
        Dictionary<string, User> offered = model.SetFinalConfirmedUsersToImport();
        Assert.Equal(new[] { "bob", "cat" }, offered.Values.Select(u => u.Username).OrderBy(n => n));
        offered.Values.Single(u => u.Username == "cat").UserIsSelected = false;
        Assert.True(db.ImportUsersAndSettings(model));

        // bob arrives with his exported rights, the settings go straight into globalClass, and
        // actions 22 and 23 are audited once each.
        Assert.Equal(1, TestDatabase.Count("Users", "username = 'bob' AND userRights = 16"));
        Assert.Equal(0, TestDatabase.Count("Users", "username = 'cat'"));
        Assert.Equal("Acme", globalClass.MainSoftwareSettings.CompanyName);
        Assert.Equal(1800, globalClass.MainSoftwareSettings.AutoLogout);
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 23"));
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 22"));
        File.Delete(export);
    }

    [Fact]
    public void ExportedEmailSettingsCarryTheAdministratorsAddresses()
    {
        DBDataFunctions db = TestDatabase.WithAdmin();
        db.SaveAdminEmails(new List<string> { "one@example.com", "two@example.com" });
        db.SaveEmailSettings("smtp.example.com", 587, "mailer", "pw", "alerts@example.com", true);
        // The action 9 audit lists each administrator address on its own line before the SMTP
        // details.
        Assert.StartsWith("Email:one@example.com\nEmail:two@example.com\nSMTP:", (string)TestDatabase.Scalar("SELECT comments FROM SoftwareAudit WHERE actionId = 9"));
        string export = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid() + ".els");
        string reason = "";

        // A settings-only export with an empty user list writes no action 20 users audit.
        Assert.True(db.CreateUsersExportDatabase(export, new Dictionary<string, User>(), false, false, false, true, false, true, ref reason), reason);
        Assert.Equal(0, TestDatabase.Count("SoftwareAudit", "actionId = 20"));
        db = TestDatabase.WithAdmin();
        var model = db.UsersAndSettingsFromDbFile(export);
        // The administrators' addresses travel inside the exported e-mail settings.
        Assert.Equal(new[] { "one@example.com", "two@example.com" }, model.ImportedEmailSettings.SMPTPTo);
        model.SetFinalConfirmedUsersToImport();
        Assert.True(db.ImportUsersAndSettings(model));

        // Server and SSL flag are imported but the SMTP password arrives empty, and both addresses
        // are saved as administrator e-mails.
        Assert.Equal("smtp.example.com", globalClass.SMTPSettings.SMTPMailServerName);
        Assert.True(globalClass.SMTPSettings.EnabledSSLConnection);
        Assert.Equal("", globalClass.SMTPSettings.SMTPPassword);
        Assert.Equal(2, db.GetAdminEmails().Count);
        File.Delete(export);
    }
}
