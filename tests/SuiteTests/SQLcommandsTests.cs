/*
 * Checks the graph viewer's static SQLcommands against files made by the main program's
 * DBDataFunctions, so both sides must agree on table and column layout. The constructor builds a
 * main database with an administrator and settings, then a session file with a °F header of logger
 * type 29 and two readings added out of time order. Each test reads or changes that file through
 * SQLcommands and checks the rows with TestDatabase's direct queries, some after altering columns
 * to look like older files.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using SQLCompact;
using SytaVanUSBSecure;
using Xunit;

/// <summary>
/// The graph viewer's SQLcommands on a main database and a session file that the main
/// program's data layer made.
/// </summary>
public class SQLcommandsTests
{
    private static readonly DateTime Start = new DateTime(2026, 1, 2, 3, 4, 5);
    private readonly User admin;
    private readonly string session;

    public SQLcommandsTests()
    {
        TestHost.MakeEntryAssembly();
        DBDataFunctions db = TestDatabase.WithAdmin();
        admin = globalClass.LoggedInUser;
        // Auto logout is 900, and the export folder doesn't exist, which decides
        // getExportLocation's answer.
        db.SaveSoftwareSettings("Acme", "", "Lab 1", "", "default1", 30, 900, "", "/no/such/folder");
        session = Path.Combine(TestDatabase.DataFolder, "fridge-" + Guid.NewGuid().ToString("N") + ".els");
        Guid sd = Guid.NewGuid();
        db.CreateSessionDatabase(session, sd, 5, Path.GetFileName(session), TestDatabase.DataFolder, "", "42", null);
        db.AddSessionHeaderData(session, sd, 5, Path.GetFileName(session), "Fridge", "Temperature (°F)", "80", "20", null, null, null, null, "Batch", null, null, null, null, "42", 29);
        // Row 2 is added before row 1 but is a minute later, so the export order shows whether
        // rows are sorted by time.
        db.AddSessionDownloadData(session, sd, 5, 2, Start.AddMinutes(1), 71.8f, 80f, 20f, null, null, null, null, "B1", null, null, null, null, "42");
        db.AddSessionDownloadData(session, sd, 5, 1, Start, 1234.56f, 80f, 20f, null, null, null, null, "B1", null, null, null, null, "42");
    }

    [Fact]
    public void CreateFileExportsTheReadingsInTimeOrderAndKillTempFileDeletesThem()
    {
        // createFile writes a comma-separated copy under a .txt name, whose header holds title,
        // channel text, alarm limits and the batch caption.
        string text = SQLcommands.createFile(session);
        string[] lines = File.ReadAllLines(text);

        Assert.Equal(Path.GetFileNameWithoutExtension(session) + ".txt", Path.GetFileName(text));
        Assert.Equal("Fridge,Time,Temperature (°F),80,20,Comments,Serial Number,Batch", lines[0]);
        // Logger type 29 in °F floors channel 1 and its alarms to a whole degree.
        Assert.Equal("1,2026-01-02 03:04:05,1234.0,80.0,20.0,,000000042,B1", lines[1]);
        Assert.Equal("2,2026-01-02 03:05:05,71.0,80.0,20.0,", lines[2]);

        string excel = SQLcommands.createFile(session, true);
        // With true the Comments column is left out.
        Assert.Equal("Fridge,Time,Temperature (°F),80,20,Serial Number,Batch", File.ReadAllLines(excel)[0]);
        // killTempFile on one export removes both the .txt file and the Excel variant.
        Assert.True(SQLcommands.killTempFile(text));
        Assert.False(File.Exists(text) || File.Exists(excel));
        // A missing session file yields an empty string instead of a path.
        Assert.Equal("", SQLcommands.createFile(Path.Combine(TestDatabase.DataFolder, "missing.els")));
    }

    [Fact]
    public void CreateFileReadsAnOlderHeaderWithoutLoggerTypeOrCustomFields()
    {
        // Without loggerType and with a °C channel the reading is rounded to one decimal, so
        // 1234.56 becomes 1234.6.
        TestDatabase.Session(session).Execute("ALTER TABLE SessionHeaderData DROP COLUMN loggerType");
        TestDatabase.Session(session).Execute("UPDATE SessionHeaderData SET ch1TypeText = 'Temperature (°C)'");
        string text = SQLcommands.createFile(session);
        Assert.Equal("1,2026-01-02 03:04:05,1234.6,80.0,20.0,,000000042,B1", File.ReadAllLines(text)[1]);

        for (int i = 1; i <= 5; i++)
            TestDatabase.Session(session).Execute("ALTER TABLE SessionHeaderData DROP COLUMN customField" + i + "Text");
        // With the custom field columns gone, the header stops after Serial Number.
        text = SQLcommands.createFile(session);
        Assert.Equal("Fridge,Time,Temperature (°C),80,20,Comments,Serial Number", File.ReadAllLines(text)[0]);
        SQLcommands.killTempFile(text);
    }

    [Fact]
    public void SaveCommentSetsTheReadingsCommentAndAuditsAddsAndRemovals()
    {
        DataTable grid = new DataTable();
        grid.Columns.Add("Reading Date");
        grid.Columns.Add("comments");
        CultureInfo culture = CultureInfo.CurrentCulture;
        // The reading date uses the current culture's short date and long time so that saveComment
        // can match it to row 1.
        DataRow row = grid.Rows.Add(Start.ToString(culture.DateTimeFormat.ShortDatePattern + " " + culture.DateTimeFormat.LongTimePattern, culture), "Door left open");
        string guid = admin.UserGUID.ToString();

        Assert.True(SQLcommands.saveComment(session, row, guid, "42"));
        Assert.Equal("Door left open", TestDatabase.Session(session).Scalar("SELECT comments FROM SessionDownloadData WHERE downloadRowId = 1"));
        // The session audit prefixes the comment with the reading's row id, and the main audit is
        // tied to the commenting user.
        Assert.Equal("1: Door left open", TestDatabase.Session(session).Scalar("SELECT comments FROM SessionAudit WHERE actionId = 15"));
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 15 AND userId = @p0 AND userFullName = 'Ada Admin'", admin.UserId));

        row["comments"] = "";
        // Clearing twice audits one removal; the second save, with nothing changed, adds no row,
        // leaving two action 15 audits.
        SQLcommands.saveComment(session, row, guid, "42");
        SQLcommands.saveComment(session, row, guid, "42");
        Assert.Equal(1, TestDatabase.Session(session).Count("SessionAudit", "actionId = 15 AND comments = '1: Comment Removed'"));
        Assert.Equal(2, TestDatabase.Session(session).Count("SessionAudit", "actionId = 15"));
    }

    [Fact]
    public void ApprovalIsSetAuditedAndSignedAndUnApprovalHidesTheApprover()
    {
        string guid = admin.UserGUID.ToString();
        Assert.False(SQLcommands.approved(session));

        // approveData sets the flag, records the approver's name and company for getSignatures,
        // and writes an action 16 audit that ends with the reason.
        Assert.True(SQLcommands.approveData(guid, admin.UserId, admin.FullName, "42", session, "Checked"));
        Assert.True(SQLcommands.approved(session));
        DataRow signatures = SQLcommands.getSignatures(session, true).Rows[0];
        Assert.Equal("Ada Admin", signatures["approvedbyname"]);
        Assert.Equal("Acme", signatures["approvedbycompany"]);
        Assert.Equal(1, TestDatabase.Session(session).Count("SessionAudit", "actionId = 16 AND comments LIKE 'Data Approved%Checked'"));

        System.Threading.Thread.Sleep(20);
        // Unapproving clears the approver name and adds a second action 16 main audit carrying the
        // file's logger type.
        Assert.True(SQLcommands.unApproveData(guid, admin.UserId, admin.FullName, "42", session));
        Assert.False(SQLcommands.approved(session));
        signatures = SQLcommands.getSignatures(session, true).Rows[0];
        Assert.Equal("", signatures["approvedbyname"]);
        Assert.Equal(2, TestDatabase.Count("SoftwareAudit", "actionId = 16 AND loggerType = 29"));
    }

    [Fact]
    public void AnOlderSessionFileGetsTheApprovedColumn()
    {
        // A file without the approved column reads as not approved, and approving it still
        // succeeds.
        TestDatabase.Session(session).Execute("ALTER TABLE SessionHeaderData DROP COLUMN approved");
        Assert.False(SQLcommands.approved(session));
        Assert.True(SQLcommands.approveData(admin.UserGUID.ToString(), admin.UserId, admin.FullName, "42", session));
        Assert.True(SQLcommands.approved(session));
    }

    [Fact]
    public void TheMainDatabaseAnswersForUsersRightsAndSettings()
    {
        string guid = admin.UserGUID.ToString();
        DBDataFunctions db = new DBDataFunctions();
        int viewer = db.AddUser("viewer", "Vic", "Viewer", "pw", 16, true);
        db.UpdateUserPassword(viewer, "a long pass phrase of more than forty characters 7", Actions.UserPasswordCreated);
        string viewerGuid = db.UserForId(viewer).UserGUID.ToString();

        Assert.Equal("Ada Admin", SQLcommands.getUserName(guid));
        Assert.Equal(admin.UserId, SQLcommands.userid(guid));
        // Given a password, userid checks it and returns 0 on a mismatch.
        Assert.Equal(viewer, SQLcommands.userid(viewerGuid, "a long pass phrase of more than forty characters 7"));
        Assert.Equal(0, SQLcommands.userid(viewerGuid, "wrong"));
        // Rights 16 allow comments but neither approval nor export.
        Assert.True(SQLcommands.canUserComment(viewerGuid));
        Assert.False(SQLcommands.canUserApprove(viewerGuid) || SQLcommands.canUserExport(viewerGuid));
        Assert.True(SQLcommands.canUserApprove(guid) && SQLcommands.canUserExport(guid));

        Assert.Equal(globalClass.MainSoftwareSettings.ES_GUID.ToString(), SQLcommands.GetESGUID());
        Assert.Equal("Lab 1", SQLcommands.GetInstallationName());
        Assert.Equal("Acme", SQLcommands.GetCompanyName());
        Assert.Equal(900, SQLcommands.getTimeOut());
        // The constructor's export folder doesn't exist, so MISSING comes back, and the empty
        // download location falls back to the user's Personal folder.
        Assert.Equal("MISSING", SQLcommands.getExportLocation());
        Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), SQLcommands.getDownloadLocation());
        Assert.Equal(5, SQLcommands.getSessionNo(session));
        Assert.Equal(29, SQLcommands.getLoggerType(session));
        // A missing file gives -1.
        Assert.Equal(-1, SQLcommands.getLoggerType(Path.Combine(TestDatabase.DataFolder, "missing.els")));
        Assert.Equal(TestDatabase.Session(session).Scalar("SELECT SD_GUID FROM SessionHeaderData").ToString(), SQLcommands.GetSDGUID(session));

        // There are no rows before e-mail settings exist; afterwards emailTo joins the
        // administrators' addresses with commas.
        Assert.Equal(0, SQLcommands.SMTPsettings().Rows.Count);
        db.SaveEmailSettings("smtp.example.com", 25, "mailer", "pw", "alerts@example.com", false);
        db.SaveAdminEmails(new System.Collections.Generic.List<string> { "one@example.com", "two@example.com" });
        Assert.Equal("one@example.com,two@example.com", SQLcommands.SMTPsettings().Rows[0]["emailTo"]);
    }

    [Fact]
    public void AddToAuditWritesTheSoftwareAndTheSessionAudit()
    {
        // With a session, the main row takes session number, logger type and company from the file
        // and the settings, and the session file gets its own row.
        Assert.True(SQLcommands.addToAudit(session, admin.UserGUID.ToString(), "42", 17, "DataIsExported", "to pdf", true));
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 17 AND sessionNo = 5 AND loggerType = 29 AND companyName = 'Acme'"));
        Assert.Equal(1, TestDatabase.Session(session).Count("SessionAudit", "actionId = 17 AND comments = 'to pdf'"));

        // With no session path or serial, serial and SD_GUID stay null.
        Assert.True(SQLcommands.addToAudit("", admin.UserGUID.ToString(), "", 17, "DataIsExported", "no session"));
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "comments = 'no session' AND serial IS NULL AND SD_GUID IS NULL"));
    }

    [Fact]
    public void TheViewerLockFileIsWrittenReadAndCleared()
    {
        // updateLocking stamps the current UTC time, and killLocking2 leaves a time over a year
        // old rather than removing it.
        Assert.True(SQLcommands.updateLocking());
        Assert.True(Math.Abs((SQLcommands.getLocking() - DateTime.UtcNow).TotalMinutes) < 1);
        Assert.True(SQLcommands.killLocking2());
        Assert.True((DateTime.UtcNow - SQLcommands.getLocking()).TotalDays > 364);

        // killLocking clears it to the default DateTime and audits the graph application's closing
        // for the user.
        Assert.True(SQLcommands.killLocking(admin.UserGUID.ToString()));
        Assert.Equal(new DateTime(), SQLcommands.getLocking());
        Assert.Equal(1, TestDatabase.Count("SoftwareAudit", "actionId = 5 AND comments = 'Closed graph application'"));
    }
}
