using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using SQLCompact;

/// <summary>
/// Exports a session file to text, approves it as a user of the main database beside this
/// program, and prints the session's signatures.
/// Usage: SQLCompactExample.exe session.els username
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("Usage: SQLCompactExample.exe <session file> <username>");
            return 1;
        }
        // Approval changes the file, so the example works on a copy.
        string session = Path.Combine(Path.GetTempPath(), Path.GetFileName(args[0]));
        File.Copy(args[0], session, true);

        string mainDatabase = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Data", "MainDatabase.els");
        string userGuid;
        using (SqlCeConnection connection = new SqlCeConnection("Data Source=" + mainDatabase + ";Password=MAIN_DB_PASSWORD"))
        {
            connection.Open();
            SqlCeCommand command = new SqlCeCommand("SELECT USER_GUID FROM Users WHERE username = @username", connection);
            command.Parameters.AddWithValue("@username", args[1]);
            object guid = command.ExecuteScalar();
            if (guid == null)
            {
                Console.WriteLine("No user " + args[1] + " in " + mainDatabase);
                return 1;
            }
            userGuid = guid.ToString();
        }

        string text = SQLcommands.createFile(session);
        Console.WriteLine("Exported to " + text + ":");
        Console.WriteLine(File.ReadAllText(text));

        SQLcommands.approveData(userGuid, SQLcommands.userid(userGuid), SQLcommands.getUserName(userGuid), "", session, "Approved by the example");
        DataRow signatures = SQLcommands.getSignatures(session, SQLcommands.approved(session)).Rows[0];
        foreach (DataColumn column in signatures.Table.Columns)
            Console.WriteLine(column.ColumnName + ": " + signatures[column]);
        return 0;
    }
}
