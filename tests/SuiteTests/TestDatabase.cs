/*
 * Tests get a new main database by deleting the Data folder, clearing the shared globalClass
 * settings and letting DBDataFunctions create and verify it; WithAdmin also saves an administrator
 * and logs it in. TestFile opens a new SQL Server Compact connection for each call and binds
 * values in order as @p0, @p1 and so on, and TestDatabase sends its Scalar, Execute and Count to
 * the main database. SmtpListener answers a small SMTP dialog on a background thread and records
 * each message body and RCPT line. TestHost makes this assembly the entry assembly, so the main
 * database is found beside it. Parallel runs are turned off because every test shares one Data
 * folder and the static globalClass state.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SytaVanUSBSecure;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh main database in the test folder's Data/, made and read as the program does.
/// </summary>
internal static class TestDatabase
{
    public static string DataFolder { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"); } }
    public static string MainDatabase { get { return Path.Combine(DataFolder, "MainDatabase.els"); } }

    /// <summary>A new main database, with an administrator logged in.</summary>
    public static DBDataFunctions WithAdmin()
    {
        DBDataFunctions db = Fresh();
        int adminId = db.SaveAdminAndEmailSettings("admin", "Ada", "Admin", "secret1", 0, "", 0, "", "", "", false, true);
        // Logs in the user read back by the id the save returned, so later calls run as this
        // administrator.
        globalClass.LoggedInUser = db.UserForId(adminId);
        return db;
    }

    public static DBDataFunctions Fresh()
    {
        // Deleting the whole folder means each test starts with no database or session files left
        // by an earlier test.
        if (Directory.Exists(DataFolder))
            Directory.Delete(DataFolder, true);
        // Cleared before the new database is made, so settings and the user from an earlier test
        // do not carry over.
        globalClass.MainSoftwareSettings = null;
        globalClass.SMTPSettings = null;
        globalClass.LoggedInUser = null;
        DBDataFunctions db = new DBDataFunctions();
        string errorcode = "";
        // The error code filled in by the check becomes the assertion message if the database
        // cannot be made or found.
        Assert.True(db.VerifyDatabaseExists(ref errorcode), errorcode);
        return db;
    }

    /// <summary>The main database, a session file or a users export file, each with its own password.</summary>
    public static TestFile Main { get { return new TestFile(MainDatabase, "MAIN_DB_PASSWORD"); } }
    /// <summary>
    /// The session and export files take the path given and use different passwords from the main
    /// database.
    /// </summary>
    public static TestFile Session(string file) { return new TestFile(file, "SESSION_DB_PASSWORD"); }
    public static TestFile UsersExport(string file) { return new TestFile(file, "USER_EXPORT_DB_PASSWORD"); }

    public static object Scalar(string sql, params object[] values) { return Main.Scalar(sql, values); }
    public static void Execute(string sql, params object[] values) { Main.Execute(sql, values); }
    public static int Count(string table, string where, params object[] values) { return Main.Count(table, where, values); }
}

/// <summary>
/// A data file read and changed with SQL whose values are the parameters @p0, @p1, ...
/// </summary>
internal sealed class TestFile
{
    private readonly string connectionString;

    public TestFile(string file, string password)
    {
        connectionString = "Data Source=" + file + ";Password=" + password;
    }

    public object Scalar(string sql, params object[] values)
    {
        using (SqlCeConnection connection = new SqlCeConnection(connectionString))
        {
            connection.Open();
            return Command(sql, connection, values).ExecuteScalar();
        }
    }

    public void Execute(string sql, params object[] values)
    {
        using (SqlCeConnection connection = new SqlCeConnection(connectionString))
        {
            connection.Open();
            Command(sql, connection, values).ExecuteNonQuery();
        }
    }

    public int Count(string table, string where, params object[] values)
    {
        // For example, Count(t, "x = @p0", 5) runs SELECT count(*) FROM t WHERE x = @p0 with @p0
        // bound to 5.
        return Convert.ToInt32(Scalar("SELECT count(*) FROM " + table + " WHERE " + where, values));
    }

    private static SqlCeCommand Command(string sql, SqlCeConnection connection, object[] values)
    {
        SqlCeCommand command = new SqlCeCommand(sql, connection);
        // Parameter names follow the position of each value, so the third value becomes @p2.
        for (int i = 0; i < values.Length; i++)
            command.Parameters.AddWithValue("@p" + i, values[i]);
        return command;
    }
}

/// <summary>
/// An SMTP server on 127.0.0.1 that keeps the messages it is sent.
/// </summary>
internal sealed class SmtpListener : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port, and Port reads the one it picked after Start.
    /// </summary>
    private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    private readonly Thread thread;
    public readonly List<string> Messages = new List<string>();
    public readonly List<string> Recipients = new List<string>();

    public SmtpListener()
    {
        listener.Start();
        // A background thread does not keep the test process alive while it waits in
        // AcceptTcpClient.
        thread = new Thread(Serve) { IsBackground = true };
        thread.Start();
    }

    public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

    private void Serve()
    {
        // Dispose stops the listener, which makes the waiting accept throw, and the empty catch
        // then ends the thread.
        try
        {
            // Clients are served one at a time, and the next is accepted only after QUIT or a
            // disconnect.
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                using (StreamReader reader = new StreamReader(stream, Encoding.ASCII))
                using (StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                {
                    writer.WriteLine("220 localhost");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Only the first four characters are upper-cased, so "rcpt TO:<a@b>" gives
                        // "RCPT". A shorter line is compared unchanged.
                        string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line;
                        if (verb == "DATA")
                        {
                            writer.WriteLine("354 go ahead");
                            StringBuilder message = new StringBuilder();
                            // Lines up to a lone "." or the end of the stream form the message
                            // body.
                            while ((line = reader.ReadLine()) != null && line != ".")
                                message.AppendLine(line);
                            // Locked because a test reads these lists from another thread.
                            lock (Messages) Messages.Add(message.ToString());
                            writer.WriteLine("250 queued");
                        }
                        else if (verb == "QUIT")
                        {
                            writer.WriteLine("221 bye");
                            break;
                        }
                        else
                        {
                            // The whole RCPT line is kept, not only the address.
                            if (verb == "RCPT") lock (Recipients) Recipients.Add(line);
                            writer.WriteLine("250 ok");
                        }
                    }
                }
            }
        }
        catch (Exception) { }
    }

    public void Dispose() { listener.Stop(); }
}

/// <summary>
/// SQLcommands finds the main database beside the entry assembly, which the test runner leaves
/// unset: the tests make this assembly (an exe in the test folder) the entry assembly.
/// </summary>
public static class TestHost
{
    /// <summary>
    /// This entry point is empty, so ExecuteAssembly only sets this assembly as the entry assembly.
    /// </summary>
    public static void Main()
    {
    }

    public static void MakeEntryAssembly()
    {
        // Runs only when no entry assembly is set, so later calls do nothing.
        if (System.Reflection.Assembly.GetEntryAssembly() == null)
            AppDomain.CurrentDomain.ExecuteAssembly(typeof(TestHost).Assembly.Location);
    }
}
