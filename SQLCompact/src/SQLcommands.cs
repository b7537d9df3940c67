/*
 * Static helpers around two kinds of SQL Server Compact database: a per-session file whose path
 * callers pass in, and a main database named MainDatabase.els in a Data folder beside the entry
 * assembly. createFile turns a session's header row and readings into a comma-separated text
 * export in the Documents folder, and killTempFile deletes that export together with its _xl
 * variant. The approval, comment and permission methods read and write these databases, and
 * approval and comment changes are recorded through addToAudit. addToAudit writes to the main
 * database's softwareaudit table and, when given a session path, to that session's sessionaudit
 * table too. A small lock file beside the entry assembly holds a UTC timestamp that updateLocking,
 * getLocking and the two killLocking methods write, read or remove.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Runtime;
using System.Security;
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;

namespace SQLCompact
{
    /// <summary>
    /// Holds no instance state: every member is static, and the two string constants below are its
    /// only fields.
    /// </summary>
    public class SQLcommands
    {
        const string userRoot = "HKEY_LOCAL_MACHINE";
        /// <summary>
        /// Subkey path that GetPCGUID opens read-only under the local-machine hive.
        /// </summary>
        const string lansano32BitKey = "SOFTWARE\\Lansano Electronics\\SytaVan 21CFR\\Settings";

        /// <summary>
        /// Exports one session file as comma-separated text and returns the path of the new file,
        /// or "" when the session cannot be opened. A header line of channel labels comes first,
        /// then one line per reading in time order, each starting with a 1-based row counter.
        /// </summary>
        public static string createFile(string sqlFilePath, bool excel = false)
        {
            string fileName = "";
            SqlCeConnection con = new SqlCeConnection(@"Data Source=" + sqlFilePath + ";Password=SESSION_DB_PASSWORD;");
            try
            {
                // A failed open disposes the connection and returns before any output file is
                // created.
                con.Open();
            }
            catch { con.Dispose(); return ""; }

            // Personal is the user's Documents folder. For example, a session at C:\data\run7.sdf
            // exports to Documents\run7.txt, or to run7_xl.txt when excel is set; killTempFile
            // later deletes both names as a pair.
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (!excel) fileName = Path.Combine(desktop, Path.GetFileNameWithoutExtension(sqlFilePath) + ".txt");
            else fileName = Path.Combine(desktop, Path.GetFileNameWithoutExtension(sqlFilePath) + "_xl.txt");

            string serialno = "";
            // readings serves as the SELECT column list for the data query and, once split, as the
            // switch key for each output column. readingTime and ch1Reading are always its first
            // two entries.
            string readings = "readingTime,ch1Reading";
            SqlCeCommand cmd;
            bool customFields = false;
            bool headerVer = false;
            int loggerType = 0;
            SqlCeDataReader dr;
            bool isFahrenheit = false;

            String outputData = "";
            string outputText = "";
            int rowCount = 0;
            // The writer overwrites any earlier export that has the same name.
            TextWriter tw = new StreamWriter(fileName, false, Encoding.Default);

            //get channel details
            try
            {
                // Three header queries are tried from widest to narrowest, so session files that
                // lack the loggerType column or the custom field columns can still be exported.
                // Only the widest query sets headerVer, and only then is loggerType read.
                cmd = new SqlCeCommand("SELECT loggerName, ch1TypeText, ch1HighAlarmText,ch1LowAlarmText,ch2TypeText,ch2HighAlarmText,ch2LowAlarmText,dewPointText,loggerSerialNumber,customField1Text,customField2Text,customField3Text,customField4Text,customField5Text,loggerType from SessionHeaderData", con);
                dr = cmd.ExecuteReader();
                customFields = true;
                headerVer = true;
            }
            catch
            {
                try
                {
                    // Second attempt: the custom field columns exist but loggerType does not.
                    cmd = new SqlCeCommand("SELECT loggerName, ch1TypeText, ch1HighAlarmText,ch1LowAlarmText,ch2TypeText,ch2HighAlarmText,ch2LowAlarmText,dewPointText,loggerSerialNumber,customField1Text,customField2Text,customField3Text,customField4Text,customField5Text from SessionHeaderData", con);
                    dr = cmd.ExecuteReader();
                    customFields = true;
                }
                catch
                {
                    // Last resort with only the nine core columns; customFields stays false, so
                    // the custom field columns are skipped.
                    cmd = new SqlCeCommand("SELECT loggerName, ch1TypeText, ch1HighAlarmText,ch1LowAlarmText,ch2TypeText,ch2HighAlarmText,ch2LowAlarmText,dewPointText,loggerSerialNumber from SessionHeaderData", con);
                    dr = cmd.ExecuteReader();
                    customFields = false;
                }
            }

            // Each header value that is present adds a label to the header line and the matching
            // column name to readings, in the same order, so the labels line up with the data
            // fields.
            while (dr.Read())
            {
                if (headerVer)
                {
                    try
                    {
                        // A null or non-integer loggerType is ignored and leaves 0, which takes
                        // the default formatting branch further down.
                        loggerType = dr.GetInt32(14);
                    }
                    catch { }
                }


                // Fahrenheit is detected from the ch1 label text. For example, "Temperature (°F)"
                // lowercased contains "(°f)".
                if (dr.GetString(1).ToLower().Contains("(°f)"))
                {
                    isFahrenheit = true;
                }

                // The header line starts with the logger name and a Time label. On data lines the
                // row counter sits under the logger name and readingTime sits under Time.
                outputText = dr.GetString(0) + ",Time," + dr.GetString(1);

                // A null label means the session has no such value, so neither the label nor its
                // column is added.
                if (dr.GetValue(2) != DBNull.Value)
                {
                    outputText = outputText + "," + dr.GetString(2); readings += ",ch1HighAlarm";
                }

                if (dr.GetValue(3) != DBNull.Value)
                {
                    outputText = outputText + "," + dr.GetString(3); readings += ",ch1LowAlarm";
                }

                if (dr.GetValue(4) != DBNull.Value)
                {
                    outputText = outputText + "," + dr.GetString(4); readings += ",ch2Reading";
                }

                if (dr.GetValue(5) != DBNull.Value)
                {
                    outputText = outputText + "," + dr.GetString(5); readings += ",ch2HighAlarm";
                }

                if (dr.GetValue(6) != DBNull.Value)
                {
                    outputText = outputText + "," + dr.GetString(6); readings += ",ch2LowAlarm";
                }

                if (dr.GetValue(7) != DBNull.Value)
                {
                    outputText = outputText + "," + dr.GetString(7); readings += ",dewPoint";
                }

                // Excel output leaves the comments column out of both the header line and the data
                // query.
                if (!excel)
                {
                    outputText += ",Comments";
                    readings += ",comments";
                }

                // Only a fixed "Serial Number" label goes into the header line; the serial value
                // itself is written on the first data row.
                if (dr.GetValue(8) != DBNull.Value)
                {
                    outputText += ",Serial Number";
                    serialno = dr.GetString(8);
                    readings += ",loggerSerialNumber";
                }

                // Custom field labels come from the header table, and their values appear only on
                // the first data row.
                if (customFields)
                {
                    if (dr.GetValue(9) != DBNull.Value)
                    {
                        outputText = outputText + "," + dr.GetString(9);
                        readings += ",customField1";
                    }

                    if (dr.GetValue(10) != DBNull.Value)
                    {
                        outputText = outputText + "," + dr.GetString(10);
                        readings += ",customField2";
                    }

                    if (dr.GetValue(11) != DBNull.Value)
                    {
                        outputText = outputText + "," + dr.GetString(11);
                        readings += ",customField3";
                    }

                    if (dr.GetValue(12) != DBNull.Value)
                    {
                        outputText = outputText + "," + dr.GetString(12);
                        readings += ",customField4";
                    }

                    if (dr.GetValue(13) != DBNull.Value)
                    {
                        outputText = outputText + "," + dr.GetString(13);
                        readings += ",customField5";
                    }
                }
            }
            
            // outputText is rebuilt for each header row, so the labels written here are those of
            // the last row read.
            tw.WriteLine(outputText);
            dr.Close();
            dr.Dispose();
            cmd.Dispose();

            //get actual readings
            String[] columns = readings.Split(',');

            // The column list is built only from the fixed names above. Rows are ordered by
            // readingTime, so the row counter follows time order.
            cmd = new SqlCeCommand("SELECT " + readings + " from SessionDownloadData order by readingTime", con);
            dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                rowCount++;
                // Each line starts with the counter, for example "1" followed by ",<time>,<ch1>…".
                outputText = rowCount.ToString();

                for (int i = 0; i < columns.Length; i++)
                {
                    switch (columns[i])
                    {
                        case "ch1Reading":
                        case "ch1HighAlarm":
                        case "ch1LowAlarm":
                        case "ch2Reading":
                        case "ch2HighAlarm":
                        case "ch2LowAlarm":
                        case "dewPoint":
                            // Values are formatted with "N1" in en-GB and their group commas are
                            // stripped, so commas only separate fields. For example, 1234.56
                            // becomes "1,234.6" and then "1234.6".
                            if (loggerType == 29)
                            {
                                // For loggerType 29 in Fahrenheit, ch1 and the alarm columns are
                                // floored before formatting, so 72.6 gives "72.0" and -3.2 gives
                                // "-4.0". ch2 and dewPoint keep their decimal.
                                if (isFahrenheit && columns[i] != "ch2Reading" && columns[i] != "dewPoint")
                                {
                                    outputText = outputText + "," + Math.Floor(dr.GetSqlDouble(i).Value).ToString("N1", System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")).Replace(",", "");
                                }
                                else
                                {
                                    outputText = outputText + "," + dr.GetSqlDouble(i).Value.ToString("N1", System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")).Replace(",", "");
                                }
                            }
                            else if (loggerType == 30 || loggerType == 31)
                            {
                                outputText = outputText + "," + dr.GetSqlDouble(i).Value.ToString("N1", System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")).Replace(",", "");
                            }
                            else if (loggerType == 32)
                            {
                                outputText = outputText + "," + dr.GetSqlDouble(i).Value.ToString("N1", System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")).Replace(",", "");
                            }
                            else
                            {
                                outputText = outputText + "," + dr.GetSqlDouble(i).Value.ToString("N1", System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")).Replace(",", "");
                            }
                            break;

                        case "readingTime":
                            // Built by hand as year-month-day hour:minute:second, with every part
                            // after the year padded to two digits (a month of 3 becomes "03"), so
                            // the text does not depend on the current culture.
                            DateTime readingTime = dr.GetDateTime(i);
                            outputText = outputText + "," + readingTime.Year.ToString() + "-" +
                                readingTime.Month.ToString().PadLeft(2, '0') + "-" +
                                readingTime.Day.ToString().PadLeft(2, '0') + " " +
                                readingTime.Hour.ToString().PadLeft(2, '0') + ":" +
                                readingTime.Minute.ToString().PadLeft(2, '0') + ":" +
                                readingTime.Second.ToString().PadLeft(2, '0');
                            break;

                        case "loggerSerialNumber":
                            // Only the first data row carries the serial; later rows add no field
                            // for it.
                            if (rowCount == 1) outputText = outputText + "," + dr.GetString(i);
                            break;

                        case "comments":
                            // A null comment still adds an empty field, which keeps the later
                            // columns aligned.
                            if (dr.GetValue(i) != DBNull.Value)
                            {
                                outputText = outputText + "," + dr.GetString(i);
                            }
                            else
                            {
                                outputText += ",";
                            }
                            break;

                        case "customField1":
                        case "customField2":
                        case "customField3":
                        case "customField4":
                        case "customField5":
                            // Custom field values follow the same first-row-only rule as the
                            // serial number.
                            if (rowCount == 1) outputText = outputText + "," + dr.GetString(i);
                            break;

                        default:
                            break;
                    }
                }
                
                tw.WriteLine(outputText);
            }

            dr.Close();
            dr.Dispose();
            cmd.Dispose();
            tw.Close();
            con.Close();
            // approved is called for its side effect of adding the approved column when it is
            // missing; its return value is ignored.
            approved(sqlFilePath);
            // This returned path is the one that killTempFile expects to receive.
            return fileName;
        }
        

        /// <summary>
        /// Stores an edited comment on the reading whose time matches the "Reading Date" in dr,
        /// then audits the change under action id 15 when there is something to record. Returns
        /// false if the session cannot be opened or the update fails. The audit is written only
        /// after the update succeeds.
        /// </summary>
        public static bool saveComment(string sqlFilePath, DataRow dr, string userGUID, string serialno)
        {
            SqlCeConnection con = new SqlCeConnection(@"Data Source=" + sqlFilePath + ";Password=SESSION_DB_PASSWORD;");
            try
            {
                con.Open();
            }
            catch { con.Dispose(); return false; }

            string oldComment = "";
            int rowno = 0;
            // The date text is parsed with the current culture's short date pattern plus its long
            // time pattern, for example "dd/MM/yyyy HH:mm:ss" under en-GB. dr's text must
            // therefore have been produced under the same culture.
            string culture = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + 
                System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;

            // ParseExact throws on a mismatch, and that exception reaches the caller before
            // anything is updated.
            DateTime date = DateTime.ParseExact(dr["Reading Date"].ToString(), culture, System.Globalization.CultureInfo.CurrentCulture);

            //get the comments before edit
            SqlCeCommand cmd = new SqlCeCommand("SELECT comments, downloadRowId from sessionDownloadData where readingtime = @readingtime", con);
            // The old comment and row id are read first so the audit can tell a removal from an
            // edit. If several rows share the time, the last row read supplies both.
            cmd.Parameters.AddWithValue("@readingtime", date);
            SqlCeDataReader dr2 = cmd.ExecuteReader();
            while (dr2.Read())
            {
                if (dr2.GetValue(0) != DBNull.Value) { oldComment = dr2.GetString(0); }
                rowno = dr2.GetInt32(1);
            }
            dr2.Close();
            dr2.Dispose();
            cmd.Dispose();

            // Every row whose time matches gets the new comment.
            cmd = new SqlCeCommand("UPDATE sessionDownloadData set comments = @comment where readingtime = @readingtime", con);
            cmd.Parameters.AddWithValue("@comment", dr["comments"].ToString());
            cmd.Parameters.AddWithValue("@readingtime", date);

            // A failed update returns false before any audit is written.
            try { cmd.ExecuteNonQuery(); }
            catch { con.Close(); con.Dispose(); return false; }

            con.Close(); con.Dispose();

            string audit = "";
            // Audit text by case: new text gives "rowid: text"; emptying a non-empty comment gives
            // "rowid: Comment Removed"; empty over empty writes nothing. For example, clearing the
            // comment on row 42 logs "42: Comment Removed".
            if (dr["comments"].ToString() == "")
            {
                if (oldComment != "")
                    audit = rowno.ToString() + ": Comment Removed";
            }
            else
            {
                audit = rowno.ToString() + ": " + dr["comments"].ToString();
            }

            if (audit != "")
                addToAudit(sqlFilePath, userGUID, serialno, 15, "CommentsAreAddedOrEdited", audit, true);
            
            return true;
        }

        /// <summary>
        /// Deletes an export and its _xl sibling, for example Documents\run7.txt and
        /// Documents\run7_xl.txt, retrying each up to four times one second apart. Null or empty
        /// input counts as success.
        /// </summary>
        public static bool killTempFile(string filePath)
        {
            //Clean up file
            if (filePath == null || filePath.Length == 0) return true;

            int i = 0;

            // File.Delete does not throw for a missing file, so an absent file ends the loop at
            // once. If the first file cannot be deleted, the method gives up on it silently and
            // still goes on to the second.
            while (true)
            {
                try
                {
                    File.Delete(filePath);
                }
                catch
                {
                    // i reaches 4 on the fourth failure, which makes four attempts with three
                    // one-second waits in between.
                    i++; if (i > 3) { i = 0; break; }
                    Thread.Sleep(1000);
                    continue;
                }
                break;
            }

            i = 0;

            while (true)
            {
                try
                {
                    // Replace turns each ".txt" in the path into "_xl.txt". Only a failure here,
                    // after four tries, makes the method return false.
                    File.Delete(filePath.Replace(".txt", "_xl.txt"));
                }
                catch
                {
                    i++; if (i > 3) return false;
                    Thread.Sleep(1000);
                    continue;
                }
                break;
            }
            return true;

        }

        /// <summary>
        /// Reads the session's approved flag and adds the column with default 0 when the read
        /// fails. Returns false when the file cannot be opened or the flag cannot be read.
        /// </summary>
        public static bool approved(string sqlFilePath)
        {
            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + sqlFilePath + ";Password=SESSION_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch
            {
                ceconn.Dispose();
                return false;
            }

            bool approved = false;
            SqlCeCommand cmd = new SqlCeCommand("SELECT approved from sessionheaderdata", ceconn);
            try
            {
                // A missing column, a null result from an empty table, or a DBNull value all throw
                // here and lead to the ALTER. If the column already exists, the ALTER fails and
                // that failure is ignored.
                approved = (bool)cmd.ExecuteScalar();
            }
            catch
            {
                cmd = new SqlCeCommand("ALTER TABLE sessionheaderdata ADD COLUMN approved bit default 0", ceconn);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch { }
            }
            cmd.Dispose();
            ceconn.Close(); ceconn.Dispose();
            return approved;
        }

        /// <summary>
        /// Three outcomes: -1 when the file will not open; null when the query throws or the value
        /// is DBNull; 0 when there is no header row, because Convert.ToInt32 maps a null object to
        /// 0.
        /// </summary>
        public static int? getLoggerType(string sqlFilePath)
        {
            int? lt = null;
            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + sqlFilePath + ";Password=SESSION_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch
            {
                ceconn.Dispose();
                return -1;
            }

            SqlCeCommand cmd = new SqlCeCommand("SELECT loggertype from sessionheaderdata", ceconn);
            try
            {
                lt = Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch { }
            
            ceconn.Close(); ceconn.Dispose();
            return lt;
        }

        /// <summary>
        /// Builds "first surname" from the users table and trims it, so a first name of "Ann" with
        /// no surname gives "Ann". An empty GUID or a database that cannot be opened gives "".
        /// </summary>
        public static string getUserName(string userGUID)
        {
            string name = "";
            if (userGUID == "") return name;

            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Data\\MainDatabase.els;Password=MAIN_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch
            {
                ceconn.Dispose();
                return name;
            }

            SqlCeCommand cmd = new SqlCeCommand("SELECT firstname from users where USER_GUID = @userGUID", ceconn);
            try
            {
                cmd.Parameters.AddWithValue("@userGUID", userGUID);
                // A missing row gives an empty first name, and below an empty surname.
                name = cmd.ExecuteScalar().ToString();
            }
            catch { name = ""; }

            cmd.Dispose();

            // This query is outside any try block, so its exceptions reach the caller.
            cmd = new SqlCeCommand("SELECT surname from users where USER_GUID = @userGUID", ceconn);
            cmd.Parameters.AddWithValue("@userGUID", userGUID);
            // Convert.ToString turns a null or DBNull result into "", and the Trim below then
            // removes the joining space.
            name = name + " " + Convert.ToString(cmd.ExecuteScalar());
            cmd.Dispose();
            ceconn.Close();
            ceconn.Dispose();
            return name.Trim();
        }

        /// <summary>
        /// Returns -1 only when the database will not open. An unknown GUID gives 0, because
        /// Convert.ToInt32 maps the null scalar to 0.
        /// </summary>
        public static int userid(string userGUID)
        {
            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Data\\MainDatabase.els;Password=MAIN_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch
            {
                ceconn.Dispose();
                return -1;
            }
            int userId = -1;
            SqlCeCommand cmd = new SqlCeCommand("SELECT userid from Users where USER_GUID = @userGUID", ceconn);
            cmd.Parameters.AddWithValue("@userGUID", userGUID);
            userId = Convert.ToInt32(cmd.ExecuteScalar());

            ceconn.Close(); ceconn.Dispose();
            return userId;
        }

        /// <summary>
        /// Checks credentials by hashing the given password with the user's stored salt and then
        /// matching GUID, hash and salt together. Returns the user id on a match, 0 when nothing
        /// matches, and -1 when the database will not open or hashing reports failure.
        /// </summary>
        public static int userid(string userGUID, string password)
        {
            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Data\\MainDatabase.els;Password=MAIN_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch
            {
                ceconn.Dispose();
                return -1;
            }
            int userId = -1;
            SqlCeCommand cmd = new SqlCeCommand("SELECT salt from Users where USER_GUID = @userGUID", ceconn);
            cmd.Parameters.AddWithValue("@userGUID", userGUID);
            string salt = Convert.ToString(cmd.ExecuteScalar());
            string lvPassword = password;
            // resalt is false, so the stored salt is kept, and lvPassword becomes the same digit
            // string that EncryptPasswordWithSalt produced when the password was set.
            if (EncryptPasswordWithSalt(ref lvPassword, ref salt, false))
            {
                cmd = new SqlCeCommand("SELECT userid from Users where USER_GUID = @userGUID AND password = @password AND Salt = @salt", ceconn);
                cmd.Parameters.AddWithValue("@userGUID", userGUID);
                cmd.Parameters.AddWithValue("@password", lvPassword);
                cmd.Parameters.AddWithValue("@salt", salt);
                userId = Convert.ToInt32(cmd.ExecuteScalar());
            }
            
            ceconn.Close(); ceconn.Dispose();
            return userId;
        }

        /// <summary>
        /// Records one event in softwareaudit in the main database and, when sqlFilePath is
        /// non-empty, the same event in that session's sessionaudit. Returns false only when a
        /// database cannot be opened; exceptions from the inserts propagate. The software row is
        /// inserted first, so a failing session insert leaves only that row.
        /// </summary>
        public static bool addToAudit(string sqlFilePath, string userGUID, string serialno, int actionid, string action, string comment, bool setType = false)
        {
            // These lookups each open the main database on their own and fall back to empty values
            // on failure, so missing settings do not stop the audit.
            string usersName = getUserName(userGUID);
            int? sessionno = null;
            string SDGUID = "";

            string ESGUID = GetESGUID();
            string companyName = GetCompanyName();
            Guid PCGUID = GetPCGUID();

            //Copy to software audit
            SqlCeConnection ceconn2 = new SqlCeConnection(@"Data Source=" + Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Data\\MainDatabase.els;Password=MAIN_DB_PASSWORD;");
            try
            {
                ceconn2.Open();
            }
            catch
            {
                ceconn2.Dispose();
                return false;
            }
            SqlCeConnection ceconn = null;
            if (sqlFilePath != "")
            {
                // getSessionNo returns an int, so sessionno is non-null whenever a path is given.
                // It stays null, and is stored as NULL, only for an empty path.
                sessionno = getSessionNo(sqlFilePath);
                SDGUID = GetSDGUID(sqlFilePath);

                //Copy to session audit
                ceconn = new SqlCeConnection(@"Data Source=" + sqlFilePath + ";Password=SESSION_DB_PASSWORD;");
                try
                {
                    ceconn.Open();
                }
                catch
                {
                    ceconn.Dispose();
                    ceconn2.Close(); ceconn2.Dispose();
                    return false;
                }
            }

            SqlCeCommand cmd;
            // setType is only a request. It is kept only if the probe query below shows that
            // softwareaudit has a loggertype column.
            if (setType)
            {
                cmd = new SqlCeCommand("SELECT loggertype from softwareaudit", ceconn2);
                try
                {
                    // The result is unused; the only thing checked is whether the SELECT throws.
                    object col = cmd.ExecuteScalar();
                }
                catch { setType = false; }
                cmd.Dispose();
            }

            if (setType)
            {
                // eventdatetime comes from getdate() in each database, so the software row and the
                // session row are stamped separately.
                cmd = new SqlCeCommand("INSERT INTO softwareaudit(actionid,userid,userfullname,user_guid,action,eventdatetime,serial,sessionno,comments,pc_guid,es_guid,companyName,sd_guid,loggertype) VALUES (@actionid,@userid,@usersname,@user_guid,@action,getdate(),@serial,@sessionno,@comments,@pc_guid,@es_guid,@companyname,@sd_guid,@loggertype)", ceconn2);
            }
            else
            {
                cmd = new SqlCeCommand("INSERT INTO softwareaudit(actionid,userid,userfullname,user_guid,action,eventdatetime,serial,sessionno,comments,pc_guid,es_guid,companyName,sd_guid) VALUES (@actionid,@userid,@usersname,@user_guid,@action,getdate(),@serial,@sessionno,@comments,@pc_guid,@es_guid,@companyname,@sd_guid)", ceconn2);
            }

            cmd.Parameters.AddWithValue("@actionid", actionid);
            // userid opens the main database again for each insert; an unknown GUID stores 0.
            cmd.Parameters.AddWithValue("@userid", userid(userGUID));
            cmd.Parameters.AddWithValue("@usersname", usersName);
            cmd.Parameters.AddWithValue("@user_guid", userGUID);
            cmd.Parameters.AddWithValue("@action", action);
            // Null, empty or whitespace serials are stored as NULL rather than as text.
            if (serialno == null || serialno.Trim() == "") { cmd.Parameters.AddWithValue("@serial", DBNull.Value); }
            else
            {
                cmd.Parameters.AddWithValue("@serial", serialno);
            }
            if (sessionno == null) { cmd.Parameters.AddWithValue("@sessionno", DBNull.Value); }
            else { cmd.Parameters.AddWithValue("@sessionno", sessionno); }
            cmd.Parameters.AddWithValue("@comments", comment);
            cmd.Parameters.AddWithValue("@pc_guid", PCGUID);
            cmd.Parameters.AddWithValue("@es_guid", ESGUID);
            cmd.Parameters.AddWithValue("@companyname", companyName);
            if (SDGUID == "") { cmd.Parameters.AddWithValue("@sd_guid", DBNull.Value); }
            else { cmd.Parameters.AddWithValue("@sd_guid", SDGUID); }
            if (setType)
            {
                // getLoggerType opens the session file once more; its -1, null or 0 outcomes are
                // stored as described there.
                int? col = getLoggerType(sqlFilePath);
                if (col == null) { cmd.Parameters.AddWithValue("@loggertype", DBNull.Value); }
                else { cmd.Parameters.AddWithValue("@loggertype", col); }
            }
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            if (ceconn != null)
            {
                // The session copy's INSERT has no loggertype column, whatever setType is.
                cmd = new SqlCeCommand("INSERT INTO sessionaudit(actionid,userid,userfullname,user_guid,action,eventdatetime,serial,sessionno,comments,pc_guid,es_guid,companyName,sd_guid) VALUES (@actionid,@userid,@usersname,@user_guid,@action,getdate(),@serial,@sessionno,@comments,@pc_guid,@es_guid,@companyname,@sd_guid)", ceconn);
                cmd.Parameters.AddWithValue("@actionid", actionid);
                cmd.Parameters.AddWithValue("@userid", userid(userGUID));
                cmd.Parameters.AddWithValue("@usersname", usersName);
                cmd.Parameters.AddWithValue("@user_guid", userGUID);
                cmd.Parameters.AddWithValue("@action", action);
                if (serialno == null || serialno.Trim() == "") { cmd.Parameters.AddWithValue("@serial", DBNull.Value); }
                else
                {
                    cmd.Parameters.AddWithValue("@serial", serialno);
                }
                if (sessionno == null) { cmd.Parameters.AddWithValue("@sessionno", DBNull.Value); }
                else { cmd.Parameters.AddWithValue("@sessionno", sessionno); }
                cmd.Parameters.AddWithValue("@comments", comment);
                cmd.Parameters.AddWithValue("@pc_guid", PCGUID);
                cmd.Parameters.AddWithValue("@es_guid", ESGUID);
                cmd.Parameters.AddWithValue("@companyname", companyName);
                if (SDGUID == "") { cmd.Parameters.AddWithValue("@sd_guid", DBNull.Value); }
                else { cmd.Parameters.AddWithValue("@sd_guid", SDGUID); }
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                ceconn.Close(); ceconn.Dispose();
            }
            ceconn2.Close(); ceconn2.Dispose();
            return true;
        }

        /// <summary>
        /// Sets approved = 1 on every header row, then audits under action id 16. The audit comment
        /// holds "Data Approved", the file path and any note on separate lines, and getSignatures
        /// reads that text back.
        /// </summary>
        public static bool approveData(string userGUID, int userid, string usersName, string serialno, string sqlFilePath, string comments = "")
        {
            int sessionno = getSessionNo(sqlFilePath);
            string SDGUID = GetSDGUID(sqlFilePath);

            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + sqlFilePath + ";Password=SESSION_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch
            {
                ceconn.Dispose();
                return false;
            }

            // For example, the note "checked" produces three lines: "Data Approved", the path,
            // then "checked".
            if (comments != "")
            {
                comments = "Data Approved" + Environment.NewLine + sqlFilePath + Environment.NewLine + comments;
            }
            else
            {
                comments = "Data Approved" + Environment.NewLine + sqlFilePath;
            }

            SqlCeCommand cmd = new SqlCeCommand("UPDATE sessionheaderdata set [approved] = 1", ceconn);
            cmd.ExecuteNonQuery();
            cmd.Dispose();
            ceconn.Close(); ceconn.Dispose();

            // The audit is written after the update and its result is not checked, so true comes
            // back even if addToAudit returns false.
            addToAudit(sqlFilePath, userGUID, serialno, 16, "DataIsApprovedOrUnaproved", comments, true);
            return true;
        }

        /// <summary>
        /// Works like approveData but clears approved, under the same action id 16. getSignatures
        /// tells the two apart by finding "un-approve" in the lowercased "Data Un-Approved" prefix.
        /// </summary>
        public static bool unApproveData(string userGUID, int userid, string usersName, string serialno, string sqlFilePath, string comments = "")
        {
            int sessionno = getSessionNo(sqlFilePath);
            string SDGUID = GetSDGUID(sqlFilePath);

            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + sqlFilePath + ";Password=SESSION_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch
            {
                ceconn.Dispose();
                return false;
            }

            if (comments != "")
            {
                comments = "Data Un-Approved" + Environment.NewLine + sqlFilePath + Environment.NewLine + comments;
            }
            else
            {
                comments = "Data Un-Approved" + Environment.NewLine + sqlFilePath;
            }

            SqlCeCommand cmd = new SqlCeCommand("UPDATE sessionheaderdata set [approved] = 0", ceconn);
            cmd.ExecuteNonQuery();
            cmd.Dispose();
            ceconn.Close(); ceconn.Dispose();

            addToAudit(sqlFilePath, userGUID, serialno, 16, "DataIsApprovedOrUnaproved", comments, true);
            return true;
        }

        /// <summary>
        /// Returns the email settings rows, with an added emailTo column whose first-row value is
        /// every admin address joined by commas (two addresses A and B give "A,B"). Returns null
        /// when the database will not open.
        /// </summary>
        public static DataTable SMTPsettings()
        {
            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Data\\MainDatabase.els;Password=MAIN_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch
            {
                ceconn.Dispose();
                return null;
            }
            DataTable dt = new DataTable();
            SqlCeDataAdapter da = new SqlCeDataAdapter("SELECT outgoingSMTPServer,outgoingSMTPPortNumber,username,password,fromAddress,enableSecureConnection from EmailSettings", ceconn);
            da.Fill(dt);
            da.Dispose();
            // With no settings rows, the table comes back empty and has no emailTo column, so
            // callers must check Rows.Count before using it.
            if (dt.Rows.Count > 0)
            {
                string email = "";
                dt.Columns.Add("emailTo", System.Type.GetType("System.String"));
                SqlCeCommand cmd = new SqlCeCommand("SELECT emailAddress from AdminEmails", ceconn);
                SqlCeDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    if (email == "")
                    {
                        email = dr.GetString(0);
                    }
                    else
                    {
                        email = email + "," + dr.GetString(0);
                    }
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
                // Only the first settings row receives the address list.
                DataRow r = dt.Rows[0];
                r.BeginEdit();
                r["emailTo"] = email;
                // AcceptChanges ends the edit and marks the row Unchanged.
                r.AcceptChanges();
            }

            ceconn.Close(); ceconn.Dispose();
            return dt;
        }

        /// <summary>
        /// Hashes salt + password with SHA-256 and writes the result back into password as the
        /// decimal values of the 32 hash bytes run together, so bytes 7 and 200 give "7200". With
        /// resalt set, salt is first replaced by a new value built the same way from 30 random
        /// characters. Returns false when either string exceeds 100 characters or the hash text is
        /// empty.
        /// </summary>
        public static bool EncryptPasswordWithSalt(ref string password, ref string salt, bool resalt)
        {
            bool blFunDone = false;
            //Make salt
            string abc = "abcdefghijklmnopqrstuvwxyz0123456789";
            int intSaltLength = new Random().Next(60, 74);
            byte[] saltBytes = new byte[30];
            using (var rng = new RNGCryptoServiceProvider()) { rng.GetBytes(saltBytes); }
            // Each random byte picks a character by remainder. For example, byte 40 gives 40 % 36
            // = 4, which is "e".
            string newSalt = new string(saltBytes.Select(b => abc[b % abc.Length]).ToArray());

            SHA256CryptoServiceProvider sha = new SHA256CryptoServiceProvider();
            if (resalt)
            {
                // The salt that gets stored is the digest of the random characters, not the
                // characters themselves.
                byte[] hash2 = sha.ComputeHash(Encoding.Default.GetBytes(newSalt));
                StringBuilder sb2 = new StringBuilder();
                for (int i = 0; i < hash2.Length; i++)
                {
                    sb2.Append(hash2[i].ToString());
                }
                salt = sb2.ToString();
            }
            // The salt comes first in the hashed text. Encoding.Default is the machine's default
            // encoding, so a login must produce the same bytes as those used when the password was
            // set.
            string lvToBeHashed = salt + password;
            byte[] hash = sha.ComputeHash(Encoding.Default.GetBytes(lvToBeHashed));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString());
            }
            password = sb.ToString();
            int PasswordSaltLen = salt.Length;
            int EncryptedPasswordLen = sb.Length;
            // Results are rejected when the salt or the hash is longer than 100 characters. Each
            // is at most 96 digits, so any password length is accepted.
            if (PasswordSaltLen > 100 || EncryptedPasswordLen > 100)
            {
                return false;
            }
            if (password.Length > 0)
                blFunDone = true;
            return blFunDone;
        }

        /// <summary>
        /// Reads PC_GUID from the local-machine subkey. A missing key (lmk is null), a missing
        /// value (the "" default) or malformed text all throw inside the try and yield Guid.Empty.
        /// </summary>
        public static Guid GetPCGUID()
        {
            Guid PCGUID = Guid.Empty;
            try
            {
                RegistryKey lmk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(lansano32BitKey, false);
                PCGUID = new Guid(lmk.GetValue("PC_GUID", "").ToString());
            }
            catch { }
            
            return PCGUID;
        }

        /// <summary>
        /// Returns 0 when the file will not open or has no header row. A failing query propagates
        /// its exception.
        /// </summary>
        public static int getSessionNo(string sqlFilePath)
        {
            int sessionNo = 0;
            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + sqlFilePath + ";Password=SESSION_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch
            {
                ceconn.Dispose();
                return sessionNo;
            }

            SqlCeCommand cmd = new SqlCeCommand("SELECT sessionno from sessionheaderdata", ceconn);
            sessionNo = Convert.ToInt32(cmd.ExecuteScalar());

            cmd.Dispose();
            ceconn.Close(); ceconn.Dispose();
            return sessionNo;
        }

        /// <summary>
        /// Returns the configured export folder. It falls back to Documents when the database will
        /// not open or the setting is empty or unreadable, and returns the text "MISSING" when a
        /// configured folder does not exist, so callers must check for that value before using the
        /// path.
        /// </summary>
        public static string getExportLocation()
        {
            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Data\\MainDatabase.els;Password=MAIN_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch
            {
                ceconn.Dispose();
                return filePath;
            }
            
            SqlCeCommand cmd = new SqlCeCommand("SELECT defaultexportdatalocation from softwaresettings", ceconn);
            try
            {
                // A null scalar throws on ToString and is treated as empty; DBNull gives ""
                // directly.
                filePath = cmd.ExecuteScalar().ToString();
            }
            catch
            {
                filePath = "";
            }
            cmd.Dispose();
            if (filePath != "")
            {
                if (!Directory.Exists(filePath))
                {
                    filePath = "MISSING";
                }
            }
            else { filePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
            ceconn.Close(); ceconn.Dispose();
            return filePath;
        }


        /// <summary>
        /// Unlike getExportLocation, a configured folder that does not exist falls back to
        /// Documents instead of a marker value. The query is outside any try block, so a missing
        /// row or table throws to the caller.
        /// </summary>
        public static string getDownloadLocation()
        {
            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Data\\MainDatabase.els;Password=MAIN_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch
            {
                ceconn.Dispose();
                return filePath;
            }
            
            SqlCeCommand cmd = new SqlCeCommand("SELECT defaultdownloaddatalocation from softwaresettings", ceconn);
            filePath = cmd.ExecuteScalar().ToString();
            cmd.Dispose();
            if (!Directory.Exists(filePath))
            {
                filePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            ceconn.Close(); ceconn.Dispose();
            return filePath;
        }

        /// <summary>
        /// Commenting depends on bit 5 (mask 16) of the user's userRights. An unknown user, a
        /// database that cannot be opened or an unreadable value leaves rights at 0 and denies.
        /// </summary>
        public static bool canUserComment(string userGUID)
        {
            bool canCommment = false;
            int userRights = 0;

            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Data\\MainDatabase.els;Password=MAIN_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch { ceconn.Dispose(); return canCommment; }
            var cmd2 = new SqlCeCommand("SELECT userRights FROM users where user_guid = @userguid", ceconn);
            cmd2.Parameters.AddWithValue("@userguid", userGUID);
            try
            {
                userRights = Convert.ToInt32(cmd2.ExecuteScalar());
            }
            catch (Exception ex)
            {
            }
            ceconn.Close(); ceconn.Dispose();

            if (IsBitOn(userRights, 5))
            {
                canCommment = true;
            }
            return canCommment;
        }

        /// <summary>
        /// Approval depends on bit 7 (mask 64) of userRights; any failure leaves rights at 0 and
        /// denies.
        /// </summary>
        public static bool canUserApprove(string userGUID)
        {
            bool canApprove = false;
            var userRights = 0;

            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Data\\MainDatabase.els;Password=MAIN_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch { ceconn.Dispose(); return canApprove; }
            var cmd2 = new SqlCeCommand("SELECT userRights FROM users where user_guid = @userguid", ceconn);
            cmd2.Parameters.AddWithValue("@userguid", userGUID);
            try
            {
                userRights = Convert.ToInt32(cmd2.ExecuteScalar());
            }
            catch (Exception ex)
            {
            }
            ceconn.Close(); ceconn.Dispose();

            if (IsBitOn(userRights, 7))
            {
                canApprove = true;
            }
            return canApprove;
        }

        /// <summary>
        /// Export depends on bit 6 (mask 32) of userRights; any failure leaves rights at 0 and
        /// denies.
        /// </summary>
        public static bool canUserExport(string userGUID)
        {
            bool canExport = false;
            int userRights = 0;

            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Data\\MainDatabase.els;Password=MAIN_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch { ceconn.Dispose(); return canExport; }
            var cmd2 = new SqlCeCommand("SELECT userRights FROM users where user_guid = @userguid", ceconn);
            cmd2.Parameters.AddWithValue("@userguid", userGUID);
            try
            {
                userRights = Convert.ToInt32(cmd2.ExecuteScalar());
            }
            catch (Exception ex)
            {
            }
            ceconn.Close(); ceconn.Dispose();

            if (IsBitOn(userRights, 6))
            {
                canExport = true;
            }
            return canExport;
        }

        /// <summary>
        /// Bits are numbered from 1: "-" binds tighter than "&gt;&gt;", so this shifts by bit - 1.
        /// For example, 80 (binary 1010000) has bits 5 and 7 on: 80 &gt;&gt; 4 = 5 and 80 &gt;&gt;
        /// 6 = 1 are odd, while 80 &gt;&gt; 5 = 2 is even. C# masks int shift counts to five bits,
        /// so bit 0 shifts by 31 and tests the sign bit.
        /// </summary>
        public static bool IsBitOn(int valin, short bit)
        {
            if (((valin >> bit - 1) & 1) == 1) return true; else return false;
        }

        /// <summary>
        /// Returns "" when the database will not open, the settings table is empty (the null
        /// scalar's ToString throws and is caught) or the query fails.
        /// </summary>
        public static string GetESGUID()
        {
            string ESGUID = "";
            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Data\\MainDatabase.els;Password=MAIN_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch { ceconn.Dispose(); return ESGUID; }

            var cmd2 = new SqlCeCommand("SELECT ES_GUID FROM SoftwareSettings", ceconn);
            try
            {
                ESGUID = cmd2.ExecuteScalar().ToString();
            }
            catch (Exception ex)
            {
            }
            ceconn.Close(); ceconn.Dispose();
            return ESGUID;
        }

        /// <summary>
        /// Returns "" on any open or query failure, and for a null scalar.
        /// </summary>
        public static string GetInstallationName()
        {
            string InstallationName = "";
            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Data\\MainDatabase.els;Password=MAIN_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch { ceconn.Dispose(); return InstallationName; }

            var cmd2 = new SqlCeCommand("SELECT installationname FROM SoftwareSettings", ceconn);
            try
            {
                InstallationName = cmd2.ExecuteScalar().ToString();
            }
            catch (Exception ex)
            {
            }
            ceconn.Close(); ceconn.Dispose();
            return InstallationName;
        }

        /// <summary>
        /// Reads from the session file rather than the main database; returns "" on any failure.
        /// addToAudit stores "" as NULL.
        /// </summary>
        public static string GetSDGUID(string sqlFilePath)
        {
            string SDGUID = "";
            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + sqlFilePath + ";Password=SESSION_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch { ceconn.Dispose(); return SDGUID; }

            var cmd2 = new SqlCeCommand("SELECT SD_GUID FROM sessionheaderdata", ceconn);
            try
            {
                SDGUID = cmd2.ExecuteScalar().ToString();
            }
            catch (Exception ex)
            {
            }
            ceconn.Close(); ceconn.Dispose();
            return SDGUID;
        }

        /// <summary>
        /// Returns "" on any open or query failure, and for a null scalar.
        /// </summary>
        public static string GetCompanyName()
        {
            string CompanyName = "";
            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Data\\MainDatabase.els;Password=MAIN_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch { ceconn.Dispose(); return CompanyName; }

            var cmd2 = new SqlCeCommand("SELECT companyName FROM SoftwareSettings", ceconn);
            try
            {
                CompanyName = cmd2.ExecuteScalar().ToString();
            }
            catch (Exception ex)
            {
            }
            ceconn.Close(); ceconn.Dispose();
            return CompanyName;
        }

        /// <summary>
        /// Returns -1 on an open failure or a failing or DBNull read, and 0 when SoftwareSettings
        /// has no row.
        /// </summary>
        public static int getTimeOut()
        {
            int timeout = -1;
            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Data\\MainDatabase.els;Password=MAIN_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch { ceconn.Dispose(); return -1; }

            var cmd2 = new SqlCeCommand("SELECT autoLogoutTime FROM SoftwareSettings", ceconn);
            try
            {
                timeout = Convert.ToInt32(cmd2.ExecuteScalar());
            }
            catch (Exception ex)
            {
            }
            ceconn.Close(); ceconn.Dispose();
            return timeout;
        }

        /// <summary>
        /// Builds a one-row "signatures" table of nine text columns from the latest session audit
        /// events with action ids 12, 13 and 16. A missing event leaves its three cells as "".
        /// Returns null when the file will not open.
        /// </summary>
        public static DataTable getSignatures(string sqlFilePath, bool approved)
        {
            SqlCeConnection ceconn = new SqlCeConnection(@"Data Source=" + sqlFilePath + ";Password=SESSION_DB_PASSWORD;");
            try
            {
                ceconn.Open();
            }
            catch { ceconn.Dispose(); return null; }
            DataTable dt = new DataTable();
            dt.TableName = "signatures";
            dt.Columns.Add("initialisedbyname");
            dt.Columns.Add("initialisedbycompany");
            dt.Columns.Add("initialisedbydate");

            dt.Columns.Add("stoppedbyname");
            dt.Columns.Add("stoppedbycompany");
            dt.Columns.Add("stoppedbydate");

            dt.Columns.Add("approvedbyname");
            dt.Columns.Add("approvedbycompany");
            dt.Columns.Add("approvedbydate");

            DataRow dr = dt.Rows.Add();
            // Columns added with only a name are string columns, and each cell starts as "", so an
            // absent event gives empty text rather than DBNull.
            for (int i = 0; i < 9; i++) { dr[i] = ""; }
            var cmd2 = new SqlCeCommand("SELECT TOP (1) userFullName, companyName, eventDateTime from sessionAudit where actionid = 12 order by eventdatetime desc", ceconn);//12 = logging enabled
            var dr2 = cmd2.ExecuteReader();
            // TOP (1) with a descending time means only the most recent event of this kind is
            // used.
            while (dr2.Read())
            {
                if (dr2.GetValue(0) != DBNull.Value) dr[0] = dr2.GetString(0);
                if (dr2.GetValue(1) != DBNull.Value) dr[1] = dr2.GetString(1);
                if (dr2.GetValue(2) != DBNull.Value) dr[2] = dr2.GetDateTime(2);
            }
            dr2.Close(); dr2.Dispose();
            cmd2.Dispose();

            cmd2 = new SqlCeCommand("SELECT TOP (1) userFullName, companyName, eventDateTime from sessionAudit where actionid = 13 order by eventdatetime desc", ceconn);
            dr2 = cmd2.ExecuteReader();
            while (dr2.Read())
            {
                if (dr2.GetValue(0) != DBNull.Value) dr[3] = dr2.GetString(0);
                if (dr2.GetValue(1) != DBNull.Value) dr[4] = dr2.GetString(1);
                if (dr2.GetValue(2) != DBNull.Value) dr[5] = dr2.GetDateTime(2);
            }
            dr2.Close(); dr2.Dispose();
            cmd2.Dispose();

            if (approved)
            {
                // Only the latest action-16 event is read. If it is an un-approval written by
                // unApproveData, the approved columns stay empty even when an earlier approval
                // exists.
                cmd2 = new SqlCeCommand("SELECT TOP (1) userFullName, companyName, eventDateTime, comments from sessionAudit where actionid = 16 order by eventdatetime desc", ceconn);
                dr2 = cmd2.ExecuteReader();
                while (dr2.Read())
                {
                    if (dr2.GetValue(3) != DBNull.Value)
                    {
                        if (!dr2.GetString(3).ToLower().Contains("un-approve"))
                        {
                            if (dr2.GetValue(0) != DBNull.Value) dr[6] = dr2.GetString(0);
                            if (dr2.GetValue(1) != DBNull.Value) dr[7] = dr2.GetString(1);
                            if (dr2.GetValue(2) != DBNull.Value) dr[8] = dr2.GetDateTime(2);
                        }
                    }
                }
            }
            dr2.Close(); dr2.Dispose();
            cmd2.Dispose();

            // Leaves the row in the Unchanged state for callers.
            dr.AcceptChanges();
            ceconn.Close(); ceconn.Dispose();
            return dt;
        }

        /// <summary>
        /// Overwrites the lock file beside the entry assembly with the current UTC time. Returns
        /// false on any write error.
        /// </summary>
        public static bool updateLocking()
        {
            try
            {
                TextWriter tw = new StreamWriter(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\gropen.cfr", false);
                // In a custom format ":" is the current culture's time separator. The fallback
                // parse in getLocking allows for "." there.
                tw.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.UtcNow));
                tw.Close(); tw.Dispose();
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Reads the first line of the lock file and parses it with the current culture. A missing
        /// or unreadable file, or text that will not parse, gives the same value as new DateTime().
        /// The result is not marked as UTC.
        /// </summary>
        public static DateTime getLocking()
        {
            DateTime dateTime = new DateTime();
            try
            {
                TextReader tr = new StreamReader(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\gropen.cfr");
                string datetime = tr.ReadLine();
                tr.Close(); tr.Dispose();
                try
                {
                    DateTime.TryParse(datetime, out dateTime);
                }
                catch
                {
                    string[] dateTimes = datetime.Split(' ');
                    string[] dates = dateTimes[0].Split('-');
                    string[] time = dateTimes[1].Replace(".", ":").Split(':');
                    dateTime = new DateTime(Convert.ToInt32(dates[0]),Convert.ToInt32(dates[1]),Convert.ToInt32(dates[2]),Convert.ToInt32(time[0]),Convert.ToInt32(time[1]),Convert.ToInt32(time[2]));
                }
            }
            catch { return new DateTime(); }
            return dateTime;
        }

        /// <summary>
        /// When a user is given and no process matches the name filter below, logs a software-only
        /// "UserLogsOut" audit with action id 5. It then deletes the lock file; File.Delete does
        /// nothing for a missing file, so false means an I/O or permission error.
        /// </summary>
        public static bool killLocking(string UserGUID)
        {
            if (UserGUID != "")
            {
                    Process[] pros = System.Diagnostics.Process.GetProcesses();
                    Process viewGraph = null;
                    foreach (Process host in pros)
                    {
                        // The match ignores case and excludes names that contain "graph" or
                        // "audit". The first match ends the scan.
                        if (host.ProcessName.ToLower().Contains("sytavan21cfr") && !host.ProcessName.ToLower().Contains("graph") && !host.ProcessName.ToLower().Contains("audit"))
                        {
                            viewGraph = host;
                            break;
                        }
                    }
                    // The empty path makes addToAudit write only to softwareaudit, and setType
                    // false skips the loggertype probe.
                    if (viewGraph == null)
                        addToAudit("", UserGUID, "", 5, "UserLogsOut", "Closed graph application", false);
            }

            try
            {
                File.Delete(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\gropen.cfr");
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Instead of deleting the lock file, rewrites it with a time 365 days before now, so
        /// getLocking returns a year-old time while the file stays in place.
        /// </summary>
        public static bool killLocking2()
        {
            try
            {
                TextWriter tw = new StreamWriter(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\gropen.cfr", false);
                tw.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.UtcNow.AddDays(-365)));
                tw.Close(); tw.Dispose();
            }
            catch { return false; }
            return true;
        }
    }
}
