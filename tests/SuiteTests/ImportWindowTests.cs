/*
 * Drives the real import window through MainForm. The constructor exports twelve accounts from one
 * installation, switches to a new installation with its own administrator, and opens the file. The
 * tests then click headers and buttons by calling their non-public handlers through reflection.
 * Rows are read from the scrolling panel in their on-screen order, and Dispose closes the main
 * window and deletes the export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CustomControls;
using SytaVanUSBSecure;
using Xunit;

/// <summary>
/// The import window as the main window opens it for a users export file (run under Xvfb).
/// </summary>
public class ImportWindowTests : IDisposable
{
    private readonly string export = Path.Combine(Path.GetTempPath(), "import-" + Guid.NewGuid() + ".els");
    private readonly MainForm mainWindow;
    private readonly ImportUsersAndSettings page;

    public ImportWindowTests()
    {
        DBDataFunctions db = TestDatabase.WithAdmin();
        db.SaveSoftwareSettings("Acme", "", "Lab 1", "", "default1", 30, 1800, "", "");
        globalClass.MainSoftwareSettings = db.GetSoftwareSettings();
        foreach (string[] user in new[] { new[] { "zed", "Anna", "Zimmer" }, new[] { "amy", "Zoe", "Adams" }, new[] { "max", "Max", "Miller" } })
            db.AddUser(user[0], user[1], user[2], "pw", 16, true);
        for (int i = 0; i < 8; i++)
            db.AddUser("user" + i, "First" + i, "Last" + i, "pw", 16, true);
        Dictionary<string, User> users = db.GetUsersDictionary(false);
        foreach (User user in users.Values)
            user.UserIsSelected = true;
        string reason = "";
        // Twelve accounts are exported: the administrator, the three named users and the eight
        // numbered ones.
        Assert.True(db.CreateUsersExportDatabase(export, users, true, false, false, false, true, true, ref reason), reason);

        // A new WithAdmin installation plays the importing side.
        TestDatabase.WithAdmin();
        mainWindow = new MainForm();
        mainWindow.Show();
        mainWindow.showImportUsers(export);
        // The window opened for the file is found among the open forms, and its single import page
        // is the control under test.
        page = Application.OpenForms.OfType<ImportUsersOuter>().Single().Controls.OfType<ImportUsersAndSettings>().Single();
        // DoEvents lets queued window messages run before the rows are read.
        Application.DoEvents();
    }

    public void Dispose()
    {
        mainWindow.Close();
        File.Delete(export);
    }

    private T Field<T>(string name)
    {
        return (T)typeof(ImportUsersAndSettings).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
    }

    private static void Invoke(object control, string method, params object[] args)
    {
        control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, args);
    }

    private List<ListUsersImportExportPanel> Rows()
    {
        return Field<Panel>("usersListScrollyPanel").Controls.OfType<ListUsersImportExportPanel>().OrderBy(r => r.Top).ToList();
    }

    private List<string> Column(int label)
    {
        // Child 0 holds the login name, 1 the first name and 2 the surname, as the sort checks
        // show.
        return Rows().Select(r => r.Controls[label].Text).ToList();
    }

    [Fact]
    public void TheListSortsByEachColumnKeepsTicksAndFinishImportsTheTickedUsers()
    {
        // The exported administrator clashes with this installation's and is not offered.
        Assert.Equal(11, Rows().Count);
        // The list starts sorted by first name ascending, and Anna is zed's first name.
        Assert.Equal("Anna", Column(1)[0]);

        // Clicking the active first-name header again reverses the sort, a new header sorts
        // ascending, and a header panel and its label act alike.
        Invoke(Field<Panel>("firstnameHeaderPanel1"), "OnClick", EventArgs.Empty);
        Assert.Equal("Zoe", Column(1)[0]);
        Invoke(Field<Label>("surnameHeaderLbl"), "OnClick", EventArgs.Empty);
        Assert.Equal("Adams", Column(2)[0]);
        Invoke(Field<Panel>("loginnameHeaderPanel1"), "OnClick", EventArgs.Empty);
        Assert.Equal("amy", Column(0)[0]);

        // Unticking amy, then reversing the login sort, moves amy to the end with her tick still
        // cleared.
        Rows()[0].Controls.OfType<CustomCheckboxSmall>().Single().checkboxPb_Click(null, EventArgs.Empty);
        Invoke(Field<Label>("loginNameHeaderLbl"), "OnClick", EventArgs.Empty);
        Assert.Equal("zed", Column(0)[0]);
        Assert.False(Rows().Last().Controls.OfType<CustomCheckboxSmall>().Single().Checked);

        CustomScrollbarStretchThumb scrollBar = Field<CustomScrollbarStretchThumb>("customScroll1");
        // The scrollbar value maps one-to-one onto the panel's scroll offset.
        scrollBar.Value = 60;
        Assert.Equal(-60, Field<Panel>("usersListScrollyPanel").AutoScrollPosition.Y);

        // Save closes the window and imports the ten ticked users with rights 16 together with the
        // settings.
        Invoke(Field<CustomImageButton>("saveCIButton1"), "OnButtonClicked", null, EventArgs.Empty);
        Assert.Empty(Application.OpenForms.OfType<ImportUsersOuter>());
        Assert.Equal(0, TestDatabase.Count("Users", "username = 'amy'"));
        Assert.Equal(10, TestDatabase.Count("Users", "userRights = 16"));
        Assert.Equal("Acme", globalClass.MainSoftwareSettings.CompanyName);
    }

    [Fact]
    public void CancelClosesTheWindowAndImportsNothing()
    {
        Invoke(Field<CustomImageButton>("cancelCIButton1"), "OnButtonClicked", null, EventArgs.Empty);
        Assert.Empty(Application.OpenForms.OfType<ImportUsersOuter>());
        Assert.Equal(0, TestDatabase.Count("Users", "userRights = 16"));
    }
}
