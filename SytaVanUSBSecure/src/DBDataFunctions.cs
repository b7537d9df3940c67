using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlServerCe;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Linq;
using System.Security.Cryptography;
using SytaVanUSBSecure.Models;
using SytaVanUSBSecure.Properties;
using SytaVanUSBSecure;

namespace SytaVanUSBSecure
{
    /// <summary>
    /// Holds no per-call state beyond the connection-string fields, which are never reassigned, so
    /// a new instance behaves exactly like an existing one; ImportUsersAndSettings relies on this
    /// when it creates a second instance to reload settings.
    /// </summary>
    class DBDataFunctions
    {
        /// <summary>
        /// Connection string for the main database; |DataDirectory| is resolved by ADO.NET at
        /// connect time, and the password both encrypts a newly created file and is required to
        /// open an existing one, so changing it makes existing main databases unreadable.
        /// </summary>
        string connectionString = @"Data Source=|DataDirectory|\Data\MainDatabase.els;Encrypt Database=True;Password=MAIN_DB_PASSWORD";
        /// <summary>
        /// First half of every session-file connection string: the caller's file path is appended
        /// directly after |DataDirectory| with nothing in between, and the second half below
        /// supplies encryption and password.
        /// </summary>
        string sessionConnectionPart1 = @"Data Source=|DataDirectory|";
        /// <summary>
        /// Closing half of the session connection string; every session-file method concatenates
        /// part 1 + path + part 2, so a session file written with this password can only be
        /// reopened with the same value.
        /// </summary>
        string sessionConnectionPart2 = @";Encrypt Database=True;Password=SESSION_DB_PASSWORD";
        /// <summary>
        /// A complete session connection string pointing at a fixed temporary file under the Data
        /// folder, using the same session password as the two parts above.
        /// </summary>
        string tempsessionstringconnection = @"Data Source=|DataDirectory|\Data\tempsession2.els;Encrypt Database=True;Password=SESSION_DB_PASSWORD";

        /// <summary>
        /// First half of the connection string for user/settings export files; the export path is
        /// appended directly after |DataDirectory|, exactly as for session files.
        /// </summary>
        string userExportConnectionPart1 = @"Data Source=|DataDirectory|";
        /// <summary>
        /// Export files use their own password, so CreateUsersExportDatabase and
        /// UsersAndSettingsFromDbFile must both use this same pair of parts for an export to be
        /// importable.
        /// </summary>
        string userExportConnectionPart2 = @";Encrypt Database=True;Password=USER_EXPORT_DB_PASSWORD";
        /// <summary>
        /// Used only to build error-code strings, e.g. "IOEXDB" + 7 + "#0001" gives "IOEXDB7#0001";
        /// the upgrade steps compare against the version stored in the database, not against this
        /// field.
        /// </summary>
        int currentdbversion = 7;

        // Check connection
        public bool VerifyDatabaseExists(ref string errorcode)
        {
            // Makes sure the main database exists and carries the newest schema: a missing file is
            // created from the createmain9 script, an existing one is upgraded by each altermainN
            // script whose N exceeds the stored version. The result is true only when errorcode is
            // still empty and no error flag was raised, so callers must pass errorcode in as ""
            // because any non-empty incoming text alone makes the method return false.
            SqlCeConnection dbConnection = null;

            string dataDirectoryPath;
            dbConnection = new SqlCeConnection(connectionString);

            // The Data folder next to the executing assembly is created up front because
            // SqlCeEngine.CreateDatabase cannot create missing parent folders for the file named
            // in the connection string.
            dataDirectoryPath = Path.Combine(Path.GetFullPath(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "Data");

            bool errorexists = false;
            try
            {
                // A directory that already exists is left untouched; only its absence triggers
                // creation.
                if (!Directory.Exists(dataDirectoryPath))
                {
                    Directory.CreateDirectory(dataDirectoryPath);
                }
            }
            catch (IOException)
            {
                // Only errorcode is set here, not errorexists, yet the final check still returns
                // false because errorcode is no longer empty; execution continues and may still
                // try to create or open the database.
                errorcode = "IOEXDB"+ currentdbversion+"#0001";
            }
            catch (Exception )
            {
                errorcode = "EXDB" + currentdbversion + "#0002";
            }

            // Chooses between creating and upgrading using the file path the main connection
            // points at; only an absent file leads to creation, so a present but empty or damaged
            // file goes to the upgrade branch.
            if (!File.Exists(dbConnection.Database))
            {
                // create db here 
                try
                {
                    String line = "";
                    int splitServicesqlArrayCounter = 0;
                    // SqlCeEngine uses the same connection string, so the new file is encrypted
                    // with the main password from the start.
                    SqlCeEngine en = new SqlCeEngine(connectionString);
                    // CreateDatabase writes an empty database file; it is only reached when the
                    // file check found no file, since creating over an existing file is an error.
                    en.CreateDatabase();
                    // OpenSqlFile for Creation of main database
                    string[] servicesqlarray = Resources.createmain9.Split(new string[] { "GO" }, StringSplitOptions.None);

                    // One command object is reused for the whole creation script; only its
                    // CommandText changes per statement, and the connection is opened just below.
                    SqlCeCommand sqlCMD = new SqlCeCommand("", dbConnection);
                    #region Database
                    try
                    {
                        dbConnection.Open();

                        foreach (string sqlstatement in servicesqlarray)
                        {
                            // Counted before the length test, so the number in the error code is
                            // the 1-based position of the failing piece in the split array, blank
                            // pieces included; e.g. a failure in the third non-blank statement
                            // after one blank piece reports 4.
                            splitServicesqlArrayCounter++;
                            // Pieces of five characters or fewer, such as the "\r\n" left between
                            // two GO separators, are skipped so no empty command is executed.
                            if (sqlstatement.Length > 5)
                            {
                                // Keeps the statement being run so the debug message can show
                                // which piece of the script failed.
                                line = sqlstatement;
                                sqlCMD.CommandText = sqlstatement;
                                sqlCMD.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (IOException)
                    {
                        // Reports an I/O failure while running the creation script, with the piece
                        // counter appended, and marks the whole call as failed.
                        errorcode = "IOEXDB" + currentdbversion + "#0003#"+ splitServicesqlArrayCounter;
                        errorexists = true;
                    }
                    catch (Exception ex)
                    {
                        // In debug mode the failing statement text and database message are shown
                        // to the user; otherwise only the error code is returned.
                        if (globalClass.DBDEBUGMODE)
                        {
                            MessageBox.Show("Error creating database " + line + "---" + ex.Message);
                        }
                        errorexists = true;
                        errorcode = "EXDB" + currentdbversion + "#004#" + splitServicesqlArrayCounter;
                        
                    }
                    finally
                    {
                        // Closes the connection whether or not the script completed; the newly
                        // created file is not removed, so a later call finds the file and takes
                        // the upgrade branch instead of recreating it.
                        dbConnection.Close();
                    }
                    #endregion

                }
                catch (IOException )
                {
                    // Catches failures from CreateDatabase itself or from reading the script
                    // resource, before any statement ran.
                    errorcode = "IOEXDB" + currentdbversion + "#005";
                    errorexists = true;
                }
                catch (Exception )
                {
                    errorcode = "EXDB" + currentdbversion + "#0006";
                    errorexists = true;

                }
            }
            else
            {
                // check if old database needs alteration for and add new columns
                SqlCeConnection dbConnectionAlter = new SqlCeConnection(connectionString);

                // Reads the schema version from the single DatabaseVersion row with id 1; each
                // upgrade step below rewrites that same row.
                SqlCeCommand sqlCMDAlter = new SqlCeCommand("SELECT databaseVersionNumber FROM databaseVersion WHERE databaseVersionId = 1", dbConnectionAlter);

                int databaseVersion = -1;
                #region AlterDatabase
                try
                {
                    string line = "";
                    dbConnectionAlter.Open();
                    // If the row is missing, ExecuteScalar returns null and Convert.ToInt32(null)
                    // yields 0, which lands in the unsupported-version branch below; a DBNull
                    // value would instead throw and reach the outer catch.
                    databaseVersion = Convert.ToInt32(sqlCMDAlter.ExecuteScalar());
                    
                  
                    // Versions below 4 are rejected without any change; the message is placed in
                    // errorcode, which by itself makes the method return false.
                    if (databaseVersion < 4) // this is not supported by this version
                    {
                        errorcode= "Your database version is not supported in this software, please use RC7 to upgrade the database";
                    }
                    else
                    {
                            // The upgrade steps are independent ifs rather than else-ifs so they
                            // chain: a database at version 4 runs the scripts for 5, 6, 7, 8 and 9
                            // in order, while one at 6 skips 5 and 6 and runs 7, 8 and 9.
                            if (databaseVersion < 5)
                            {
                                string[] servicesqlarray = Resources.altermain5.Split(new string[] { "GO" }, StringSplitOptions.None);

                                // Each step swaps in a fresh command on the same connection; this
                                // first step relies on the connection opened just after the
                                // version query.
                                sqlCMDAlter = new SqlCeCommand("", dbConnectionAlter);
                                try
                                {
                                    
                                    foreach (string sqlstatement in servicesqlarray)
                                    {
                                        if (sqlstatement.Length > 5)
                                        {
                                            line = sqlstatement;
                                            sqlCMDAlter.CommandText = sqlstatement;
                                            sqlCMDAlter.ExecuteNonQuery();
                                        }
                                    }
                                    // now update version number
                                    sqlCMDAlter = new SqlCeCommand("Update DatabaseVersion Set databaseVersionNumber = @databaseVersionNumber WHERE databaseVersionId = 1", dbConnectionAlter);
                                    // The stored version is written right after its script
                                    // succeeds, so if a later step fails the database keeps the
                                    // last completed version and the next call resumes from there.
                                    sqlCMDAlter.Parameters.AddWithValue("@databaseVersionNumber", 5);
                                    sqlCMDAlter.ExecuteNonQuery();

                                    databaseVersion = 5;
                                }
                                catch (Exception ex)
                                {
                                    if (globalClass.DBDEBUGMODE)
                                    {
                                        MessageBox.Show("Error altering database " + line + "---" + ex.Message);
                                    }
                                    // Rethrows with only the message so the outer catch sets the
                                    // EXUDB error code; e.g. a failure in step 6 on a database
                                    // upgraded to 5 in this call gives "EXUDB7#CV5#2001".
                                    throw new Exception(ex.Message);
                                }
                                finally
                                {
                                    // Each step closes the connection in its own finally, which is
                                    // why every later step checks the state and reopens it before
                                    // running its script.
                                    dbConnectionAlter.Close();
                                }

                            }


                            if (databaseVersion < 6)
                            {
                                string[] servicesqlarray = Resources.altermain6.Split(new string[] { "GO" }, StringSplitOptions.None);

                                sqlCMDAlter = new SqlCeCommand("", dbConnectionAlter);
                                try
                                {
                                    // Needed because the previous step's finally closed the
                                    // connection; when this is the first step to run, the
                                    // connection is still open from the version query.
                                    if (dbConnectionAlter.State != ConnectionState.Open)
                                    {
                                        dbConnectionAlter.Open();
                                    }
                                    foreach (string sqlstatement in servicesqlarray)
                                    {
                                        if (sqlstatement.Length > 5)
                                        {
                                            line = sqlstatement;
                                            sqlCMDAlter.CommandText = sqlstatement;
                                            sqlCMDAlter.ExecuteNonQuery();
                                        }
                                    }
                                    // now update version number
                                    sqlCMDAlter = new SqlCeCommand("Update DatabaseVersion Set databaseVersionNumber = @databaseVersionNumber WHERE databaseVersionId = 1", dbConnectionAlter);
                                    sqlCMDAlter.Parameters.AddWithValue("@databaseVersionNumber", 6);
                                    sqlCMDAlter.ExecuteNonQuery();

                                    databaseVersion = 6;
                                }
                                catch (Exception ex)
                                {
                                    if (globalClass.DBDEBUGMODE)
                                    {
                                        MessageBox.Show("Error altering database " + line + "---" + ex.Message);
                                    }
                                    throw new Exception(ex.Message);
                                    
                                }
                                finally
                                {
                                    dbConnectionAlter.Close();
                                }

                            }
                            // Same pattern as the earlier steps: run altermain7, then record 7 in
                            // the DatabaseVersion row on the same connection.
                            if (databaseVersion < 7)
                            {
                                string[] servicesqlarray = Resources.altermain7.Split(new string[] { "GO" }, StringSplitOptions.None);

                                sqlCMDAlter = new SqlCeCommand("", dbConnectionAlter);
                                try
                                {
                                    if (dbConnectionAlter.State != ConnectionState.Open)
                                    {
                                        dbConnectionAlter.Open();
                                    }
                                    foreach (string sqlstatement in servicesqlarray)
                                    {
                                        if (sqlstatement.Length > 5)
                                        {
                                            line = sqlstatement;
                                            sqlCMDAlter.CommandText = sqlstatement;
                                            sqlCMDAlter.ExecuteNonQuery();
                                        }
                                    }
                                    // now update version number
                                    sqlCMDAlter = new SqlCeCommand("Update DatabaseVersion Set databaseVersionNumber = @databaseVersionNumber WHERE databaseVersionId = 1", dbConnectionAlter);
                                    sqlCMDAlter.Parameters.AddWithValue("@databaseVersionNumber", 7);
                                    sqlCMDAlter.ExecuteNonQuery();

                                    databaseVersion = 7;
                                }
                                catch (Exception ex)
                                {
                                    if (globalClass.DBDEBUGMODE)
                                    {
                                        MessageBox.Show("Error altering database " + line + "---" + ex.Message);
                                    }
                                    throw new Exception(ex.Message);

                                }
                                finally
                                {
                                    dbConnectionAlter.Close();
                                }

                            }
                        // Runs the altermain8 script and records 8 as the stored version when it
                        // completes.
                        if (databaseVersion < 8)
                        {
                            string[] servicesqlarray = Resources.altermain8.Split(new string[] { "GO" }, StringSplitOptions.None);

                            sqlCMDAlter = new SqlCeCommand("", dbConnectionAlter);
                            try
                            {
                                if (dbConnectionAlter.State != ConnectionState.Open)
                                {
                                    dbConnectionAlter.Open();
                                }
                                foreach (string sqlstatement in servicesqlarray)
                                {
                                    if (sqlstatement.Length > 5)
                                    {
                                        line = sqlstatement;
                                        sqlCMDAlter.CommandText = sqlstatement;
                                        sqlCMDAlter.ExecuteNonQuery();
                                    }
                                }
                                // now update version number
                                sqlCMDAlter = new SqlCeCommand("Update DatabaseVersion Set databaseVersionNumber = @databaseVersionNumber WHERE databaseVersionId = 1", dbConnectionAlter);
                                sqlCMDAlter.Parameters.AddWithValue("@databaseVersionNumber", 8);
                                sqlCMDAlter.ExecuteNonQuery();

                                databaseVersion = 7;
                            }
                            catch (Exception ex)
                            {
                                if (globalClass.DBDEBUGMODE)
                                {
                                    MessageBox.Show("Error altering database " + line + "---" + ex.Message);
                                }
                                throw new Exception(ex.Message);

                            }
                            finally
                            {
                                dbConnectionAlter.Close();
                            }

                        }

                        // Last upgrade step: runs altermain9 and records 9 as the stored version
                        // when it completes.
                        if (databaseVersion < 9)
                        {
                            string[] servicesqlarray = Resources.altermain9.Split(new string[] { "GO" }, StringSplitOptions.None);

                            sqlCMDAlter = new SqlCeCommand("", dbConnectionAlter);
                            try
                            {
                                if (dbConnectionAlter.State != ConnectionState.Open)
                                {
                                    dbConnectionAlter.Open();
                                }
                                foreach (string sqlstatement in servicesqlarray)
                                {
                                    if (sqlstatement.Length > 5)
                                    {
                                        line = sqlstatement;
                                        sqlCMDAlter.CommandText = sqlstatement;
                                        sqlCMDAlter.ExecuteNonQuery();
                                    }
                                }
                                // now update version number
                                sqlCMDAlter = new SqlCeCommand("Update DatabaseVersion Set databaseVersionNumber = @databaseVersionNumber WHERE databaseVersionId = 1", dbConnectionAlter);
                                sqlCMDAlter.Parameters.AddWithValue("@databaseVersionNumber", 9);
                                sqlCMDAlter.ExecuteNonQuery();

                                databaseVersion = 7;
                            }
                            catch (Exception ex)
                            {
                                if (globalClass.DBDEBUGMODE)
                                {
                                    MessageBox.Show("Error altering database " + line + "---" + ex.Message);
                                }
                                throw new Exception(ex.Message);

                            }
                            finally
                            {
                                dbConnectionAlter.Close();
                            }

                        }
                    }
                }
                catch (Exception)
                {
                    // Catches both the rethrown step failures and a failure opening or reading the
                    // version; the CV part carries the version reached in this call, or -1 if it
                    // was never read.
                    errorcode = "EXUDB" + currentdbversion + "#CV" + databaseVersion + "#2001";
                    errorexists = true;
                }
                finally
                {
                    // Closing again is harmless when a step's finally already closed the
                    // connection.
                    dbConnectionAlter.Close();
                }
                #endregion
            }
            // Uses the non-short-circuit |, so both conditions are always evaluated; either one
            // produces false.
            if (errorcode != "" | errorexists)
                return false;
            return true;
        }



        // Check First Run
        public bool CheckFirstRun(ref string errorcode)
        {
            // A first run means no user exists apart from the placeholder row whose username is
            // 'nonuserfailedlogincount*', which Login uses to count failed logins for unknown
            // names.
            bool firstrun = false;
            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);
            // Excludes the placeholder row so the counter row alone does not make the installation
            // look set up.
            SqlCeCommand query = new SqlCeCommand("SELECT count(username) FROM Users where username != 'nonuserfailedlogincount*'", dbConnection);

            try
            {
                dbConnection.Open();
                // A count of zero real users marks this as a first run; any positive count leaves
                // firstrun false.
                if (Convert.ToInt32(query.ExecuteScalar()) == 0)
                {
                    firstrun = true;
                }

            }
            catch (Exception ex)
            {
                // Recognises a missing or unreachable file by the text of the exception message,
                // sets the global flag so the caller can react, and returns false; any other
                // failure also returns false, so callers must check errorcode to tell "not first
                // run" from "could not check".
                if (ex.Message.ToLower().Contains("the database file cannot be found") || ex.Message.ToLower().Contains("the path is not valid"))
                {
                    globalClass.MainDatabaseNotFound = true;
                    errorcode = "EXDB" + currentdbversion + "#3001DB not found";
                }
                else
                {
                    errorcode = "EXDB" + currentdbversion + "#3002";
                }
            }
            finally
            {
                dbConnection.Close();
            }
            // Returns false on every error path, so the result is only meaningful when errorcode
            // is still empty.
            return firstrun;
        }


        // Get Admin Email
        public List<string> GetAdminEmails()
        {
            // Returns every stored admin address in the order the reader yields them; on any error
            // the list holds whatever was read before the failure and is never null.
            List<string> adminemails = new List<string>();
            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);
            SqlCeCommand query = new SqlCeCommand("SELECT emailAddress FROM AdminEmails", dbConnection);

            try
            {
                dbConnection.Open();

                // The reader is closed explicitly before the finally closes the connection; if
                // reading throws, only the connection is closed.
                SqlCeDataReader reader = query.ExecuteReader();
                while (reader.Read())
                {
                    adminemails.Add(reader["emailAddress"].ToString());
                }

                reader.Close();
            }
            catch (Exception)
            { }
            finally
            {
                dbConnection.Close();
            }
            return adminemails;
        }


        // Save Admin emails
        public bool SaveAdminEmails(List<string> adminemails)
        {
            // Replaces the whole AdminEmails table with the given list; returns true only when
            // every address was inserted.
            List<string> adminemailsstored = new List<string>();
            bool success = false;

            // An empty list returns false without touching the table, so the existing addresses
            // stay in place.
            if (adminemails.Count > 0)
            {
                SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

                // clear existing emails
                SqlCeCommand query = new SqlCeCommand("DELETE FROM AdminEmails", dbConnection);
                int adminemailsinserted = 0;
                try
                {
                    dbConnection.Open();
                    // Deletes all existing addresses first; there is no transaction, so if an
                    // insert fails later the table keeps only the addresses inserted before the
                    // failure.
                    query.ExecuteNonQuery();

                    // A new command per address avoids reusing a parameter collection; duplicates
                    // in the list are each inserted as given.
                    foreach (string s in adminemails)
                    {
                        query = new SqlCeCommand("INSERT INTO AdminEmails (emailAddress) VALUES(@emailAddress);", dbConnection);
                        query.Parameters.AddWithValue("@emailAddress", s.Trim());
                        adminemailsinserted = adminemailsinserted + query.ExecuteNonQuery();
                    }
                }
                catch (Exception)
                { }
                finally
                {
                    dbConnection.Close();
                }

                // Compares inserted rows with the list size; e.g. three addresses where the second
                // insert throws leaves a count of 1, so the result is false.
                if (adminemails.Count == adminemailsinserted)
                {
                    success = true;
                }
            }
            return success;
        }


        // First run - SMTP Mail Settings For Admin
        public int SaveAdminAndEmailSettings(string username, string firstname, string surname, string password, int userType,
            string mailservername, int mailserverport, string mailserverusername, string mailserverpassword, string fromemail, bool enableSSL, bool skipemail)
        {
            // Seeds a new installation in one transaction: optional SMTP settings, the first
            // administrator with a salted hash, and the single SoftwareSettings row; after commit
            // it reloads the global settings and writes audit entries. Returns the new user id, or
            // 0 when anything failed and was rolled back.
            int newAdminUserId = 0;
            SqlCeTransaction dbTransaction = null;
            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            // EmailSettings always uses id 1, which is the id GetSmtpSettings and
            // SaveEmailSettings read and write.
            string sInsertEmailSettings = "INSERT INTO EmailSettings (emailsettingsid,outgoingSMTPServer, outgoingSMTPPortNumber, username, password, fromAddress, enableSecureConnection) VALUES(1,@outgoingSMTPServer, @outgoingSMTPPortNumber, @emailserverusername, @emailserverpassword, @fromAddress, @enableSecureConnection )";
            string sInsertUser = "INSERT INTO Users (username, firstname, surname, password, userType, userRights, active, passwordLastResetDate,salt, USER_GUID) VALUES (@username, @firstname, @surname, @password, @userType, @userRights, @active, GETDATE(),@salt, @USER_GUID)";

            StringBuilder security = new StringBuilder();


            int rowsaffected = 0;
            string errorMessage = "";
            bool usernameExists = false;
            bool softwareSettingsExists = false;

            try
            {
                dbConnection.Open();
                security.Append("1,");
                dbTransaction = dbConnection.BeginTransaction();
                security.Append("2,");
                // only do email if its chosen
                if (!skipemail)
                {
                    // When skipemail is true this block is skipped entirely, so any existing
                    // EmailSettings row is left as it was.
                    security.Append("3,");
                    // clear existing Settings
                    using (SqlCeCommand query = new SqlCeCommand("DELETE FROM EmailSettings;", dbConnection, dbTransaction))
                    { query.ExecuteNonQuery(); }
                    security.Append("4,");
                    // All commands share the transaction, so the email settings are rolled back
                    // together with the user if a later step fails.
                    using (SqlCeCommand queryInsertMailBox = new SqlCeCommand(sInsertEmailSettings, dbConnection, dbTransaction))
                    {
                        queryInsertMailBox.Parameters.AddWithValue("@outgoingSMTPServer", mailservername);
                        queryInsertMailBox.Parameters.AddWithValue("@outgoingSMTPPortNumber", mailserverport);
                        queryInsertMailBox.Parameters.AddWithValue("@emailserverusername", mailserverusername);
                        queryInsertMailBox.Parameters.AddWithValue("@emailserverpassword", mailserverpassword);
                        queryInsertMailBox.Parameters.AddWithValue("@fromAddress", fromemail);
                        queryInsertMailBox.Parameters.AddWithValue("@enableSecureConnection", enableSSL);
                        rowsaffected = Convert.ToInt32(queryInsertMailBox.ExecuteNonQuery());
                    }
                    security.Append("5,");
                }


                security.Append("6 (" + password.Length + "), ");
                security.Append("6.5 ");

                int updatedRows = 0;
                string salt = "";
                int rowsaffectedadduser = 0;
                // resalt true generates a fresh salt; afterwards password holds the hash and salt
                // holds the new salt, and both are stored so Login can recompute the hash from the
                // plain password and the stored salt.
                EncryptPasswordWithSalt(ref password, ref salt, true);
                security.Append("7 (" + password + " : " + salt + ") ,");
                // The insert joins the same transaction; passwordLastResetDate is set by the
                // database to the current time, which starts the password-life interval.
                using (SqlCeCommand queryInsertRow = new SqlCeCommand(sInsertUser, dbConnection, dbTransaction))
                {
                    queryInsertRow.Parameters.AddWithValue("@username", username);
                    queryInsertRow.Parameters.AddWithValue("@firstname", firstname);
                    queryInsertRow.Parameters.AddWithValue("@surname", surname);
                    queryInsertRow.Parameters.AddWithValue("@password", password);
                    queryInsertRow.Parameters.AddWithValue("@userType", userType);
                    queryInsertRow.Parameters.AddWithValue("@userRights", globalClass.ADMINRIGHTSVALUE);
                    queryInsertRow.Parameters.AddWithValue("@active", true);
                    queryInsertRow.Parameters.AddWithValue("@salt", salt);
                    // Every user gets a new random USER_GUID, which audit rows and the user
                    // dictionaries use as the stable key.
                    queryInsertRow.Parameters.AddWithValue("@USER_GUID", Guid.NewGuid());
                    rowsaffectedadduser = queryInsertRow.ExecuteNonQuery();
                }

                security.Append("8 (" + username.Length + " : " + firstname.Length + " : " + surname.Length + " : " + userType + "),");
                
                updatedRows = 1;
                // Only a single inserted row proceeds to fetch the identity and write software
                // settings; any other count rolls back.
                if (rowsaffectedadduser == 1)
                {
                    security.Append("9,");
                    // @@IDENTITY is read on the same connection and transaction, so it returns the
                    // id generated by the user insert just above.
                    using (SqlCeCommand lastInsertId = new SqlCeCommand("SELECT @@IDENTITY;", dbConnection, dbTransaction))
                    {
                        newAdminUserId = Convert.ToInt32(lastInsertId.ExecuteScalar());
                    }
                    security.Append("10 (" + newAdminUserId + "),");

                    // Software settings are only written when a positive id came back; with id 0
                    // the method returns 0 after the commit check below.
                    if (newAdminUserId > 0)
                    {
                        // Clears any existing settings row so the insert below can use id 1
                        // without a key clash.
                        using (SqlCeCommand query = new SqlCeCommand("DELETE FROM SoftwareSettings;", dbConnection, dbTransaction))
                        { query.ExecuteNonQuery(); }
                        security.Append("11,");
                        // The PC GUID comes from loggerFunctions, while ES_GUID below is generated
                        // fresh here and identifies this installation.
                        Guid PCGUID = loggerFunctions.GetPCGUID();
                        security.Append("12 ("+PCGUID.ToString()+"),");
                        // Later code reads settings by softwareSettingsId = 1, so this row must be
                        // the only one and must carry that id.
                        string sInsertSoftwareSettings = "INSERT INTO SoftwareSettings (softwareSettingsId, ES_GUID, PC_GUID) Values (1, @ES_GUID, @PC_GUID);";
                        using (SqlCeCommand queryInsertRow = new SqlCeCommand(sInsertSoftwareSettings, dbConnection, dbTransaction))
                        {
                            // A new ES_GUID per installation; every later audit row copies it from
                            // globalClass.MainSoftwareSettings.
                            queryInsertRow.Parameters.AddWithValue("@ES_GUID", Guid.NewGuid());
                            queryInsertRow.Parameters.AddWithValue("@PC_GUID", PCGUID);

                            updatedRows = queryInsertRow.ExecuteNonQuery();
                            security.Append("13 (" + updatedRows + "),");
                        }
                        security.Append("14,");
                    }
                }
                else
                {
                    security.Append("15,");
                    newAdminUserId = 0;
                    dbTransaction.Rollback();
                }

                // When the settings insert ran, it must have affected exactly one row for the
                // admin user and email settings to be committed; otherwise everything is rolled
                // back and the id is reset to 0.
                if (updatedRows != 1)
                {
                    newAdminUserId = 0;
                    security.Append("16,");
                    dbTransaction.Rollback();
                }
                else
                {
                    security.Append("17,");
                    dbTransaction.Commit();
                }

            }
            catch (Exception)
            {
                // Any exception rolls back whatever part of the transaction ran and returns 0; the
                // finally still closes the connection.
                newAdminUserId = 0;
                if (dbTransaction != null)
                    dbTransaction.Rollback();

                // Only the error code is shown to the user; the exception text is discarded.
                System.Windows.Forms.MessageBox.Show("EXDB" + currentdbversion + "#3003;");
                return 0;
            }
            finally
            {
                dbConnection.Close();
            }


            // Post-commit work runs outside the transaction and only after a successful setup; its
            // failures do not change the returned id.
            if (newAdminUserId > 0)
            {
                // The globals must be reloaded before auditing, because AddSoftwareAudit reads the
                // company name and GUIDs from globalClass.MainSoftwareSettings; GetSmtpSettings
                // returns null while no admin address exists, so SMTPSettings may end up null.
                globalClass.SMTPSettings = GetSmtpSettings();
                globalClass.MainSoftwareSettings = GetSoftwareSettings();

                // The new administrator is recorded as both the actor and the subject of the
                // creation entry.
                AddSoftwareAudit(newAdminUserId, Actions.UserCreated, "Username:" + username + "\nFirst name:" + firstname + "\nSurname:" + surname + "\nAdministrator rights:Yes");
                string sendTo = "";
                // Builds one "Email:address" line per stored admin address, e.g. two addresses
                // give "Email:a@x\nEmail:b@x\n".
                foreach (string sAdminEmail in GetAdminEmails())
                {
                    sendTo += "Email:" + sAdminEmail + "\n";
                }
                // The installation entry with SMTP details is only written when email settings
                // were actually saved.
                if (!skipemail)
                {
                    AddSoftwareAudit(newAdminUserId, Actions.SoftwareInstallation, sendTo + "SMTP:" + mailservername + "\nSMTP number:" + mailserverport + "\nUsername:" + mailserverusername + "\nFrom address:" + fromemail);
                }
            }
            return newAdminUserId;
        }


        // Save Email Settings
        public int SaveEmailSettings(string mailservername, int mailserverport, string mailserverusername, string mailserverpassword, string fromemail, bool enableSSL)
        {
            // Replaces the single EmailSettings row (id 1) inside a transaction, then audits the
            // change for the logged-in user; returns the inserted row count, normally 1, or 0
            // after a rollback.
            int rowsaffected = 0;

            SqlCeTransaction dbTransaction = null;
            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            string sSelect = "SELECT count(emailSettingsID) FROM emailSettings WHERE emailSettingsID = 1";
            string sInsertEmailSettings = "INSERT INTO EmailSettings (emailsettingsid, outgoingSMTPServer, outgoingSMTPPortNumber, username, password, fromAddress, enableSecureConnection) VALUES(1,@outgoingSMTPServer, @outgoingSMTPPortNumber, @emailserverusername, @emailserverpassword, @fromAddress, @enableSecureConnection )";
            string sUpdateEmailSettings = "UPDATE EmailSettings SET outgoingSMTPServer = @outgoingSMTPServer, outgoingSMTPPortNumber = @outgoingSMTPPortNumber, username = @emailserverusername, password = @emailserverpassword, fromAddress = @fromAddress, enableSecureConnection = enableSecureConnection WHERE emailSettingsId = 1";

            try
            {
                dbConnection.Open();
                // The delete and insert share one transaction, so a failed insert restores the
                // previous settings.
                dbTransaction = dbConnection.BeginTransaction();

                // Removing every row first keeps id 1 unique, so the plain insert below can never
                // collide with an existing row.
                SqlCeCommand query = new SqlCeCommand("DELETE FROM EmailSettings;", dbConnection, dbTransaction);
                query.ExecuteNonQuery();


                // The insert always uses id 1, matching what GetSmtpSettings reads.
                query = new SqlCeCommand(sInsertEmailSettings, dbConnection, dbTransaction);
                query.Parameters.AddWithValue("@outgoingSMTPServer", mailservername);
                query.Parameters.AddWithValue("@outgoingSMTPPortNumber", mailserverport);
                query.Parameters.AddWithValue("@emailserverusername", mailserverusername);
                query.Parameters.AddWithValue("@emailserverpassword", mailserverpassword);
                query.Parameters.AddWithValue("@fromAddress", fromemail);
                query.Parameters.AddWithValue("@enableSecureConnection", enableSSL);

                rowsaffected = query.ExecuteNonQuery();

                // Committed before the audit so the settings change is durable even if building
                // the audit text fails later.
                dbTransaction.Commit();

                string sendTo = "";
                foreach (string sAdminEmail in GetAdminEmails())
                {
                    sendTo += "Email:" + sAdminEmail + "\n";
                }
                // Requires globalClass.LoggedInUser to be set, since its id is the actor of the
                // audit entry.
                AddSoftwareAudit(globalClass.LoggedInUser.UserId, Actions.SoftwareSettingsChanged, sendTo + "SMTP:" + mailservername + "\nSMTP number:" + mailserverport + "\nUsername:" + mailserverusername + "\nFrom address:" + fromemail);

            }
            catch
            {
                // Any failure rolls back if a transaction exists and returns 0.
                if (dbTransaction != null)
                    dbTransaction.Rollback();
                return 0;
            }
            finally
            {
                dbConnection.Close();
            }

            return rowsaffected;
        }


        // Get Smtp Settings
        public SMTPAdminSettings GetSmtpSettings()
        {
            // Builds the SMTP settings object from EmailSettings row 1 together with the admin
            // address list; returns null when there are no admin addresses or when not exactly one
            // settings row is found.
            SqlCeConnection thisCon = new SqlCeConnection(connectionString);

            DataTable dtSmtpSettings = new DataTable();

            // Read first because the address list is part of the result and its absence ends the
            // method early.
            List<string> adminEmails = GetAdminEmails();
            if (adminEmails.Count == 0)
            {
                // Callers treat null as "email not configured"; a stored EmailSettings row is
                // ignored while the address list is empty.
                return null; // no admin emails nothing to do
            }
            SMTPAdminSettings smtpAdminSettings = null;

            SqlCeCommand query = new SqlCeCommand("SELECT * FROM EmailSettings WHERE emailSettingsId = 1;", thisCon);
            try
            {
                // Fill opens the closed connection itself and closes it again, so no explicit Open
                // is needed here; errors are swallowed and leave the table empty.
                SqlCeDataAdapter da = new SqlCeDataAdapter(query);
                da.Fill(dtSmtpSettings);
            }
            catch (Exception)
            { }
            finally
            {
                thisCon.Close();
            }

            if (dtSmtpSettings != null)
            {
                // Only exactly one row builds a result; zero rows, including after a swallowed
                // error, return null.
                if (dtSmtpSettings.Rows.Count == 1)
                {
                    DataRow thisRow = dtSmtpSettings.Rows[0];
                    // DataRow lookups fall back to a case-insensitive match, so
                    // "outgoingsmtpserver" finds the outgoingSMTPServer column.
                    smtpAdminSettings = new SMTPAdminSettings(
                        Convert.ToInt32(thisRow["emailSettingsId"]),
                        adminEmails,
                        thisRow["outgoingsmtpserver"].ToString(),
                        Convert.ToInt32(thisRow["outgoingSMTPPortNumber"]),
                        thisRow["username"].ToString(),
                        thisRow["password"].ToString(),
                        thisRow["fromaddress"].ToString(),
                        Convert.ToBoolean(thisRow["enableSecureConnection"])
                    );


                }
            }

            return smtpAdminSettings;
        }


        // Save General settings
        public int SaveSoftwareSettings(string companyName, string companyLogo, string installationName,
            string saveFileLocation,
            string defaultPassword, int passwordInterval, int autoLougoutTime, string defaultDownloadedLocation,
            string defaultExportLocation)
        {

            // Inserts or updates SoftwareSettings row 1 with the general settings and audits the
            // change when one row was written; returns the affected row count, or 0 after a
            // rollback.
            int rowsaffected = 0;
            SqlCeTransaction dbTransaction = null;
            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            String sInsertSoftwareSettings = "INSERT INTO SoftwareSettings (softwaresettingsid, companyName, installationName, defaultPassword, passwordInterval, autoLogoutTime, defaultDownloadDataLocation, defaultExportDataLocation) VALUES(1,@companyName, @installationName, @defaultPassword, @passwordInterval, @autoLogoutTime,@defaultDownloadDataLocation, @defaultExportDataLocation );";
            String sUpdateSoftwareSettings = "UPDATE  SoftwareSettings SET  companyName = @companyName , installationName = @installationName, defaultPassword = @defaultPassword , passwordInterval = @passwordInterval, autoLogoutTime = @autoLogoutTime, defaultDownloadDataLocation = @defaultDownloadDataLocation, defaultExportDataLocation = @defaultExportDataLocation WHERE softwareSettingsId = 1;";

            try
            {
                dbConnection.Open();
                dbTransaction = dbConnection.BeginTransaction();

                int softwareSettingsId = 0;

                using (SqlCeCommand query = new SqlCeCommand("SELECT softwareSettingsId FROM SoftwareSettings WHERE softwareSettingsId = 1;", dbConnection, dbTransaction))
                {
                    // With no row, ExecuteScalar returns null and Convert.ToInt32 turns it into 0,
                    // which selects the insert; an existing row returns 1 and selects the update.
                    softwareSettingsId = Convert.ToInt32(query.ExecuteScalar());
                }
                // Both statements use the same parameter names, so one parameter block serves
                // whichever statement was chosen.
                string sQuery = (softwareSettingsId == 0 ? sInsertSoftwareSettings : sUpdateSoftwareSettings);

                using (SqlCeCommand query = new SqlCeCommand(sQuery, dbConnection, dbTransaction))
                {
                    query.Parameters.AddWithValue("@companyName", companyName);
                    query.Parameters.AddWithValue("@installationName", installationName);
                    query.Parameters.AddWithValue("@defaultPassword", defaultPassword);
                    query.Parameters.AddWithValue("@passwordInterval", passwordInterval);
                    query.Parameters.AddWithValue("@autoLogoutTime", autoLougoutTime);
                    query.Parameters.AddWithValue("@defaultDownloadDataLocation", defaultDownloadedLocation);
                    query.Parameters.AddWithValue("@defaultExportDataLocation", defaultExportLocation);
                    // Runs inside the transaction opened above; the row count decides both the
                    // return value and whether an audit entry is written.
                    rowsaffected = query.ExecuteNonQuery();
                }

                // Committed before auditing, so the settings are saved even when the audit fails.
                dbTransaction.Commit();

                // Only a single written row is audited; zero rows commit without an audit entry.
                if (rowsaffected == 1)
                {
                    // autoLougoutTime is in seconds and integer division gives whole minutes, e.g.
                    // 1800 becomes "30 minutes"; 3600 is special-cased to read "1 hour".
                    string autoLogOutMessage = (autoLougoutTime / 60) + " minutes";
                    if (autoLougoutTime == 3600)
                        autoLogOutMessage = "1 hour";
                    AddSoftwareAudit(globalClass.LoggedInUser.UserId, Actions.SoftwareSettingsChanged, "Company name:" + companyName + "\nInstallation name:" + installationName + "\nPassword life:" + passwordInterval + " days\nAuto logout:" + autoLogOutMessage + "\nDefault download location:" + defaultDownloadedLocation + "\nDefault export location:" + defaultExportLocation);
                }
            }
            catch
            {
                // Any failure rolls back and returns 0, so no audit entry is written.
                if (dbTransaction != null)
                    dbTransaction.Rollback();
                return 0;
            }
            finally
            {
                dbConnection.Close();
            }

            return rowsaffected;
        }


        // Get Software Settings
        public MainSoftwareSettings GetSoftwareSettings()
        {
            // Loads the single settings row together with the schema version into a
            // MainSoftwareSettings object; returns null unless the query produced exactly one row.
            SqlCeConnection thisCon = new SqlCeConnection(connectionString);


            DataTable dtSoftwareSettings = new DataTable();

            MainSoftwareSettings SoftwareSettings = null;

            // Cross join of the two tables filtered with OR: with one row in each table it yields
            // one combined row; an empty SoftwareSettings gives no rows, and extra rows in either
            // table give more than one, both of which return null.
            SqlCeCommand query = new SqlCeCommand("SELECT * FROM SoftwareSettings, DatabaseVersion WHERE softwareSettingsId = 1 OR databaseVersionId = 1;", thisCon);
            try
            {
                SqlCeDataAdapter da = new SqlCeDataAdapter(query);
                da.Fill(dtSoftwareSettings);

            }
            catch (Exception )
            {

            }
            finally
            {
                thisCon.Close();
            }

            if (dtSoftwareSettings != null)
            {
                // Exactly one row is required; errors in Fill are swallowed and leave zero rows,
                // which also returns null.
                if (dtSoftwareSettings.Rows.Count == 1)
                {
                    var r = dtSoftwareSettings.Rows[0];
                    // PC_GUID is taken from loggerFunctions.GetPCGUID() at read time rather than
                    // from the stored column, while ES_GUID is cast directly from the column; this
                    // line is outside the try, so a conversion error reaches the caller.
                    SoftwareSettings = new MainSoftwareSettings(Convert.ToInt32(r["softwareSettingsId"]), r["companyName"].ToString(), r["companyLogo"].ToString(), r["installationName"].ToString(), r["saveFileLocation"].ToString(), r["defaultDownloadDataLocation"].ToString(), r["defaultExportDataLocation"].ToString(), Convert.ToInt32(r["passwordInterval"]), Convert.ToInt32(r["autoLogoutTime"]), r["defaultPassword"].ToString(), Convert.ToInt32(r["databaseVersionNumber"].ToString()), loggerFunctions.GetPCGUID(), (Guid)r["ES_GUID"]);
                }
            }

            return SoftwareSettings;
        }

        /// <summary>
        /// Checks the password only for containing at least one digit and at least one letter
        /// anywhere; there is no length rule, so "a1" passes and "abcdef" fails.
        /// </summary>
        public bool ValidPassword(string password)
        {
            bool validPassword = false;

            // The pattern is two lookaheads that match an empty string at a position followed by
            // both a digit and a letter, so the order of letters and digits does not matter.
            Match m = Regex.Match(password, @"(?=.*[0-9]+)(?=.*[a-zA-Z]+)", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                string answer = m.Groups[1].Value;
                Console.WriteLine(answer);
                // A successful match alone makes the password valid; the group value printed above
                // does not affect the result.
                validPassword = true;
            }

            return validPassword;
        }

        /// <summary>
        /// Turns a plain password into the stored hash: SHA-256 of salt + password, rendered as the
        /// decimal values of the 32 hash bytes run together, written back into password. With
        /// resalt true a new salt is created first and returned through salt; with false the given
        /// salt is used, which is how logins recompute a stored hash. Returns false when either
        /// string exceeds 100 characters.
        /// </summary>
        public bool EncryptPasswordWithSalt(ref string password, ref string salt, bool resalt)
        {
            bool success = false;
            // 36-character alphabet used to turn random bytes into a salt seed.
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";

            // Thirty bytes from the cryptographic random generator supply the seed for a new salt.
            byte[] randomBytes = new byte[30];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(randomBytes);
            }
            // Each byte picks a character by b % 36, e.g. byte 40 maps to index 4, 'e', giving a
            // 30-character lowercase-letter-and-digit string.
            string saltOnlySaltLength = new string(randomBytes.Select(b => chars[b % chars.Length]).ToArray());


            // One hasher instance serves both the salt hash and the password hash.
            SHA256CryptoServiceProvider SHA256 = new SHA256CryptoServiceProvider();

            // create new salt
            if (resalt)
            {
                // The salt itself is the SHA-256 of the random seed, printed as decimal byte
                // values with no separators, so it is between 32 and 96 characters long.
                byte[] provHashSalt = SHA256.ComputeHash(Encoding.Default.GetBytes(saltOnlySaltLength));
                StringBuilder hash2Salt = new StringBuilder();
                for (int i = 0; i < provHashSalt.Length; i++)
                {
                    // Each byte is appended as its decimal text, e.g. bytes 7, 200, 15 give
                    // "720015"; this exact rendering must be kept or stored hashes stop matching.
                    hash2Salt.Append(provHashSalt[i].ToString());
                }
                salt = hash2Salt.ToString();
            }

            // encrypt salt and password
            string temppassword = salt + password;
            // Encoding.Default is the system ANSI code page on .NET Framework, so the bytes hashed
            // for non-ASCII characters depend on that setting.
            byte[] provHash = SHA256.ComputeHash(Encoding.Default.GetBytes(temppassword));
            StringBuilder hash = new StringBuilder();
            for (int i = 0; i < provHash.Length; i++)
            {
                hash.Append(provHash[i].ToString());
            }
            // The caller's password variable now holds the hash, which is why Login and CheckLogin
            // hash a copy of the password.
            password = hash.ToString();

            int length = salt.Length;
            int length2 = hash.Length;
            // A hash of 32 bytes renders to at most 96 characters and so never exceeds 100; only a
            // supplied salt longer than 100 characters can make this return false.
            if (length > 100 || length2 > 100)
            {
                return false;
            }

            // The rendered hash is never empty, so success follows whenever the length rule
            // passes.
            if (password.Length > 0)
                success = true;

            return success;
        }
        /// <summary>
        /// Authenticates a username and password and returns the user id, or 0. Failed attempts are
        /// counted (on the user row, or on the placeholder row for unknown names), audited, and
        /// every third counted failure sends an email listing the last three attempts. A successful
        /// match resets the counter and audits the login for active users.
        /// </summary>
        public int Login(string username, string password)
        {
            int userid = 0;

            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            // The existence check decides which failure-counting path is used: unknown names go to
            // the placeholder row, known names to their own row.
            SqlCeCommand query = new SqlCeCommand("SELECT count(userid) from Users where Username = @username", dbConnection);
            query.Parameters.AddWithValue("@username", username);
            try
            {
                dbConnection.Open();
                int usernameexists = Convert.ToInt32(query.ExecuteScalar());
                // Unknown username: the attempt is counted and audited without any user identity.
                if (usernameexists == 0)
                {
                    // not user failed login
                    query = new SqlCeCommand("SELECT incorrectLoginCount FROM Users WHERE username = 'nonuserfailedlogincount*' AND firstname = 'imnotarealuser' AND surname = 'justignoreme'", dbConnection);
                    // Read before the increment below, so the alert test sees the count from
                    // before this attempt: stored values 0, 1 and 2 send nothing, and the fourth
                    // unknown-name failure (value 3) sends the first email. A missing placeholder
                    // row yields 0 every time, so no email is ever sent.
                    int failedloginstotal = Convert.ToInt32(query.ExecuteScalar());

                    // The placeholder row is matched on username, first name and surname together,
                    // so only that exact row is incremented.
                    query = new SqlCeCommand("UPDATE Users SET incorrectLoginCount = incorrectLoginCount +1 WHERE username = 'nonuserfailedlogincount*'  AND firstname = 'imnotarealuser' AND surname = 'justignoreme'; ", dbConnection);
                    query.ExecuteNonQuery();

                    query = new SqlCeCommand("SELECT actionName FROM Actions WHERE actionId = @actionId", dbConnection);
                    query.Parameters.AddWithValue("@actionId", Actions.FailedLogIn);
                    // The action name text is copied into the audit row; a missing Actions row
                    // makes ToString fail on null, and the outer catch returns 0.
                    string actionText = query.ExecuteScalar().ToString();

                    // The transaction holds only the audit insert and identity read, so @@IDENTITY
                    // returns this insert's id for the comment update below.
                    SqlCeTransaction trans = dbConnection.BeginTransaction();

                    int i = 0;
                    string comments = "Login Name: " + username;
                    using (SqlCeCommand queryInsertRow = new SqlCeCommand("INSERT INTO SoftwareAudit ( actionId, action, eventDateTime,companyName,  userFullName,comments, PC_GUID, ES_GUID)VALUES(   @actionId, @actionName, GETDATE(),@companyName, @fullName ,@comments, @pc_guid, @es_guid)  ", dbConnection, trans))
                    {
                        queryInsertRow.Parameters.AddWithValue("@actionId", Actions.FailedLogIn);
                        queryInsertRow.Parameters.AddWithValue("@actionName", actionText);
                        queryInsertRow.Parameters.AddWithValue("@companyName", globalClass.MainSoftwareSettings.CompanyName);
                        // No USER_GUID is supplied, so the column stays NULL; the query below
                        // finds these unknown-user rows by that NULL.
                        queryInsertRow.Parameters.AddWithValue("@fullName", "UNKNOWN");
                        queryInsertRow.Parameters.AddWithValue("@comments", comments);
                        queryInsertRow.Parameters.AddWithValue("@pc_guid", globalClass.MainSoftwareSettings.PC_GUID);
                        queryInsertRow.Parameters.AddWithValue("@es_guid", globalClass.MainSoftwareSettings.ES_GUID);

                        i = queryInsertRow.ExecuteNonQuery();
                    }
                    int id = 0;
                    // The identity is only read when the insert wrote a row; id stays 0 otherwise
                    // and the comment update is skipped.
                    if (i > 0)
                    {
                        using (SqlCeCommand lastInsertId = new SqlCeCommand("SELECT @@IDENTITY;", dbConnection, trans))
                        {
                            id = Convert.ToInt32(lastInsertId.ExecuteScalar());
                        }
                    }


                    // Committed before the alert so the new row is included in the latest-three
                    // query.
                    trans.Commit();

                    // Selects the three newest unknown-user rows with the literal action id 6,
                    // newest first, including the one just inserted.
                    query = new SqlCeCommand("SELECT TOP (3)  SoftwareAudit.userFullName, SoftwareAudit.comments , SoftwareAudit.eventDateTime FROM SoftwareAudit  WHERE SoftwareAudit.USER_GUID IS NULL  AND actionid = 6 order by eventDateTime DESC", dbConnection);

                    // Zero is excluded explicitly because 0 % 3 is also 0.
                    if (failedloginstotal != 0 && failedloginstotal % 3 == 0)
                    {
                        List<string> failedLoginAttemps = new List<string>();
                        SqlCeDataReader readerFailedLogins = query.ExecuteReader();
                        while (readerFailedLogins.Read())
                        {
                            string fullname = readerFailedLogins["userFullName"].ToString();
                            string comment = readerFailedLogins["comments"].ToString();

                            DateTime date2 = new DateTime();
                            try
                            {
                                date2 = (DateTime)readerFailedLogins["eventDateTime"];
                            }
                            catch
                            { }

                            // A time that fails to cast stays at the default DateTime and prints
                            // as "0001/01/01 at 00:00:00".
                            failedLoginAttemps.Add(fullname + " failed to log in as " + comment + "  on " + date2.ToString("yyyy/MM/dd") + " at " + date2.ToString("HH:mm:ss"));
                        }
                        readerFailedLogins.Close();

                        string body = "";
                        foreach (string s in failedLoginAttemps.ToList())
                        {
                            body += s + "\n";
                        }

                        string errorMessageEmail = "";
                        // The email outcome is recorded on the audit row rather than reported to
                        // the caller; a send failure does not change the returned 0.
                        bool success = new Tools().SendEmail("SytaVan21CFR Log in Failure", "There have been 3 failed log in attempts on " + globalClass.MainSoftwareSettings.InstallationName + "/" + globalClass.MainSoftwareSettings.ES_GUID + ".\n" + body, true, false, ref errorMessageEmail);
                        if (id > 0)
                        {
                            // Appends the outcome to the existing comment, e.g. "Login Name: bob,
                            // Email sent successfully".
                            query = new SqlCeCommand("UPDATE SoftwareAudit SET comments = @comments WHERE softwareAuditId = @softwareAuditId", dbConnection);
                            if (success)
                            {
                                comments = comments + ", Email sent successfully";
                            }
                            else
                            {
                                comments = comments + ", Email sending failed";
                            }

                            query.Parameters.AddWithValue("@softwareAuditId", id);
                            query.Parameters.AddWithValue("@comments", comments);
                            query.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    // Known username: its GUID and stored salt are needed to recompute the hash
                    // and to tag any failure audit.
                    query = new SqlCeCommand("SELECT user_guid from Users where Username = @username", dbConnection);
                    query.Parameters.AddWithValue("@username", username);
                    string user_guid = query.ExecuteScalar().ToString();

                    // Users whose password was reset carry an empty salt, so their hash is
                    // computed from the password alone.
                    query = new SqlCeCommand("SELECT salt from Users where Username = @username", dbConnection);
                    query.Parameters.AddWithValue("@username", username);
                    string strSalt = query.ExecuteScalar().ToString();

                    string strPassword = password;

                    // resalt false keeps the stored salt, so strPassword becomes the same hash
                    // format written at password change.
                    if (EncryptPasswordWithSalt(ref strPassword, ref strSalt, false))
                    {
                        // Matches username, hash and salt together; no matching row makes
                        // ExecuteScalar return null, which converts to 0.
                        query = new SqlCeCommand("SELECT userid from Users where Username = @username AND password = @password AND Salt = @salt", dbConnection);
                        query.Parameters.AddWithValue("@username", username);
                        query.Parameters.AddWithValue("@password", strPassword);
                        query.Parameters.AddWithValue("@salt", strSalt);

                        userid = Convert.ToInt32(query.ExecuteScalar());
                        // Wrong password for an existing user: count, audit and possibly alert.
                        if (userid == 0)
                        {

                            // add to failed login programuser
                            query = new SqlCeCommand("UPDATE Users SET incorrectLoginCount = incorrectLoginCount +1 WHERE username = @username; ", dbConnection);
                            query.Parameters.AddWithValue("@username", username);
                            query.ExecuteNonQuery();

                            // The counter is re-read after the update so the alert test below uses
                            // the stored value.
                            query = new SqlCeCommand("SELECT incorrectLoginCount FROM Users WHERE username = @username", dbConnection);
                            query.Parameters.AddWithValue("@username", username);
                            int failedloginstotal = Convert.ToInt32(query.ExecuteScalar());

                            // The full name is stored in the audit row so the entry stays readable
                            // even if the user is later renamed.
                            query = new SqlCeCommand("SELECT firstName + \' \' + surname FROM Users where username = @username", dbConnection);
                            query.Parameters.AddWithValue("@username", username);
                            string fullname = query.ExecuteScalar().ToString();

                            query = new SqlCeCommand("SELECT actionName FROM Actions WHERE actionId = @actionId", dbConnection);
                            query.Parameters.AddWithValue("@actionId", Actions.FailedLogIn);
                            string actionText = query.ExecuteScalar().ToString();

                            query = new SqlCeCommand("SELECT userId FROM Users where username = @username", dbConnection);
                            query.Parameters.AddWithValue("@username", username);
                            int userId = Convert.ToInt32(query.ExecuteScalar());

                            // As in the unknown-name path, the transaction ensures @@IDENTITY
                            // belongs to this audit insert.
                            SqlCeTransaction trans = dbConnection.BeginTransaction();

                            int i = 0;
                            using (SqlCeCommand queryInsertRow = new SqlCeCommand("INSERT INTO SoftwareAudit (userId,USER_GUID, actionId, action, eventDateTime,companyName,  userFullName,comments, PC_GUID, ES_GUID)VALUES( @userId, @user_guid, @actionId, @actionName, GETDATE(),@companyName, @fullName ,@comments, @pc_guid, @es_guid)  ", dbConnection, trans))
                            {
                                queryInsertRow.Parameters.AddWithValue("@userId", userId);
                                queryInsertRow.Parameters.AddWithValue("@user_guid", user_guid);
                                queryInsertRow.Parameters.AddWithValue("@actionId", Actions.FailedLogIn);
                                queryInsertRow.Parameters.AddWithValue("@actionName", actionText);
                                queryInsertRow.Parameters.AddWithValue("@companyName", globalClass.MainSoftwareSettings.CompanyName);
                                queryInsertRow.Parameters.AddWithValue("@fullName", fullname);
                                queryInsertRow.Parameters.AddWithValue("@comments", "");
                                queryInsertRow.Parameters.AddWithValue("@pc_guid", globalClass.MainSoftwareSettings.PC_GUID);
                                queryInsertRow.Parameters.AddWithValue("@es_guid", globalClass.MainSoftwareSettings.ES_GUID);

                                i = queryInsertRow.ExecuteNonQuery();
                            }
                            int id = 0;
                            if (i > 0)
                            {
                                using (SqlCeCommand lastInsertId = new SqlCeCommand("SELECT @@IDENTITY;", dbConnection, trans))
                                {
                                    id = Convert.ToInt32(lastInsertId.ExecuteScalar());
                                }
                            }


                            trans.Commit();

                            query = new SqlCeCommand("SELECT TOP (3)  SoftwareAudit.userFullName, SoftwareAudit.comments , SoftwareAudit.eventDateTime FROM SoftwareAudit  WHERE SoftwareAudit.USER_GUID IS NULL  AND actionid = 6 order by eventDateTime DESC", dbConnection);
                            // Program users failed logins + % = 0 
                            query = new SqlCeCommand("SELECT TOP (3) Users.username , SoftwareAudit.eventDateTime FROM SoftwareAudit INNER JOIN Users on softwareAudit.user_guid = Users.user_guid WHERE SoftwareAudit.USER_GUID = @user_guid  AND actionid = 6 order by eventDateTime DESC", dbConnection);
                            // Lists the three most recent literal-id-6 audit rows for this user's
                            // GUID, joined to Users to show the username.
                            query.Parameters.AddWithValue("@user_guid", user_guid);
                            // Zero is excluded because 0 % 3 is also 0; only multiples of three
                            // trigger the email.
                            if (failedloginstotal != 0 && failedloginstotal % 3 == 0)
                            {
                                List<string> failedLoginAttemps = new List<string>();
                                SqlCeDataReader readerFailedLogins = query.ExecuteReader();
                                while (readerFailedLogins.Read())
                                {
                                    string username1 = readerFailedLogins["username"].ToString();

                                    DateTime date2 = new DateTime();
                                    try
                                    {
                                        date2 = (DateTime)readerFailedLogins["eventDateTime"];
                                    }
                                    catch
                                    { }

                                    failedLoginAttemps.Add(username1 + " failed to log in  on " + date2.ToString("yyyy/MM/dd") + " at " + date2.ToString("HH:mm:ss"));

                                }
                                readerFailedLogins.Close();

                                string body = "";
                                foreach (string s in failedLoginAttemps.ToList())
                                {
                                    body += s + "\n";
                                }

                                string errorMessageEmail = "";
                                bool success = new Tools().SendEmail("SytaVan21CFR Log in Failure", "There have been 3 failed log in attempts on " + globalClass.MainSoftwareSettings.InstallationName + "/" + globalClass.MainSoftwareSettings.ES_GUID + ".\n" + body, true, false, ref errorMessageEmail);
                                if (id > 0)
                                {
                                    query = new SqlCeCommand("UPDATE SoftwareAudit SET comments = @comments WHERE softwareAuditId = @softwareAuditId", dbConnection);
                                    // The row was inserted with empty comments, so the outcome
                                    // text replaces rather than appends.
                                    string email = "Email sending failed";
                                    if (success)
                                    {
                                        email = "Email sent successfully";
                                    }
                                    query.Parameters.AddWithValue("@softwareAuditId", id);
                                    query.Parameters.AddWithValue("@comments", email);
                                    query.ExecuteNonQuery();

                                }
                            }
                        }
                        else
                        {
                            // Only reached with a matching hash; userid is positive whenever a row
                            // matched.
                            if (userid > 0)
                            {
                                // reset user failed login count

                                query = new SqlCeCommand("UPDATE Users SET incorrectLoginCount = 0, successfulLoginDate = GETDATE() WHERE username = @username", dbConnection);
                                // A successful login clears the consecutive-failure count and
                                // stamps the login time, so the next alert needs three new
                                // failures.
                                query.Parameters.AddWithValue("@username", username);
                                query.ExecuteNonQuery();


                                query = new SqlCeCommand("SELECT active FROM Users WHERE username = @username", dbConnection);
                                query.Parameters.AddWithValue("@username", username);
                                // active is read as a bit and converted to 1 or 0; inactive users
                                // get no login audit, but their id is still returned, so callers
                                // must check the active flag themselves.
                                if (Convert.ToInt16(query.ExecuteScalar()) == 1)
                                {
                                    AddSoftwareAudit(userid, Actions.UserLogsIn, "");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception )
            {

            }
            finally
            {
                // All exceptions are swallowed above; an error after the match has been found
                // still returns that user id.
                dbConnection.Close();
            }
            // 0 means no match or an error before the match; a positive value means the hash
            // matched.
            return userid;
        }

        /// <summary>
        /// Verifies a username and password exactly as Login does, but without counting failures,
        /// auditing or emailing; returns the user id or 0.
        /// </summary>
        public int CheckLogin(string username, string password)
        {
            int userid = 0;

            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            SqlCeCommand query = new SqlCeCommand("SELECT user_guid from Users where Username = @username", dbConnection);
            query.Parameters.AddWithValue("@username", username);
            try
            {
                dbConnection.Open();

                // An unknown username makes ExecuteScalar return null and ToString throw, so the
                // catch below returns 0.
                string user_guid = query.ExecuteScalar().ToString();

                query = new SqlCeCommand("SELECT salt from Users where Username = @username", dbConnection);
                query.Parameters.AddWithValue("@username", username);
                string strSalt = query.ExecuteScalar().ToString();

                string strPassword = password;

                // The stored salt is reused (resalt false), so the computed hash is comparable
                // with the stored one.
                if (EncryptPasswordWithSalt(ref strPassword, ref strSalt, false))
                {
                    query = new SqlCeCommand("SELECT userid from Users where Username = @username AND password = @password AND Salt = @salt", dbConnection);
                    query.Parameters.AddWithValue("@username", username);
                    query.Parameters.AddWithValue("@password", strPassword);
                    query.Parameters.AddWithValue("@salt", strSalt);

                    // No matching row returns null, which Convert turns into 0.
                    userid = Convert.ToInt32(query.ExecuteScalar());
                }
            }
            catch (Exception )
            { }
            finally
            {
                dbConnection.Close();
            }

            return userid;
        }

        /// <summary>
        /// Finds a user still holding the default password, stored as plain text with an empty or
        /// NULL salt, which is the state ResetUserPassword and UpdateUser with passwordreset leave;
        /// returns that user id or 0.
        /// </summary>
        public int CheckIfNeedNewPassword(string username)
        {
            int userid = 0;

            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            // Comparing against MainSoftwareSettings.DefaultPassword requires the global settings
            // to be loaded; any error is swallowed and returns 0.
            SqlCeCommand query = new SqlCeCommand("SELECT userid from Users where Username = @username AND password = @password AND (Salt = '' OR salt is null)", dbConnection);
            query.Parameters.AddWithValue("@username", username);
            query.Parameters.AddWithValue("@password", globalClass.MainSoftwareSettings.DefaultPassword);
            try
            {
                dbConnection.Open();
                // No matching row gives null, which converts to 0.
                userid = Convert.ToInt32(query.ExecuteScalar());
            }
            catch
            {

            }
            finally
            {
                dbConnection.Close();
            }

            return userid;
        }

        /// <summary>
        /// A username is available when no other user has it; excluding userid lets an existing
        /// user keep their own name, and a new user can pass an id that no row has.
        /// </summary>
        public bool CheckUsernameAvailable(int userid, string username)
        {
            bool available = false;

            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            // Counts rows with the same username but a different id.
            SqlCeCommand query = new SqlCeCommand("SELECT count(username) FROM Users WHERE username = @username AND userid != @userid", dbConnection);
            query.Parameters.AddWithValue("@userid", userid);
            query.Parameters.AddWithValue("@username", username);
            try
            {
                dbConnection.Open();
                // Any error leaves available false, so a failed check reports the name as taken.
                if (Convert.ToInt32(query.ExecuteScalar()) == 0)
                {
                    available = true;
                }
            }
            catch (Exception )
            { }
            finally
            {
                dbConnection.Close();
            }

            return available;
        }

        /// <summary>
        /// Same rule as CheckUsernameAvailable for the first-name and surname pair: available only
        /// when no other user id has both values.
        /// </summary>
        public bool CheckFirstNameSurnameComboAvailable(int userid, string firstName, string surname)
        {
            bool available = false;

            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            // Both names must match together; the same first name with a different surname counts
            // as available.
            SqlCeCommand query = new SqlCeCommand("SELECT count(username) FROM Users WHERE firstName = @firstName AND surname = @surname AND userid != @userid", dbConnection);
            query.Parameters.AddWithValue("@userid", userid);
            query.Parameters.AddWithValue("@firstName", firstName);
            query.Parameters.AddWithValue("@surname", surname);
            try
            {
                dbConnection.Open();
                if (Convert.ToInt32(query.ExecuteScalar()) == 0)
                {
                    available = true;
                }
            }
            catch (Exception )
            { }
            finally
            {
                dbConnection.Close();
            }

            return available;
        }

        /// <summary>
        /// Loads a user by id and derives the password-state flags from the stored reset date and
        /// password; returns a default-constructed User, not null, when no row is found or an error
        /// occurs.
        /// </summary>
        public User UserForId(int userid)
        {
            // The default User is returned unchanged when the id is missing, so callers can read
            // fields without a null check but see default values.
            User user = new User();

            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            SqlCeCommand query = new SqlCeCommand("SELECT * FROM Users WHERE userid = @userid", dbConnection);
            query.Parameters.AddWithValue("@userid", userid);

            try
            {
                dbConnection.Open();
                SqlCeDataReader reader = query.ExecuteReader();
                // Only the first row is read; userid is the table key.
                if (reader.Read())
                {
                    bool needspasswordreset = false;
                    bool needsnewpassword = false;
                    bool passwordexceedlimit = false;

                    // A stored reset date is checked against the password interval; a NULL date
                    // goes to the else branch.
                    if (reader["passwordLastResetDate"] != DBNull.Value)
                    {
                        DateTime passwordresetdate = new DateTime();
                        try
                        {
                            // A value that cannot be cast keeps the default DateTime, which is
                            // always older than the limit and so flags an expired password.
                            passwordresetdate = (DateTime)reader["passwordLastResetDate"];
                        }
                        catch
                        { }

                        // Dates are compared without time of day, so the hour of the reset does
                        // not matter.
                        DateTime passwordResetDateDate = passwordresetdate.Date;
                        DateTime now = DateTime.Now; now = now.Date;
                        // Expired when the reset day is on or before today minus the interval:
                        // with a 90-day interval, a reset 90 days ago is due and one 89 days ago
                        // is not. Requires globalClass.MainSoftwareSettings to be loaded.
                        if (passwordResetDateDate <= now.AddDays(-globalClass.MainSoftwareSettings.PasswordInterval))
                        {
                            needspasswordreset = true;
                            passwordexceedlimit = true;
                        }
                    }
                    else
                    {
                        // A missing reset date forces a reset but does not set the exceeded flag.
                        needspasswordreset = true;
                    }

                    // Matches because a reset stores the default password as plain text; a hashed
                    // password never equals it in practice.
                    if (reader["password"].ToString() == globalClass.MainSoftwareSettings.DefaultPassword)
                    {
                        needsnewpassword = true;
                    }

                    // The password is passed as an empty string, so the returned object never
                    // carries the stored hash.
                    user = new User(Convert.ToInt32(reader["userId"]), reader["username"].ToString(), reader["firstName"].ToString(), reader["surname"].ToString(), "", Convert.ToInt32(reader["userRights"]), Convert.ToInt32(reader["userType"]), (Guid)reader["user_guid"],
                        (bool)reader["active"], needspasswordreset, needsnewpassword, passwordexceedlimit, false);
                }


                reader.Close();
            }
            catch (Exception )
            { }
            finally
            {
                dbConnection.Close();
            }

            // Either the loaded user or the default instance created at the start.
            return user;
        }

        /// <summary>
        /// Resolves the username to an id and delegates to UserForId; an unknown name gives id 0
        /// and therefore a default User.
        /// </summary>
        public User UserForUsername(string username)
        {
            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            int userid = 0;

            SqlCeCommand query = new SqlCeCommand("SELECT userid FROM Users WHERE username = @username", dbConnection);
            query.Parameters.AddWithValue("@username", username);
            try
            {
                dbConnection.Open();
                // A missing username makes ExecuteScalar return null, which converts to 0.
                userid = Convert.ToInt32(query.ExecuteScalar());
            }
            catch (Exception )
            { }
            finally
            {
                dbConnection.Close();
            }

            // UserForId opens its own connection, so this one is already closed by the finally
            // above.
            return UserForId(userid);
        }

        /// <summary>
        /// Resolves a USER_GUID to an id and delegates to UserForId; an unknown GUID gives id 0 and
        /// a default User.
        /// </summary>
        public User UserForUserGuid(Guid userguid)
        {
            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            int userid = 0;

            SqlCeCommand query = new SqlCeCommand("SELECT userid FROM Users WHERE USER_GUID = @userguid", dbConnection);
            query.Parameters.AddWithValue("@userguid", userguid);
            try
            {
                dbConnection.Open();
                userid = Convert.ToInt32(query.ExecuteScalar());
            }
            catch (Exception )
            { }
            finally
            {
                dbConnection.Close();
            }

            // Same fallback as UserForUsername: an unmatched GUID passes id 0 to UserForId.
            return UserForId(userid);
        }

        /// <summary>
        /// Stores a new salted hash and resets the password-age date, then audits the change with
        /// the caller's action and a comment describing why it changed; returns true only when
        /// exactly one row was updated.
        /// </summary>
        public bool UpdateUserPassword(int userid, string password, Actions action)
        {
            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            int rowsaffected = 0;

            try
            {
                dbConnection.Open();

                string tempPassword = password;
                string salt = "";
                // A fresh salt is generated for every change, so the same password stored twice
                // gives different hashes.
                EncryptPasswordWithSalt(ref tempPassword, ref salt, true);

                // check passwordinterval exceeded
                bool passordIntervalExceeded = false;


                // Runs before the update because the update resets passwordLastResetDate; a NULL
                // date is replaced by the current time and is never treated as exceeded.
                using (SqlCeCommand query = new SqlCeCommand("SELECT Users.userid FROM Users, softwareSettings WHERE  DATEADD(day,softwareSettings.passwordInterval,coalesce(passwordLastResetDate, GETDATE())) < GETDATE()  AND userId = @userId", dbConnection))
                {
                    query.Parameters.AddWithValue("@userId", userid);
                    if (Convert.ToInt32(query.ExecuteScalar()) > 0)
                    {
                        passordIntervalExceeded = true;
                    }
                }


                // Writes the hash and its salt together and restarts the password life at the
                // current time.
                using (SqlCeCommand query = new SqlCeCommand("UPDATE Users SET password = @password, salt = @salt,passwordLastResetDate = GETDATE()  WHERE userId = @userId", dbConnection))
                {
                    query.Parameters.AddWithValue("@userId", userid);
                    query.Parameters.AddWithValue("@password", tempPassword);
                    query.Parameters.AddWithValue("@salt", salt);
                    rowsaffected = query.ExecuteNonQuery();

                    // Auditing happens only after a single-row update; the action comes from the
                    // caller.
                    if (rowsaffected == 1)
                    {
                        // The user is re-read after the update, so its flags reflect the new date
                        // and hash.
                        User user = UserForId(userid);
                        string comments = "";
                        // The exceeded-interval reason takes priority; otherwise "Password reset"
                        // applies when the re-read flags are set, and the comment is empty when
                        // neither holds.
                        if (passordIntervalExceeded)
                        {
                            comments = "Exceeded password life";
                        }
                        else if (user.NeedsPasswordReset || user.NeedsNewPassword)
                        {
                            comments = "Password reset";
                        }
                        // Audited as the user themself, not as the logged-in user.
                        AddSoftwareAudit(userid, action, comments);
                    }
                }
            }
            catch
            { }
            finally
            {
                dbConnection.Close();
            }

            // Any exception leaves rowsaffected at 0 and returns false.
            return rowsaffected == 1 ? true : false;
        }

        /// <summary>
        /// Sets a user's password back to the default password in plain form with an empty salt,
        /// which CheckIfNeedNewPassword and UserForId detect as needing a new password, and audits
        /// the reset for the logged-in user.
        /// </summary>
        public bool ResetUserPassword(int userid)
        {
            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            int rowsaffected = 0;

            try
            {
                dbConnection.Open();

                // No transaction is needed because this is a single statement.
                using (SqlCeCommand query = new SqlCeCommand("UPDATE Users SET password = @password, salt = @salt,passwordLastResetDate = GETDATE()  WHERE userId = @userId", dbConnection))
                {
                    query.Parameters.AddWithValue("@userId", userid);
                    // Stored as the plain default text together with the empty salt below,
                    // matching the state CheckIfNeedNewPassword looks for.
                    query.Parameters.AddWithValue("@password", globalClass.MainSoftwareSettings.DefaultPassword);
                    query.Parameters.AddWithValue("@salt", "");
                    rowsaffected = query.ExecuteNonQuery();

                    if (rowsaffected == 1)
                    {
                        // The actor is the logged-in user, while the username in the comment is
                        // re-read from the reset user.
                        AddSoftwareAudit(globalClass.LoggedInUser.UserId, Actions.UsersPasswordReset, "Username: " + UserForId(userid).Username);
                    }
                }
            }
            catch
            { }
            finally
            {
                dbConnection.Close();
            }

            return rowsaffected == 1 ? true : false;
        }

        /// <summary>
        /// Creates a user inside a transaction and returns the new id, or 0 on failure; after
        /// commit it audits the creation with a readable list of the rights granted.
        /// </summary>
        public int AddUser(string username, string firstname, string surname, string password, int userrights, bool active)
        {
            int userid = 0;

            SqlCeTransaction dbTransaction = null;
            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            string sInsertStatment = "INSERT INTO Users (username, firstname, surname, password, userType, userRights, active, passwordLastResetDate, USER_GUID) VALUES (@username, @firstname, @surname, @password, @userType, @userRights, @active, GETDATE(), @USER_GUID)";

            int rowsaffected = 0;

            try
            {
                dbConnection.Open();
                // The insert and the identity read share this transaction so @@IDENTITY refers to
                // this insert.
                dbTransaction = dbConnection.BeginTransaction();

                string tempPassword = password;
                    
                    using (SqlCeCommand query = new SqlCeCommand(sInsertStatment, dbConnection, dbTransaction))
                    {
                    query.Parameters.AddWithValue("@username", username);
                    query.Parameters.AddWithValue("@firstname", firstname);
                    query.Parameters.AddWithValue("@surname", surname);
                    query.Parameters.AddWithValue("@password", tempPassword);
                    // Users created here always get userType 0, unlike the first administrator,
                    // whose type comes from the caller.
                    query.Parameters.AddWithValue("@userType", 0);
                    query.Parameters.AddWithValue("@userRights", userrights);
                    query.Parameters.AddWithValue("@active", active);
                    query.Parameters.AddWithValue("@USER_GUID", Guid.NewGuid());
                    rowsaffected = query.ExecuteNonQuery();
                    }

                    // Only a single inserted row fetches the id; anything else rolls back and
                    // leaves userid at 0.
                    if (rowsaffected == 1)
                    {
                        // Read inside the transaction so it returns the id of the insert above.
                        using (SqlCeCommand lastInsertId = new SqlCeCommand("SELECT @@IDENTITY;", dbConnection, dbTransaction))
                        {
                            userid = Convert.ToInt32(lastInsertId.ExecuteScalar());
                        }
                    }
                    else
                    {
                        dbTransaction.Rollback();
                    }

                    // The commit and audit depend on the same single-row condition as the identity
                    // read.
                    if (rowsaffected == 1)
                    {
                        dbTransaction.Commit();
                        // The user is re-read after commit so the audit reflects the rights
                        // actually stored.
                        User userAdded = UserForId(userid);
                        string comments = "";
                        // Administrators get one summary line; other users get one Yes/No line per
                        // permission checked on the User object.
                        if (userAdded.IsAdministrator(userAdded))
                        {
                            comments = "Administrator rights:Yes";
                        }
                        else
                        {
                            comments = "Administrator rights:No\n";
                            comments = comments + "Initialise logger:" + (userAdded.CanInitialiseLogger(userAdded) ? "Yes" : "No");
                            comments = comments + "\nSet stop/download restrictions:" + (userAdded.CanSetStopDownloadRestrictions(userAdded) ? "Yes" : "No");
                            comments = comments + "\nStop & download logger:" + (userAdded.CanStopDownloadLogger(userAdded) ? "Yes" : "No");
                            comments = comments + "\nAdd/edit comments:" + (userAdded.CanAddEditComments(userAdded) ? "Yes" : "No");
                            comments = comments + "\nExport data:" + (userAdded.CanExportData(userAdded) ? "Yes" : "No");
                            comments = comments + "\nApprove/un-approve data:" + (userAdded.CanApproveUnaproveData(userAdded) ? "Yes" : "No");
                            comments = comments + "\nView/export Software audit:" + (userAdded.CanViewExportAudit(userAdded) ? "Yes" : "No");
                        }
                        AddSoftwareAudit(globalClass.LoggedInUser.UserId, Actions.UserCreated, "Username: " + username + "\nFirst name:" + firstname + "\nSurname:" + surname + "\n" + comments);
                }

            }
            catch
            {
                // The rollback is wrapped in its own try so a failure there cannot escape the
                // catch block.
                if (dbTransaction != null)
                {
                    try
                    {
                        dbTransaction.Rollback();
                    }
                    catch { }
                }
                // Any error returns 0, even when the insert had succeeded before the failure.
                return 0;
            }
            finally
            {
                dbConnection.Close();
            }

            return userid;
        }

        /// <summary>
        /// Updates a user's names, rights and active flag, and optionally resets the password to
        /// the default, all in one transaction; after commit it writes an edit audit plus optional
        /// reset, disabled and enabled entries chosen by the caller. Returns true only when every
        /// requested update touched exactly one row.
        /// </summary>
        public bool UpdateUser(int userid, string username, string firstname, string surname, int userrights, bool active, bool passwordreset, bool addUserDisabledToAudit, bool addUserEnabledToAudit)
        {
            bool success = false;

            SqlCeTransaction dbTransaction = null;
            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            // The WHERE clause requires both id and username, so the username itself cannot be
            // changed here and a mismatched pair updates nothing and returns false.
            String sQueryStatement = "UPDATE Users SET  firstname = @firstname, surname = @surname,   userRights = @userRights, active  = @active WHERE userid = @userid AND username = @username";

            int rowsaffected = 0;
            bool updatedetails = false;

            try
            {
                dbConnection.Open();
                dbTransaction = dbConnection.BeginTransaction();

                int updatedRows = 0;

                using (SqlCeCommand query = new SqlCeCommand(sQueryStatement, dbConnection, dbTransaction))
                {
                    query.Parameters.AddWithValue("@userid", userid);
                    query.Parameters.AddWithValue("@username", username);
                    query.Parameters.AddWithValue("@firstname", firstname);
                    query.Parameters.AddWithValue("@surname", surname);
                    query.Parameters.AddWithValue("@userRights", userrights);
                    query.Parameters.AddWithValue("@active", active);
                    // Exactly one row must change; anything else marks the update as failed.
                    if (query.ExecuteNonQuery() == 1)
                        success = true;
                }

                if (success)
                {
                    // The reset runs in the same transaction, so a failed reset also undoes the
                    // detail changes.
                    if (passwordreset) // if password reset true
                    {
                        success = false;

                        // Stores the default password in plain form with an empty salt, the state
                        // CheckIfNeedNewPassword looks for.
                        using (SqlCeCommand queryResetPassword = new SqlCeCommand("UPDATE Users SET password = @password, salt = @salt  WHERE userid = @userid AND username = @username", dbConnection, dbTransaction))
                        {
                            queryResetPassword.Parameters.AddWithValue("@userid", userid);
                            queryResetPassword.Parameters.AddWithValue("@username", username);
                            queryResetPassword.Parameters.AddWithValue("@password", globalClass.MainSoftwareSettings.DefaultPassword);
                            queryResetPassword.Parameters.AddWithValue("@salt", "");
                            if (queryResetPassword.ExecuteNonQuery() == 1)
                                success = true;
                        }
                    }
                }

                // Either both updates commit together or neither does.
                if (!success)
                {
                    dbTransaction.Rollback();
                }
                else
                {
                    dbTransaction.Commit();
                    updatedetails = true;
                }
            }
            catch
            {
                if (dbTransaction != null)
                    dbTransaction.Rollback();

                return false;
            }
            finally
            {
                dbConnection.Close();
            }

            // Audits run only after a commit, with separate connections, and use the rights
            // re-read from the database.
            if (updatedetails)
            {
                User user = UserForId(userid);
                string comments = "";
                if (user.IsAdministrator(user))
                {
                    comments = "Administrator rights:Yes";
                }
                else
                {
                    comments = "Administrator rights:No\n";
                    comments = comments + "Initialise logger:" + (user.CanInitialiseLogger(user) ? "Yes" : "No");
                    comments = comments + "\nSet stop/download restrictions:" + (user.CanSetStopDownloadRestrictions(user) ? "Yes" : "No");
                    comments = comments + "\nStop & download logger:" + (user.CanStopDownloadLogger(user) ? "Yes" : "No");
                    comments = comments + "\nAdd/edit comments:" + (user.CanAddEditComments(user) ? "Yes" : "No");
                    comments = comments + "\nExport data:" + (user.CanExportData(user) ? "Yes" : "No");
                    comments = comments + "\nApprove/un-approve data:" + (user.CanApproveUnaproveData(user) ? "Yes" : "No");
                    comments = comments + "\nView/export Software audit:" + (user.CanViewExportAudit(user) ? "Yes" : "No");
                }

                AddSoftwareAudit(globalClass.LoggedInUser.UserId, Actions.UserEdited, "Username: " + username + "\nFirst name:" + firstname + "\nSurname:" + surname + "\n" + comments);
                

                // The caller decides which extra entries apply; this method does not compare the
                // old and new active flag itself.
                if (passwordreset)
                {
                    AddSoftwareAudit(globalClass.LoggedInUser.UserId, Actions.UsersPasswordReset, "Username: " + username);
                }
                // Each flag adds one separate audit entry, so several can be written for a single
                // edit.
                if (addUserDisabledToAudit)
                {
                    AddSoftwareAudit(globalClass.LoggedInUser.UserId, Actions.UserDisabled, "Username: " + username );
                }
                if (addUserEnabledToAudit)
                {
                    AddSoftwareAudit(globalClass.LoggedInUser.UserId, Actions.UserEnabled, "Username: " + username);
                }
            }
            return success;
        }

        /// <summary>
        /// Returns every username except the placeholder row; on error, the names read before the
        /// failure.
        /// </summary>
        public List<string> GetListOfUsernames()
        {
            List<string> userNames = new List<string>();
            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            // The placeholder counter row is excluded so it never appears as a selectable user.
            string sQueryStatement = "SELECT username FROM Users WHERE username != 'nonuserfailedlogincount*'";

            SqlCeCommand query = new SqlCeCommand(sQueryStatement, dbConnection);

            try
            {
                dbConnection.Open();

                SqlCeDataReader reader = query.ExecuteReader();
                while (reader.Read())
                {
                    userNames.Add(reader["username"].ToString());
                }


                reader.Close();
            }
            catch (Exception )
            { }
            finally
            {
                dbConnection.Close();
            }
            return userNames;
        }

        /// <summary>
        /// Returns users keyed by USER_GUID text, each with the password-life flags computed in
        /// SQL; with activeOnly, only users whose active flag is 1.
        /// </summary>
        public Dictionary<string, User> GetUsersDictionary(bool activeOnly)
        {
            Dictionary<string, User> users = new Dictionary<string, User>();

            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            // Cross join with softwareSettings supplies the interval; with no settings row the
            // join yields nothing and the dictionary is empty, and a NULL reset date becomes the
            // current time so it counts as not exceeded.
            string sQueryStatement = "SELECT Users.*,   CASE WHEN DATEADD(day,softwareSettings.passwordInterval,coalesce(passwordLastResetDate, GETDATE())) <GETDATE() THEN 1 ELSE 0 END AS exceededpasswordlife   FROM Users, softwareSettings WHERE username != 'nonuserfailedlogincount*'";
            // The filter is appended to the existing WHERE, so it must start with AND.
            if (activeOnly)
            {
                sQueryStatement += " AND active = 1";
            }

            SqlCeCommand query = new SqlCeCommand(sQueryStatement, dbConnection);

            try
            {
                dbConnection.Open();

                SqlCeDataReader reader = query.ExecuteReader();
                while (reader.Read())
                {
                    // The single exceeded flag is passed for all three password-state positions,
                    // so all three are either true or false together.
                    User user = new User(Convert.ToInt32(reader["userId"]), reader["username"].ToString(), reader["firstName"].ToString(), reader["surname"].ToString(), "", Convert.ToInt32(reader["userRights"]), Convert.ToInt16(reader["userType"]), new Guid(reader["USER_GUID"].ToString()),
                                    Convert.ToBoolean(reader["active"]), Convert.ToBoolean(reader["exceededpasswordlife"]), Convert.ToBoolean(reader["exceededpasswordlife"]), Convert.ToBoolean(reader["exceededpasswordlife"]), false);
                    // Keyed by USER_GUID text; a duplicate key makes Add throw, and the catch then
                    // returns only the users added before it.
                    users.Add(user.UserGUID.ToString(), user);


                }

                reader.Close();
            }
            catch (Exception )
            { }
            finally
            {
                dbConnection.Close();
            }

            return users;
        }

        /// <summary>
        /// Writes a login audit entry for the given user and returns the same object; no
        /// credentials are checked here.
        /// </summary>
        public User LogThisUserIn(User user)
        {
            AddSoftwareAudit(user.UserId, Actions.UserLogsIn, "");
            return user;
        }
        /// <summary>
        /// Reports whether some other active user has administrator rights, so the caller can
        /// refuse to demote or disable the last administrator.
        /// </summary>
        public bool IsThereAnotherAdmin(int userIdToDemote)
        {
            bool thereISAnotherAdmin = false;

            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            // Only active users other than the one being changed are considered; inactive
            // administrators do not count.
            SqlCeCommand query = new SqlCeCommand("SELECT userRights FROM Users WHERE active = 1 and userId != @userid", dbConnection);
            query.Parameters.AddWithValue("@userid", userIdToDemote);
            try
            {
                dbConnection.Open();

                SqlCeDataReader reader = query.ExecuteReader();
                while (reader.Read())
                {
                    int userRightsTotal = Convert.ToInt32(reader["userRights"]);

                    // Rights are decoded by User.IsAdministrator from the stored integer; the loop
                    // does not stop at the first match but the result is the same.
                    if (new User().IsAdministrator(userRightsTotal))
                    {
                        thereISAnotherAdmin = true;
                    }
                }

                reader.Close();
            }
            catch (Exception )
            { }
            finally
            {
                dbConnection.Close();
            }

            return thereISAnotherAdmin;
        }



        /// <summary>
        /// Returns users in table order with their basic fields; with active true, only active
        /// ones. The password-state flags are not computed and are all false.
        /// </summary>
        public List<User> UsersList(bool active)
        {
            List<User> users = new List<User>();

            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            // The placeholder row is always excluded; the active filter is appended only when
            // requested.
            string sQueryStatement = "SELECT userId, username, firstName, surname,userRights,userType,USER_GUID,active FROM Users WHERE username != 'nonuserfailedlogincount*'";
            if (active)
            {
                sQueryStatement += " AND active = 1";
            }

            SqlCeCommand query = new SqlCeCommand(sQueryStatement, dbConnection);

            try
            {
                dbConnection.Open();

                SqlCeDataReader reader = query.ExecuteReader();
                while (reader.Read())
                {
                    
                    // Typed getters read by column position, so the SELECT column order must stay
                    // exactly as written.
                    User user = new User(reader.GetInt32(0), reader.GetString(1), reader.GetString(2), reader.GetString(3), "", reader.GetInt32(4), reader.GetInt16(5),reader.GetGuid(6),
                        reader.GetBoolean(7), false, false, false,false);
                    users.Add(user);
                }
                reader.Close();
            }
            catch (Exception )
            { }
            finally
            {
                dbConnection.Close();
            }

            return users;
        }

        /// <summary>
        /// Returns active users keyed by USER_GUID text, built the same way as UsersList with
        /// password-state flags left false.
        /// </summary>
        public Dictionary<string, User> UsersDictionary(bool active)
        {
            Dictionary<string, User> users = new Dictionary<string, User>();

            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            // The query always filters on active = 1.
            string sQueryStatement = "SELECT userId, username, firstName, surname,userRights,userType,USER_GUID,active FROM Users WHERE username != 'nonuserfailedlogincount*' AND active = 1";

            SqlCeCommand query = new SqlCeCommand(sQueryStatement, dbConnection);

            try
            {
                dbConnection.Open();

                SqlCeDataReader reader = query.ExecuteReader();
                while (reader.Read())
                {
                    short userType = reader.GetInt16(5);
                    User user = new User(reader.GetInt32(0), reader.GetString(1), reader.GetString(2), reader.GetString(3), "", reader.GetInt32(4), reader.GetInt16(5), reader.GetGuid(6),
                        reader.GetBoolean(7), false, false, false,false);
                    // The key is the GUID in its default string form, matching the key format used
                    // by GetUsersDictionary.
                    users.Add(reader.GetGuid(6).ToString(), user);
                }

                reader.Close();
            }
            catch (Exception )
            { }
            finally
            {
                dbConnection.Close();
            }

            return users;
        }


        // Audits
        public bool AddSoftwareAudit(int userId, Actions action, string comments)
        {
            // Writes one SoftwareAudit row: the acting user's GUID and full name come from
            // UserForId, the action text from the Actions table, and the company and installation
            // GUIDs from globalClass.MainSoftwareSettings. Returns false on any error, so a failed
            // audit never interrupts the caller.
            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            bool success = false;

            try
            {
                // Loaded before this method's connection is opened; an unknown id yields a default
                // User whose GUID and name are then written.
                User user = UserForId(userId);

                // The action text is copied into the row so entries keep their wording even if the
                // Actions table changes later.
                SqlCeCommand query = new SqlCeCommand("SELECT actionName FROM Actions WHERE actionId = @actionId", dbConnection);
                query.Parameters.AddWithValue("@actionId", (int)action);

                dbConnection.Open();
                // An action id missing from Actions makes ToString fail on null, and the method
                // returns false.
                string actionName = query.ExecuteScalar().ToString();

                // eventDateTime is set by GETDATE() on insert, so the recorded time is when the
                // row is written.
                query = new SqlCeCommand("INSERT INTO SoftwareAudit (userId, USER_GUID, actionId, action, eventDateTime,companyName,  userFullName,comments, PC_GUID, ES_GUID)VALUES( @userId, @user_guid, @actionId, @actionName, GETDATE(),@companyName, @fullName ,@comments, @pc_guid, @es_guid)  ", dbConnection);
                query.Parameters.AddWithValue("@userId", userId);
                query.Parameters.AddWithValue("@user_guid", user.UserGUID);
                query.Parameters.AddWithValue("@actionId", (int)action);
                query.Parameters.AddWithValue("@actionName", actionName);
                // Requires globalClass.MainSoftwareSettings to be loaded; a null value throws here
                // and the method returns false.
                query.Parameters.AddWithValue("@companyName", globalClass.MainSoftwareSettings.CompanyName);
                query.Parameters.AddWithValue("@fullName", user.FullName);
                query.Parameters.AddWithValue("@comments", comments);
                query.Parameters.AddWithValue("@pc_guid", globalClass.MainSoftwareSettings.PC_GUID);
                query.Parameters.AddWithValue("@es_guid", globalClass.MainSoftwareSettings.ES_GUID);

                // Exactly one inserted row counts as success.
                if (query.ExecuteNonQuery() == 1)
                {
                    success = true;
                }
            }
            catch (Exception )
            { }
            finally
            {
                dbConnection.Close();
            }

            return success;
        }


        /// <summary>
        /// Same as the three-argument overload, but the PC and ES GUIDs are supplied by the caller,
        /// which lets imports record the installation the data came from instead of the local one.
        /// </summary>
        public bool AddSoftwareAudit(int userId, Actions action, string comments, Guid pcGuid, Guid esGuid)
        {
            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            bool success = false;

            try
            {
                User user = UserForId(userId);

                SqlCeCommand query = new SqlCeCommand("SELECT actionName FROM Actions WHERE actionId = @actionId", dbConnection);
                query.Parameters.AddWithValue("@actionId", (int)action);

                dbConnection.Open();
                string actionName = query.ExecuteScalar().ToString();

                query = new SqlCeCommand("INSERT INTO SoftwareAudit (userId, USER_GUID, actionId, action, eventDateTime,companyName,  userFullName,comments, PC_GUID, ES_GUID)VALUES( @userId, @user_guid, @actionId, @actionName, GETDATE(),@companyName, @fullName ,@comments, @pc_guid, @es_guid)  ", dbConnection);
                query.Parameters.AddWithValue("@userId", userId);
                query.Parameters.AddWithValue("@user_guid", user.UserGUID);
                query.Parameters.AddWithValue("@actionId", (int)action);
                query.Parameters.AddWithValue("@actionName", actionName);
                query.Parameters.AddWithValue("@companyName", globalClass.MainSoftwareSettings.CompanyName);
                query.Parameters.AddWithValue("@fullName", user.FullName);
                query.Parameters.AddWithValue("@comments", comments);
                // Caller-supplied GUIDs replace the values otherwise taken from
                // globalClass.MainSoftwareSettings.
                query.Parameters.AddWithValue("@pc_guid", pcGuid);
                query.Parameters.AddWithValue("@es_guid", esGuid);

                if (query.ExecuteNonQuery() == 1)
                {
                    success = true;
                }
            }
            catch (Exception )
            { }
            finally
            {
                dbConnection.Close();
            }

            return success;
        }

        /// <summary>
        /// Writes a SoftwareAudit row entirely from supplied values, including event time, user
        /// identity, logger serial, session number, SD_GUID and logger type; only the action text
        /// is looked up.
        /// </summary>
        public bool AddSoftwareAudit(int userId, Actions action, string comments, Guid userGuid, DateTime eventDate, string companyName, string fullName, Guid pcGuid, Guid esGuid, Guid sdGuid, string serialNumber, long sessionNo, int loggerType)
        {
            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            SqlCeCommand query = new SqlCeCommand("SELECT actionName FROM Actions WHERE actionId = @actionId", dbConnection);
            query.Parameters.AddWithValue("@actionId", (int)action);

            bool success = false;

            try
            {
                dbConnection.Open();
                string actionName = query.ExecuteScalar().ToString();

                query = new SqlCeCommand("INSERT INTO SoftwareAudit (userId, USER_GUID, actionId, action, eventDateTime,companyName, userFullName,comments, PC_GUID, ES_GUID, SD_GUID, serial, sessionNo, loggerType)VALUES( @userId, @user_guid, @actionId, @actionName, @eventDate,@companyName, @fullName ,@comments, @pc_guid, @es_guid,@sd_guid, @serialNumber, @sessionNo, @loggerType)", dbConnection);
                query.Parameters.AddWithValue("@userId", userId);
                query.Parameters.AddWithValue("@user_guid", userGuid);
                query.Parameters.AddWithValue("@actionId", (int)action);
                query.Parameters.AddWithValue("@actionName", actionName);
                // The supplied event time is stored as given instead of GETDATE().
                query.Parameters.AddWithValue("@eventDate", eventDate);
                query.Parameters.AddWithValue("@companyName", companyName);
                query.Parameters.AddWithValue("@fullName", fullName);
                query.Parameters.AddWithValue("@comments", comments);
                query.Parameters.AddWithValue("@pc_guid", pcGuid);
                query.Parameters.AddWithValue("@es_guid", esGuid);
                query.Parameters.AddWithValue("@sd_guid", sdGuid);
                // Serials are padded to nine characters, e.g. "12345" becomes "000012345"; longer
                // values are not shortened. Lookups use the same padding, so they match.
                query.Parameters.AddWithValue("@serialNumber", serialNumber.PadLeft(9, '0'));
                query.Parameters.AddWithValue("@sessionNo", sessionNo);
                query.Parameters.AddWithValue("@loggerType", loggerType);
                if (query.ExecuteNonQuery() == 1)
                    success = true;
            }
            catch
            { }
            finally
            {

                dbConnection.Close();
            }

            return success;
        }
        /// <summary>
        /// Writes a SoftwareAudit row with session and logger details and, when a session file path
        /// is given, the same entry into that file's SessionAudit through AddSessionAudit. The
        /// result reports only the main-database insert.
        /// </summary>
        public bool AddSoftwareAndSessionToSoftwareAudit(int userId, Actions action, string comments, Guid SD_GUID, string loggerSerial, long sessionNumber, string sessionDatabase, DateTime eventDate, Guid userguid, string companyname, string userfullname, Guid pcguid, Guid esguid, int loggerType)
        {
            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);

            bool success = false;

            try
            {
                User user = UserForId(userId);
                SqlCeCommand query = new SqlCeCommand("SELECT actionName FROM Actions WHERE actionId = @actionId", dbConnection);
                query.Parameters.AddWithValue("@actionId", (int)action);

                dbConnection.Open();
                string actionName = query.ExecuteScalar().ToString();

                query = new SqlCeCommand("INSERT INTO SoftwareAudit (userId, USER_GUID, actionId, action, eventDateTime,companyname, userFullName,comments, PC_GUID, ES_GUID, SD_GUID, serial, sessionNo, loggerType)VALUES( @userId, @user_guid, @actionId, @actionName, @eventDate,@companyName, @fullName ,@comments, @pc_guid, @es_guid,@sd_guid, @serialNumber, @sessionNo, @loggerType)  ", dbConnection);
                query.Parameters.AddWithValue("@userId", userId);
                query.Parameters.AddWithValue("@user_guid", userguid);
                query.Parameters.AddWithValue("@actionId", (int)action);
                query.Parameters.AddWithValue("@actionName", actionName);
                query.Parameters.AddWithValue("@eventDate", eventDate);
                query.Parameters.AddWithValue("@companyname", companyname);
                query.Parameters.AddWithValue("@fullName", userfullname);
                query.Parameters.AddWithValue("@comments", comments);
                query.Parameters.AddWithValue("@pc_guid", pcguid);
                query.Parameters.AddWithValue("@es_guid", esguid);
                query.Parameters.AddWithValue("@sd_guid", SD_GUID);
                query.Parameters.AddWithValue("@serialNumber", loggerSerial.PadLeft(9, '0'));
                query.Parameters.AddWithValue("@sessionNo", sessionNumber);
                query.Parameters.AddWithValue("@loggerType", loggerType);
                if (query.ExecuteNonQuery() == 1)
                {
                    success = true;
                    // An empty path means there is no session file to mirror into.
                    if (sessionDatabase != "")
                    {
                        // The serial is padded here and padded again inside AddSessionAudit;
                        // padding an already nine-character value leaves it unchanged.
                        AddSessionAudit(userId, action, comments, SD_GUID, loggerSerial.PadLeft(9, '0'), sessionNumber, sessionDatabase, eventDate, userguid, companyname, userfullname, pcguid, esguid);
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                dbConnection.Close();
            }

            return success;
        }

        /// <summary>
        /// Checks whether the main audit already has this action for the given session number,
        /// serial and SD_GUID, so callers can avoid writing it twice; errors return false.
        /// </summary>
        public bool DoesActionExistForSessionAndSerialAndSDGUID(Actions action, long sessionNo, string serialNumber, Guid sdguid)
        {
            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);
            bool actionExists = false;

            try
            {
                SqlCeCommand query = new SqlCeCommand("SELECT count(softwareAuditId) FROM SoftwareAudit WHERE actionId = @actionId AND  sessionNo = @sessionNo AND serial = @serialNumber AND SD_GUID = @sdguid", dbConnection);
                query.Parameters.AddWithValue("@actionId", (int)action);
                query.Parameters.AddWithValue("@sessionNo", sessionNo);
                // Padded the same way as the insert methods, so an unpadded serial still matches
                // stored rows.
                query.Parameters.AddWithValue("@serialNumber", serialNumber.PadLeft(9, '0'));
                query.Parameters.AddWithValue("@sdguid", sdguid);

                dbConnection.Open();
                if (Convert.ToInt32(query.ExecuteScalar()) > 0)
                {
                    actionExists = true;
                }
            }
            catch
            { }
            finally
            {
                dbConnection.Close();
            }

            return actionExists;
        }

        /// <summary>
        /// Tests a 1-based bit of valin: bit 1 is the lowest.
        /// </summary>
        public bool IsBitOn(int valin, short bit)
        {
            // Subtraction binds tighter than the shift, so this is valin >> (bit - 1); e.g. valin
            // 6 (binary 110) gives true for bits 2 and 3 and false for bit 1. Since C# masks the
            // shift count to five bits, bit 0 shifts by 31 and tests the sign bit.
            if (((valin >> bit - 1) & 1) == 1)
                return true;
            else
                return false;
        }

        private int convertCheckBoxToSecurityCode()
        {
            int securityCode = 0;

            return securityCode;
        }

        /// <summary>
        /// Reports whether the main audit holds a logger-initialised entry for this session GUID;
        /// errors return false.
        /// </summary>
        public bool IsLoggerSessionGUIDInMainSoftwareAudit(Guid loggerSessionGuid)
        {
            bool IsItInMainDatabase = false;

            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);
            SqlCeCommand query = new SqlCeCommand("SELECT Count(*) FROM SoftwareAudit WHERE actionId = @actionId AND SD_GUID = @sdguid", dbConnection);
            // The action id is taken from the Actions enum, not a literal.
            query.Parameters.AddWithValue("@actionId", (int)Actions.LoggerIsInitialised);
            query.Parameters.AddWithValue("@sdguid", loggerSessionGuid);

            try
            {
                dbConnection.Open();
                if (Convert.ToInt32(query.ExecuteScalar()) > 0)
                {
                    IsItInMainDatabase = true;
                }
            }
            catch
            { }
            finally
            {
                dbConnection.Close();
            }
            return IsItInMainDatabase;
        }

        #region Session database methods

        /// <summary>
        /// Creates the encrypted session file only when it does not exist yet: runs the session
        /// schema script, records the file in the main Sessions table, copies this session's main
        /// audit rows into SessionAudit, then writes initialise and stop entries from
        /// loggerFunctions, adding them to the main audit when missing. With an existing file
        /// nothing is written and the result is true. Returns false only when a failure set
        /// operationfailed.
        /// </summary>
        public bool CreateSessionDatabase(string databasefullfilepath, Guid SD_GUID, int sessionNo, string sessionDatabaseFilename, string sessionDatabaseFileLocationAbsolute, string sessionDatabaseFileLocationRelative, string loggerSerialNumber, DataTable previousSessionFileData, bool includeSoftwareAudit=true)
        {
            SqlCeConnection thisConn = null;
            // The caller's path sits directly between the two halves, so it must be written so
            // that it forms a valid path right after |DataDirectory|.
            string sessionConnectionString = sessionConnectionPart1 + databasefullfilepath + sessionConnectionPart2;
            thisConn = new SqlCeConnection(sessionConnectionString);

            bool operationfailed = false;
            //check file exists; if not create else no action
            if (!File.Exists(thisConn.Database))
            {
                // create main database
                int debugline = 0;
                // Progress markers: debugcreatenew shows how far setup got (0 means the file could
                // not be created), and debugline counts executed statements, later replaced by
                // 991–995 stage markers, for use in error codes.
                int debugcreatenew = 0;
                try
                {
                    string line = "";
                    SqlCeEngine en = new SqlCeEngine(sessionConnectionString);
                    en.CreateDatabase();
                    debugcreatenew = 1;
                    // OpenSqlFile for Creation of main database
                    String[] servicesqlarray = Resources.createsessiondatabase4.Split(new string[] { "GO" }, StringSplitOptions.None);
                    debugcreatenew = 2;

                    SqlCeCommand sqlCMD = new SqlCeCommand("", thisConn);
                    #region Database
                    // A second connection to the main database stays open alongside the session
                    // connection for the reads and writes below.
                    SqlCeConnection thisConnectionMain = new SqlCeConnection(connectionString);
                    debugcreatenew = 3;
                    try
                    {

                        thisConn.Open();
                        debugcreatenew = 4;
                        foreach (string sqlstatement in servicesqlarray)
                        {
                            // Blank pieces between GO separators are skipped, as in the main
                            // creation script.
                            if (sqlstatement.Length > 5)
                            {
                                debugline++;
                                line = sqlstatement;
                                sqlCMD.CommandText = sqlstatement;
                                sqlCMD.ExecuteNonQuery();
                            }
                        }


                        // From here debugline marks stages instead of statement counts.
                        debugline = 991;
                        debugline = 992;
                        // Decides whether the main Sessions table already knows this session GUID.
                        sqlCMD = new SqlCeCommand("SELECT count(*) FROM Sessions WHERE SD_GUID = @sdguid", thisConnectionMain);
                        sqlCMD.Parameters.AddWithValue("@sdguid", SD_GUID);

                        line = sqlCMD.CommandText;
                        thisConnectionMain.Open();
                        int rowsexists = Convert.ToInt32(sqlCMD.ExecuteScalar());

                        debugline = 993;
                        // An existing session only gets its file name and location updated; a new
                        // one is inserted with its session number.
                        if (rowsexists > 0) // run update
                        {
                            sqlCMD = new SqlCeCommand("UPDATE  Sessions SET sessionDatabaseFileName = @sessionDatabaseFileName , sessionDatabaseFileLocation = @sessionDatabaseFileLocationAbsolute WHERE SD_GUID = @sdguid;", thisConnectionMain);
                        }
                        else // else insertdata
                        {
                            sqlCMD = new SqlCeCommand("INSERT INTO Sessions (SD_GUID, sessionNo,sessionDatabaseFileName, sessionDatabaseFileLocation) VALUES (@sdguid, @sessionNO, @sessionDatabaseFileName, @sessionDatabaseFileLocationAbsolute)", thisConnectionMain);
                        }
                        // Parameters are added after choosing the statement because both
                        // statements use the same names.
                        sqlCMD.Parameters.AddWithValue("@sdguid", SD_GUID);
                        sqlCMD.Parameters.AddWithValue("@sessionNo", sessionNo);
                        sqlCMD.Parameters.AddWithValue("@sessionDatabaseFileName", sessionDatabaseFilename);
                        sqlCMD.Parameters.AddWithValue("@sessionDatabaseFileLocationAbsolute", sessionDatabaseFileLocationAbsolute);

                        line = sqlCMD.CommandText;

                        sqlCMD.ExecuteNonQuery();

                        debugline = 994;

                        // Copies this session's main audit rows except literal action ids 12 and
                        // 13, which are written separately below; the ±2 second columns support
                        // duplicate matching.
                        sqlCMD = new SqlCeCommand("SELECT SoftwareAudit.*,dateadd(second, 2,eventDateTime) AS eventTimePlusTwoSecs, dateadd(second, -2,eventDateTime) AS eventTimeMinusTwoSecs   FROM SoftwareAudit WHERE SD_GUID = @sdguid AND actionid != 12 AND actionId != 13", thisConnectionMain);
                        sqlCMD.Parameters.Add("@sdguid", SD_GUID);
                        DataTable dtExport = new DataTable("SoftwareAudit");
                        SqlCeDataAdapter da = new SqlCeDataAdapter(sqlCMD);
                        da.Fill(dtExport);

                        // When includeSoftwareAudit is false and a previous file's audit rows are
                        // given, rows already present there are removed before copying; when it is
                        // true, all rows are copied.
                        if (!includeSoftwareAudit)
                        {
                            if (previousSessionFileData != null)
                            {
                                if (previousSessionFileData.Rows.Count > 0)
                                {
                                    // Walks the rows from the end, and rows marked deleted stay in
                                    // the table until AcceptChanges, so indexes do not shift
                                    // during the loop.
                                    for (int i = dtExport.Rows.Count - 1; i >= 0; i--)
                                    {
                                        foreach (DataRow drExistingSessionAudit in previousSessionFileData.Rows)
                                        {

                                            // The candidate row from the main audit; it is
                                            // compared against every previous-file row.
                                            DataRow dr2 = dtExport.Rows[i];
                                            if (drExistingSessionAudit["actionId"].ToString() == dr2["actionId"].ToString() && drExistingSessionAudit["userFullName"].ToString() == dr2["userFullName"].ToString()
                                                && drExistingSessionAudit["USER_GUID"].ToString() == dr2["USER_GUID"].ToString() && drExistingSessionAudit["comments"].ToString() == dr2["comments"].ToString() && drExistingSessionAudit["PC_GUID"].ToString() == dr2["PC_GUID"].ToString()
                                                && drExistingSessionAudit["ES_GUID"].ToString() == dr2["ES_GUID"].ToString())
                                            {
                                                // A previous row counts as the same event when its
                                                // time lies strictly inside the window: for a main
                                                // entry at 10:00:05 a previous time of 10:00:04
                                                // matches, while 10:00:03 sits exactly on the lower
                                                // edge and does not.
                                                if ((DateTime)drExistingSessionAudit["eventDateTime"] < (DateTime)dr2["eventTimePlusTwoSecs"] && ((DateTime)drExistingSessionAudit["eventDateTime"] > (DateTime)dr2["eventTimeMinusTwoSecs"]))
                                                {
                                                    // Delete only marks the row; removal happens at
                                                    // AcceptChanges.
                                                    dr2.Delete();
                                                    // Reading fields of a deleted row throws, so the
                                                    // inner loop must stop right after Delete.
                                                    break;
                                                }

                                            }
                                        }
                                    }
                                    // Physically removes the marked rows so the copy loop below
                                    // sees only the remaining rows.
                                    dtExport.AcceptChanges();
                                }
                            }
                        }
                        debugline = 995;

                        int rowsaffected = 0;

                        // With no rows left, the loop is skipped; the initialise and stop entries
                        // are still written.
                        if (dtExport.Rows.Count > 0)
                        {

                            for (int i = 0; i < dtExport.Rows.Count; i++)
                            {
                                // Each row is copied field by field into the session file on the
                                // session connection.
                                sqlCMD = new SqlCeCommand("INSERT INTO SessionAudit (userId, USER_GUID, actionId, action, eventDateTime,companyName, userFullName,comments, PC_GUID, ES_GUID, SD_GUID, serial, sessionNo)VALUES( @userId, @user_guid, @actionId, @actionName, @eventDate,@companyName, @fullName ,@comments, @pc_guid, @es_guid,@sd_guid, @serialNumber, @sessionNo)  ", thisConn);
                                sqlCMD.Parameters.AddWithValue("@userId", dtExport.Rows[i]["userId"]);
                                sqlCMD.Parameters.AddWithValue("@user_guid", dtExport.Rows[i]["User_GUID"]);
                                sqlCMD.Parameters.AddWithValue("@actionId", dtExport.Rows[i]["actionId"]);
                                sqlCMD.Parameters.AddWithValue("@actionName", dtExport.Rows[i]["action"]);
                                sqlCMD.Parameters.AddWithValue("@eventDate", dtExport.Rows[i]["eventDateTime"]);
                                sqlCMD.Parameters.AddWithValue("@companyName", dtExport.Rows[i]["companyName"]);
                                sqlCMD.Parameters.AddWithValue("@fullName", dtExport.Rows[i]["UserFullName"]);
                                sqlCMD.Parameters.AddWithValue("@comments", dtExport.Rows[i]["Comments"]);
                                sqlCMD.Parameters.AddWithValue("@pc_guid", dtExport.Rows[i]["PC_GUID"]);
                                sqlCMD.Parameters.AddWithValue("@es_guid", dtExport.Rows[i]["ES_GUID"]);
                                sqlCMD.Parameters.AddWithValue("@sd_guid", dtExport.Rows[i]["SD_GUID"]);
                                // Padded so serials in the session file use the same
                                // nine-character form as elsewhere.
                                sqlCMD.Parameters.AddWithValue("@serialNumber", dtExport.Rows[i]["serial"].ToString().PadLeft(9, '0'));
                                sqlCMD.Parameters.AddWithValue("@sessionNo", dtExport.Rows[i]["sessionNo"]);
                                rowsaffected = rowsaffected + sqlCMD.ExecuteNonQuery();
                            }
                        }

                        // get initialisation info if exists
                        string comments = "";
                        // Takes the user id and comments from the first main-audit row with
                        // literal action id 12 for this session; missing data leaves 0 and "".
                        sqlCMD = new SqlCeCommand("SELECT userId, comments FROM SoftwareAudit WHERE SD_GUID = @sdguid AND actionId = 12", thisConnectionMain);
                        sqlCMD.Parameters.AddWithValue("@sdguid", SD_GUID);
                        int userIdInitialise = 0;
                        // A failed read is ignored and leaves the defaults in place.
                        try
                        {
                            SqlCeDataReader sqlDataReader = sqlCMD.ExecuteReader();
                            if (sqlDataReader.Read())
                            {
                                userIdInitialise = Convert.ToInt32(sqlDataReader["userId"]);
                                comments = sqlDataReader["comments"].ToString();
                            }
                            sqlDataReader.Close();
                        }
                        catch { }

                        // check software audit for initialisation
                        sqlCMD = new SqlCeCommand("SELECT Count(*) FROM SoftwareAudit WHERE SD_GUID = @sdguid AND actionId = 12", thisConnectionMain);
                        // Counts the same rows again to decide whether this installation recorded
                        // the initialisation itself.
                        sqlCMD.Parameters.AddWithValue("@sdguid", SD_GUID);
                        bool initialisationexistsonsoftwareaudit = false;
                        if (Convert.ToInt32(sqlCMD.ExecuteScalar()) > 0)
                        {
                            initialisationexistsonsoftwareaudit = true;
                        }

                        // When this installation has no such row, a note with the company and
                        // installation read from the logger is appended to the comments.
                        if (!initialisationexistsonsoftwareaudit)
                        {
                            // The note is appended to any comments found above, so existing text
                            // is kept.
                            comments += "This logger was not setup on this installation. It was setup on\nCompany:" + loggerFunctions.GetStartCompanyName() + "\nInstallation name:" + loggerFunctions.GetStartInstallationName();
                        }

                        // get action text from main database
                        sqlCMD = new SqlCeCommand("SELECT actionName FROM Actions WHERE actionId = @actionId", thisConnectionMain);
                        // The action text is looked up on the main database because the session
                        // file stores it as text.
                        sqlCMD.Parameters.AddWithValue("@actionId", (int)Actions.LoggerIsInitialised);
                        string actionName = sqlCMD.ExecuteScalar().ToString();

                     // The initialise entry is always written to the session file, with identity,
                     // date and GUIDs read from the logger rather than from the main audit.
                     sqlCMD = new SqlCeCommand("INSERT INTO SessionAudit (userId, USER_GUID, actionId, action, eventDateTime,companyName, userFullName,comments, PC_GUID, ES_GUID, SD_GUID, serial, sessionNo)VALUES( @userId, @user_guid, @actionId, @actionName, @eventDate,@companyName, @fullName ,@comments, @pc_guid, @es_guid,@sd_guid, @serialNumber, @sessionNo)  ", thisConn);
                        // The user id comes from the main audit when found, otherwise 0, while the
                        // user GUID always comes from the logger.
                        sqlCMD.Parameters.AddWithValue("@userId", userIdInitialise);
                        sqlCMD.Parameters.AddWithValue("@user_guid", loggerFunctions.GetStartUSERGUID());
                        sqlCMD.Parameters.AddWithValue("@actionId", (int)Actions.LoggerIsInitialised);
                        sqlCMD.Parameters.AddWithValue("@actionName", actionName);
                        // The event time is the initialisation date read from the logger, not the
                        // current time.
                        sqlCMD.Parameters.AddWithValue("@eventDate", loggerFunctions.getInitialisedDateSecure());
                        sqlCMD.Parameters.AddWithValue("@companyName", loggerFunctions.GetStartCompanyName());
                        sqlCMD.Parameters.AddWithValue("@fullName", loggerFunctions.GetStartUserFullName());
                        sqlCMD.Parameters.AddWithValue("@comments", comments);
                        sqlCMD.Parameters.AddWithValue("@pc_guid", loggerFunctions.GetStartPCGUID());
                        sqlCMD.Parameters.AddWithValue("@es_guid", loggerFunctions.GetStartESGUID());
                        sqlCMD.Parameters.AddWithValue("@sd_guid", SD_GUID);
                        sqlCMD.Parameters.AddWithValue("@serialNumber", loggerSerialNumber.PadLeft(9, '0'));
                        sqlCMD.Parameters.AddWithValue("@sessionNo", sessionNo);
                        sqlCMD.ExecuteNonQuery();

                        // Fills the gap in the main audit with the same values, so a later call
                        // finds the entry there.
                        if (!initialisationexistsonsoftwareaudit)
                        {
                            sqlCMD = new SqlCeCommand("INSERT INTO SoftwareAudit (userId, USER_GUID, actionId, action, eventDateTime,companyName, userFullName,comments, PC_GUID, ES_GUID, SD_GUID, serial, sessionNo, loggerType)VALUES( @userId, @user_guid, @actionId, @actionName, @eventDate,@companyName, @fullName ,@comments, @pc_guid, @es_guid,@sd_guid, @serialNumber, @sessionNo, @loggerType)", thisConnectionMain);
                            sqlCMD.Parameters.AddWithValue("@userId", userIdInitialise);
                            sqlCMD.Parameters.AddWithValue("@user_guid", loggerFunctions.GetStartUSERGUID());
                            sqlCMD.Parameters.AddWithValue("@actionId", (int)Actions.LoggerIsInitialised);
                            sqlCMD.Parameters.AddWithValue("@actionName", actionName);
                            sqlCMD.Parameters.AddWithValue("@eventDate", loggerFunctions.getInitialisedDateSecure());
                            sqlCMD.Parameters.AddWithValue("@companyName", loggerFunctions.GetStartCompanyName());
                            sqlCMD.Parameters.AddWithValue("@fullName", loggerFunctions.GetStartUserFullName());
                            sqlCMD.Parameters.AddWithValue("@comments", comments);
                            sqlCMD.Parameters.AddWithValue("@pc_guid", loggerFunctions.GetStartPCGUID());
                            sqlCMD.Parameters.AddWithValue("@es_guid", loggerFunctions.GetStartESGUID());
                            sqlCMD.Parameters.AddWithValue("@sd_guid", SD_GUID);
                            sqlCMD.Parameters.AddWithValue("@serialNumber", loggerSerialNumber.PadLeft(9, '0'));
                            sqlCMD.Parameters.AddWithValue("@sessionNo", sessionNo);
                            // Only the main audit row carries a logger type, taken from the global
                            // value.
                            sqlCMD.Parameters.AddWithValue("@loggerType", globalClass.loggertype);
                            sqlCMD.ExecuteNonQuery();
                        }

                        //get stop data
                        comments = "";

                        // Reads the first main-audit row with literal action id 13 for this
                        // session; its values are the fallback if the logger-based session insert
                        // fails.
                        sqlCMD = new SqlCeCommand("SELECT userId, USER_GUID, actionId, eventDateTime, companyName, userFullName, comments,PC_GUID,ES_GUID,SD_GUID,serial,sessionNo FROM SoftwareAudit WHERE SD_GUID = @sdguid AND actionId = 13", thisConnectionMain);
                        sqlCMD.Parameters.AddWithValue("@sdguid", SD_GUID);
                        int userIdStop = 0;
                        Guid userguidstop = Guid.Empty;
                        DateTime eventdatestop = new DateTime();
                        string companynamestop = "";
                        string fullnamestop = "";
                        Guid pcguidstop = Guid.Empty;
                        Guid esguidstop = Guid.Empty;
                        Guid sdGuidStop = Guid.Empty;
                        string serialstop = "";

                        long sessionnostop = 0;

                        try
                        {

                            // Values are read by position in the SELECT list, so that list must
                            // not be reordered; any read error leaves the defaults.
                            SqlCeDataReader sqlDataReader = sqlCMD.ExecuteReader();
                            if (sqlDataReader.Read())
                            {
                                userIdStop = Convert.ToInt32(sqlDataReader["userId"]);
                                comments = sqlDataReader["comments"].ToString();
                                userguidstop = sqlDataReader.GetGuid(1);
                                eventdatestop = sqlDataReader.GetDateTime(3);
                                companynamestop = sqlDataReader.GetString(4);
                                fullnamestop = sqlDataReader.GetString(5);
                                pcguidstop = sqlDataReader.GetGuid(7);
                                esguidstop = sqlDataReader.GetGuid(8);
                                sdGuidStop = sqlDataReader.GetGuid(9);
                                serialstop = sqlDataReader.GetString(10);
                                // sessionNo is read as a 32-bit value and widened to long.
                                sessionnostop = sqlDataReader.GetInt32(11);

                            }
                            sqlDataReader.Close();
                            sqlDataReader.Dispose();

                        }
                        catch{}


                        // check software audit for stop
                        sqlCMD = new SqlCeCommand("SELECT Count(*) FROM SoftwareAudit WHERE SD_GUID = @sdguid AND actionId = 13", thisConnectionMain);
                        sqlCMD.Parameters.AddWithValue("@sdguid", SD_GUID);
                        bool stopexistsonsoftwareaudit = false;
                        // Decides whether this installation already recorded the stop itself.
                        if (Convert.ToInt32(sqlCMD.ExecuteScalar()) > 0)
                        {
                            stopexistsonsoftwareaudit = true;
                        }

                        // When the main audit has no stop row, a note naming the company and
                        // installation read from the logger is appended.
                        if (!stopexistsonsoftwareaudit && !comments.ToLower().StartsWith("battery") && !comments.ToLower().StartsWith("memory"))
                        {
                            comments = comments + "This logger was not stopped on this installation. It was stopped on\nCompany:" + loggerFunctions.GetStopCompanyName() + "\nInstallation name:" + loggerFunctions.GetStopInstallationName();
                        }

                        // When the stop user name read from the logger starts with "battery" or
                        // "memory" (any case), that name becomes the whole comment, replacing any
                        // note.
                        if (loggerFunctions.GetStopUserFullName().ToLower().StartsWith("battery") || loggerFunctions.GetStopUserFullName().ToLower().StartsWith("memory"))
                        {
                            comments = loggerFunctions.GetStopUserFullName();
                        }


                        sqlCMD = new SqlCeCommand("SELECT actionName FROM Actions WHERE actionId = @actionId", thisConnectionMain);
                        sqlCMD.Parameters.AddWithValue("@actionId", (int)Actions.LoggerIsStopped);
                        actionName = sqlCMD.ExecuteScalar().ToString();

                        // First tries to record the stop from the logger values; the catch below
                        // falls back to the values read from the main audit.
                        try // when software and session file entries match this would fail
                        {
                            sqlCMD = new SqlCeCommand("INSERT INTO SessionAudit (userId, USER_GUID, actionId, action, eventDateTime,companyName,  userFullName,comments, PC_GUID, ES_GUID, SD_GUID, serial, sessionNo)VALUES( @userId, @user_guid, @actionId, @actionName, @eventDate,@companyName, @fullName ,@comments, @pc_guid, @es_guid,@sd_guid, @serialNumber, @sessionNo)  ", thisConn);
                            sqlCMD.Parameters.AddWithValue("@userId", userIdStop);
                            sqlCMD.Parameters.AddWithValue("@user_guid", loggerFunctions.GetStopUSERGUID());
                            sqlCMD.Parameters.AddWithValue("@actionId", (int)Actions.LoggerIsStopped);
                            sqlCMD.Parameters.AddWithValue("@actionName", actionName);
                            sqlCMD.Parameters.AddWithValue("@eventDate", loggerFunctions.getStopDateSecure());
                            sqlCMD.Parameters.AddWithValue("@companyName", loggerFunctions.GetStopCompanyName());
                            sqlCMD.Parameters.AddWithValue("@fullName", loggerFunctions.GetStopUserFullName());
                            sqlCMD.Parameters.AddWithValue("@comments", comments);
                            sqlCMD.Parameters.AddWithValue("@pc_guid", loggerFunctions.GetStopPCGUID());
                            sqlCMD.Parameters.AddWithValue("@es_guid", loggerFunctions.GetStopESGUID());
                            sqlCMD.Parameters.AddWithValue("@sd_guid", SD_GUID);
                            sqlCMD.Parameters.AddWithValue("@serialNumber", loggerSerialNumber.PadLeft(9, '0'));
                            sqlCMD.Parameters.AddWithValue("@sessionNo", sessionNo);
                            sqlCMD.ExecuteNonQuery();
                        }
                        catch
                        {
                            // The fallback runs only when a main-audit stop row exists to copy
                            // from; otherwise the failure is ignored and no session stop entry is
                            // written.
                            if (stopexistsonsoftwareaudit)
                            {
                                sqlCMD = new SqlCeCommand("INSERT INTO SessionAudit (userId, USER_GUID, actionId, action, eventDateTime,companyName,  userFullName,comments, PC_GUID, ES_GUID, SD_GUID, serial, sessionNo)VALUES( @userId, @user_guid, @actionId, @actionName, @eventDate,@companyName, @fullName ,@comments, @pc_guid, @es_guid,@sd_guid, @serialNumber, @sessionNo)", thisConn);
                                sqlCMD.Parameters.AddWithValue("@serialNumber", loggerSerialNumber.PadLeft(9, '0'));
                                sqlCMD.Parameters.AddWithValue("@sessionNo", sessionNo);
                                sqlCMD.Parameters.AddWithValue("@sd_guid", SD_GUID);
                                sqlCMD.Parameters.AddWithValue("@actionName", actionName);
                                sqlCMD.Parameters.AddWithValue("@actionId", (int)Actions.LoggerIsStopped);
                                sqlCMD.Parameters.AddWithValue("@userId", userIdStop);
                                sqlCMD.Parameters.AddWithValue("@comments", comments);
                                sqlCMD.Parameters.AddWithValue("@user_guid", userguidstop);
                                sqlCMD.Parameters.AddWithValue("@eventDate", eventdatestop);
                                sqlCMD.Parameters.AddWithValue("@companyName", companynamestop);
                                sqlCMD.Parameters.AddWithValue("@fullName", fullnamestop);
                                sqlCMD.Parameters.AddWithValue("@pc_guid", pcguidstop);
                                sqlCMD.Parameters.AddWithValue("@es_guid", esguidstop);
                                sqlCMD.ExecuteNonQuery();
                            }
                        }

                        // Adds the logger-based stop entry to the main audit when it was missing,
                        // mirroring the initialise handling.
                        if (!stopexistsonsoftwareaudit)
                        {
                            sqlCMD = new SqlCeCommand("INSERT INTO SoftwareAudit (userId, USER_GUID, actionId, action, eventDateTime,companyName, userFullName,comments, PC_GUID, ES_GUID, SD_GUID, serial, sessionNo, loggerType)VALUES( @userId, @user_guid, @actionId, @actionName, @eventDate,@companyName, @fullName ,@comments, @pc_guid, @es_guid,@sd_guid, @serialNumber, @sessionNo, @loggerType)", thisConnectionMain);
                            sqlCMD.Parameters.AddWithValue("@userId", userIdStop);
                            sqlCMD.Parameters.AddWithValue("@user_guid", loggerFunctions.GetStopUSERGUID());
                            sqlCMD.Parameters.AddWithValue("@actionId", (int)Actions.LoggerIsStopped);
                            sqlCMD.Parameters.AddWithValue("@actionName", actionName);
                            sqlCMD.Parameters.AddWithValue("@eventDate", loggerFunctions.getStopDateSecure());
                            sqlCMD.Parameters.AddWithValue("@companyName", loggerFunctions.GetStopCompanyName());
                            sqlCMD.Parameters.AddWithValue("@fullName", loggerFunctions.GetStopUserFullName());
                            sqlCMD.Parameters.AddWithValue("@comments", comments);
                            sqlCMD.Parameters.AddWithValue("@pc_guid", loggerFunctions.GetStopPCGUID());
                            sqlCMD.Parameters.AddWithValue("@es_guid", loggerFunctions.GetStopESGUID());
                            sqlCMD.Parameters.AddWithValue("@sd_guid", SD_GUID);
                            sqlCMD.Parameters.AddWithValue("@serialNumber", loggerSerialNumber.PadLeft(9, '0'));
                            sqlCMD.Parameters.AddWithValue("@sessionNo", sessionNo);
                            sqlCMD.Parameters.AddWithValue("@loggerType", globalClass.loggertype);
                            sqlCMD.ExecuteNonQuery();
                        }
                    }
                    catch (IOException)
                    {
                        // I/O failures show an error code carrying the stage marker and make the
                        // method return false.
                        operationfailed = true;
                        MessageBox.Show("IOEXDB" + currentdbversion + "#4001#CC" + debugline);
                    }
                    catch (Exception)
                    {
                        // Any other failure inside the population steps makes the method return
                        // false without a message.
                        operationfailed = true;
                    }
                    finally
                    {
                        // Both connections are closed whatever happened, since the main connection
                        // may have been opened in the middle of the work.
                        thisConn.Close();
                        thisConnectionMain.Close();
                    }
                    #endregion
                }

                catch (IOException)
                {
                    // This outer handler shows a message but leaves operationfailed unset, so the
                    // method still returns true.
                    MessageBox.Show("IOEXDB" + currentdbversion + "#4002#CC" + debugline);
                }
                catch (Exception)
                {
                    // 0 means the file could not be created at all, reported as a write-permission
                    // problem and returned as failure; later failures only show the code and still
                    // return true.
                    if (debugcreatenew == 0)
                    {
                        operationfailed = true;
                        MessageBox.Show("An error occured creating the session file, please check your write permissions in save location. EXDB" + currentdbversion + "#4003#CC" + debugline);
                    }
                    else
                    {
                        MessageBox.Show("EXDB" + currentdbversion + "#4003#CC" + debugline);
                    }

                }
                finally
                {
                    thisConn.Close();
                }
            }
            // Runs for both the created and the already-existing file.
            try // close connection in the case file already exists
            {
                thisConn.Close();
                // Disposing releases the file handle so the session file can be reopened or moved
                // afterwards.
                thisConn.Dispose(); // try to release the file connection or they are recurring open connection errors

            }
            catch
            { }

            // true when the file already existed or setup finished without a flagged failure.
            return !operationfailed;
        }

        /// <summary>
        /// Inserts one SessionHeaderData row into an existing session file; optional text fields
        /// are included as columns only when not null, so null fields keep the column default.
        /// Returns true for one inserted row; a missing file shows a message and returns false.
        /// </summary>
        public bool AddSessionHeaderData(string databasefullfilepath, Guid SD_GUID, int sessionNo, string sessionDatabaseFilename, string loggerName, string ch1TypeText, string ch1HighAlarmText, string ch1LowAlarmText, string ch2TypeText, string ch2HighAlarmText, string ch2LowAlarmText, string dewPointText, string customField1Text, string customField2Text, string customField3Text, string customField4Text, string customField5Text, string loggerSerialNumber, int loggerType)
        {
            SqlCeConnection thisConn = null;
            string sessionConnectionString = sessionConnectionPart1 + databasefullfilepath + sessionConnectionPart2;
            thisConn = new SqlCeConnection(sessionConnectionString);

            bool operationSuccessful = false;

            // The session file must already exist, normally created by CreateSessionDatabase.
            if (File.Exists(thisConn.Database))
            {
                // The column list and the value list grow in step below, so each optional column
                // lines up with its parameter.
                string query = "INSERT INTO SessionHeaderData (SD_GUID, sessionNo,sessionDatabaseName,loggerName,loggerType,ch1TypeText, ";
                string queryvalues = "";

                // Its initial command text is replaced before execution; only its parameter
                // collection is used from this point on.
                SqlCeCommand sqlCmd = new SqlCeCommand("INSERT INTO SessionHeaderData (SD_GUID, sessionNo, sessionDatabaseName, loggerName, ch1TypeText, ch1HighAlarmText, ch1LowAlarmText, ch2TypeText, ch2HighAlarmText, ch2LowAlarmText,dewPointText, loggerSerialNumber, loggerType) VALUES(@SD_GUID, @sessionNo, @sessionDatabaseName, @loggerName, @ch1TypeText, @ch1HighAlarmText, @ch1LowAlarmText, @ch2TypeText, @ch2HighAlarmText, @ch2LowAlarmText,@dewPointText, @loggerSerialNumber, @loggerType) ", thisConn);

                // Each non-null optional field adds its column, its placeholder and its parameter
                // together.
                if (ch1HighAlarmText != null)
                {
                    query += " ch1HighAlarmText,";
                    queryvalues += " @ch1HighAlarmText,";
                    sqlCmd.Parameters.AddWithValue("@ch1HighAlarmText", ch1HighAlarmText);
                }
                if (ch1LowAlarmText != null)
                {
                    query += " ch1LowAlarmText,";
                    queryvalues += " @ch1LowAlarmText,";
                    sqlCmd.Parameters.AddWithValue("@ch1LowAlarmText", ch1LowAlarmText);
                }
                if (ch2TypeText != null)
                {
                    query += " ch2TypeText,";
                    queryvalues += " @ch2TypeText,";
                    sqlCmd.Parameters.AddWithValue("@ch2TypeText", ch2TypeText);
                }
                if (ch2HighAlarmText != null)
                {
                    query += " ch2HighAlarmText,";
                    queryvalues += " @ch2HighAlarmText,";
                    sqlCmd.Parameters.AddWithValue("@ch2HighAlarmText", ch2HighAlarmText);
                }
                if (ch2LowAlarmText != null)
                {
                    query += " ch2LowAlarmText,";
                    queryvalues += " @ch2LowAlarmText,";
                    sqlCmd.Parameters.AddWithValue("@ch2LowAlarmText", ch2LowAlarmText);
                }
                if (dewPointText != null)
                {
                    query += " dewPointText,";
                    queryvalues += " @dewPointText,";
                    sqlCmd.Parameters.AddWithValue("@dewPointText", dewPointText);
                }
                if (customField1Text != null)
                {
                    query += " customField1Text,";
                    queryvalues += " @customField1Text,";
                    sqlCmd.Parameters.AddWithValue("@customField1Text", customField1Text);
                }
                if (customField2Text != null)
                {
                    query += " customField2Text,";
                    queryvalues += " @customField2Text,";
                    sqlCmd.Parameters.AddWithValue("@customField2Text", customField2Text);
                }
                if (customField3Text != null)
                {
                    query += " customField3Text,";
                    queryvalues += " @customField3Text,";
                    sqlCmd.Parameters.AddWithValue("@customField3Text", customField3Text);
                }
                if (customField4Text != null)
                {
                    query += " customField4Text,";
                    queryvalues += " @customField4Text,";
                    sqlCmd.Parameters.AddWithValue("@customField4Text", customField4Text);
                }
                if (customField5Text != null)
                {
                    query += " customField5Text,";
                    queryvalues += " @customField5Text,";
                    sqlCmd.Parameters.AddWithValue("@customField5Text", customField5Text);
                }
                // Mandatory parameters are added whatever the optional fields are.
                sqlCmd.Parameters.AddWithValue("@SD_GUID", SD_GUID);
                sqlCmd.Parameters.AddWithValue("@sessionNo", sessionNo);
                sqlCmd.Parameters.AddWithValue("@sessionDatabaseName", sessionDatabaseFilename);
                sqlCmd.Parameters.AddWithValue("@loggerName", loggerName);
                sqlCmd.Parameters.AddWithValue("@ch1TypeText", ch1TypeText);
                sqlCmd.Parameters.AddWithValue("@loggerSerialNumber", loggerSerialNumber.PadLeft(9, '0'));
                sqlCmd.Parameters.AddWithValue("@loggerType", loggerType);

                // Closes the column list and opens the value list with the fixed placeholders, in
                // the same order as the fixed columns; e.g. with only ch1HighAlarmText set the
                // text ends "...ch1TypeText, ch1HighAlarmText, loggerSerialNumber) VALUES (...,
                // @ch1TypeText, @ch1HighAlarmText, @loggerSerialNumber)".
                query += " loggerSerialNumber) VALUES (@SD_GUID, @sessionNo, @sessionDatabaseName, @loggerName,@loggerType, @ch1TypeText,";
                queryvalues += " @loggerSerialNumber) ";

                // The built statement replaces the constructor's text.
                sqlCmd.CommandText = query + queryvalues;

                try
                {
                    thisConn.Open();
                    // Exactly one inserted row counts as success; errors show code 4004 and return
                    // false.
                    if (sqlCmd.ExecuteNonQuery() == 1)
                    {
                        operationSuccessful = true;
                    }

                }
                catch (Exception)
                {
                    MessageBox.Show("EXDB" + currentdbversion + "#4004 - Error inserting session header data ");
                }
                finally
                {
                    thisConn.Close();
                }
            }
            else
            {
                // A missing session file is reported and returns false without creating it.
                MessageBox.Show("DB"+ currentdbversion + "#4005 - Session database file does not exist");
                return false;
            }
            return operationSuccessful;
        }


        /// <summary>
        /// Inserts one reading row into an existing session file; nullable readings and custom
        /// fields are included only when they have a value. One connection is opened and closed per
        /// call, whereas InsertSessionDateSqlCeUpdatableRecord inserts a whole table of rows
        /// through one open connection.
        /// </summary>
        public bool AddSessionDownloadData(string databasefullfilepath, Guid SD_GUID, int sessionNo, int downloadRowId, DateTime readingTime, float ch1Reading, float? ch1HighAlarm, float? ch1LowAlarm, float? ch2Reading, float? ch2HighAlarm, float? ch2LowAlarm,float? dewPoint, string customField1, string customField2, string customField3, string customField4, string customField5, string loggerSerialNumber)
        {
            SqlCeConnection thisConn = null;
            string sessionConnectionString = sessionConnectionPart1 + databasefullfilepath + sessionConnectionPart2;
            thisConn = new SqlCeConnection(sessionConnectionString);

            bool operationSuccessful = false;

            if (File.Exists(thisConn.Database))
            {
                // The fixed columns come first, optional columns follow, and the serial number
                // closes the list.
                string query = "INSERT INTO SessionDownloadData (SD_GUID, sessionNo, downloadRowId, readingTime, ch1Reading, ";
                string queryvalues = "";

                SqlCeCommand sqlCmd = new SqlCeCommand(" ", thisConn);

                // Null readings are left out, so their columns keep the schema default.
                if (ch1HighAlarm != null)
                {
                    query += " ch1HighAlarm,";
                    queryvalues += " @ch1HighAlarm,";
                    // .Value unwraps the nullable float, which the HasValue-style null check above
                    // guarantees.
                    sqlCmd.Parameters.AddWithValue("@ch1HighAlarm", ch1HighAlarm.Value);
                }
                if (ch1LowAlarm != null)
                {
                    query += " ch1LowAlarm,";
                    queryvalues += " @ch1LowAlarm,";
                    sqlCmd.Parameters.AddWithValue("@ch1LowAlarm", ch1LowAlarm.Value);
                }
                if (ch2Reading != null)
                {
                    query += " ch2Reading,";
                    queryvalues += " @ch2Reading,";
                    sqlCmd.Parameters.AddWithValue("@ch2Reading", ch2Reading.Value);
                }
                if (ch2HighAlarm != null)
                {
                    query += " ch2HighAlarm,";
                    queryvalues += " @ch2HighAlarm,";
                    sqlCmd.Parameters.AddWithValue("@ch2HighAlarm", ch2HighAlarm.Value);
                }
                if (ch2LowAlarm != null)
                {
                    query += " ch2LowAlarm,";
                    queryvalues += " @ch2LowAlarm,";
                    sqlCmd.Parameters.AddWithValue("@ch2LowAlarm", ch2LowAlarm.Value);
                }
                if (dewPoint != null)
                {
                    query += " dewPoint,";
                    queryvalues += " @dewPoint,";
                    sqlCmd.Parameters.AddWithValue("@dewPoint", dewPoint.Value);
                }
                if (customField1 != null)
                {
                    query += " customField1,";
                    queryvalues += " @customField1,";
                    sqlCmd.Parameters.AddWithValue("@customField1", customField1);
                }
                if (customField2 != null)
                {
                    query += " customField2,";
                    queryvalues += " @customField2,";
                    sqlCmd.Parameters.AddWithValue("@customField2", customField2);
                }
                if (customField3 != null)
                {
                    query += " customField3,";
                    queryvalues += " @customField3,";
                    sqlCmd.Parameters.AddWithValue("@customField3", customField3);
                }
                if (customField4 != null)
                {
                    query += " customField4,";
                    queryvalues += " @customField4,";
                    sqlCmd.Parameters.AddWithValue("@customField4", customField4);
                }
                if (customField5 != null)
                {
                    query += " customField5,";
                    queryvalues += " @customField5,";
                    sqlCmd.Parameters.AddWithValue("@customField5", customField5);
                }

                // The fixed placeholders are written in the same order as the fixed columns,
                // keeping the two lists aligned.
                query += " loggerSerialNumber) VALUES (@SD_GUID, @sessionNo, @downloadRowId, @readingTime, @ch1Reading,";
                queryvalues += " @loggerSerialNumber) ";

                // The command text is set only now, once both lists are complete.
                sqlCmd.CommandText = query + queryvalues;
                sqlCmd.Parameters.AddWithValue("@downloadRowId", downloadRowId);
                sqlCmd.Parameters.AddWithValue("@SD_GUID", SD_GUID);
                sqlCmd.Parameters.AddWithValue("@sessionNo", sessionNo);
                sqlCmd.Parameters.AddWithValue("@readingTime", readingTime);
                sqlCmd.Parameters.AddWithValue("@ch1Reading", ch1Reading);
                sqlCmd.Parameters.AddWithValue("@loggerSerialNumber", loggerSerialNumber.PadLeft(9, '0'));
                
                try
                {
                    thisConn.Open();
                    if (sqlCmd.ExecuteNonQuery() == 1)
                    {
                        operationSuccessful = true;
                    }

                }
                catch (Exception)
                {

                    thisConn.Close();
                    MessageBox.Show("EXDB" + currentdbversion + "#4004 - Error inserting session header data");
                    // An insert failure shows a message and returns false.
                    return false;
                }
                finally
                {
                    thisConn.Close();
                }
            }
            else
            {
                // A missing session file is reported and returns false.
                MessageBox.Show("EXDB" + currentdbversion + "#4007 - Session database file does not exist");
                return false;
            }
            return operationSuccessful;
        }



        /// <summary>
        /// Returns a DataTable with the SessionDownloadData columns of the given session file,
        /// usually without rows, for a caller to fill; errors are not caught and reach the caller.
        /// </summary>
        public DataTable GetBlankDownloadData(string databasefullfilepath)
        {
            SqlCeConnection thisConn = null;
            string sessionConnectionString = sessionConnectionPart1 + databasefullfilepath + sessionConnectionPart2;
            thisConn = new SqlCeConnection(sessionConnectionString);

            DataTable dataschema = new DataTable("SessionDownloadData");

            // The filter on downloadrowid 0 normally matches no rows, so mainly the column
            // structure comes back; any rows stored with id 0 would be included.
            SqlCeCommand query = new SqlCeCommand("SELECT * FROM SessionDownloadData WHERE downloadrowid = 0", thisConn);
            SqlCeDataAdapter da = new SqlCeDataAdapter(query);
            // Fill opens and closes the connection itself.
            da.Fill(dataschema);

            return dataschema;

        }


        /// <summary>
        /// Bulk-inserts all rows of a DataTable into SessionDownloadData using an updatable result
        /// set; returns true only when every row was inserted, and an empty table returns true.
        /// </summary>
        public bool InsertSessionDateSqlCeUpdatableRecord(string databasefullfilepath, DataTable sessionData)
        {
            SqlCeConnection thisConn = null;
            string sessionConnectionString = sessionConnectionPart1 + databasefullfilepath + sessionConnectionPart2;
            thisConn = new SqlCeConnection(sessionConnectionString);

            bool dataSaved = false;

            // With TableDirect the command text is a table name, not SQL, and the table is opened
            // directly.
            SqlCeCommand cmd = new SqlCeCommand("SessionDownloadData", thisConn);
            // TableDirect avoids parsing an INSERT per row, which matters for the large number of
            // readings in a download.
            cmd.CommandType = CommandType.TableDirect;

            int recordsinserted = 0;

            try
            {

                thisConn.Open();
                // The result set must be updatable to accept inserts.
                using (SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable))
                {
                    // One record buffer is reused for every row; all 17 fields are set each time,
                    // so no value carries over from the previous row.
                    SqlCeUpdatableRecord record = rs.CreateRecord();

                    for (int i = 0; i < sessionData.Rows.Count; i++)
                    {
                        // Values are placed by column position 0–16, so the table's column order
                        // must match this mapping exactly.
                        record.SetValue(0, sessionData.Rows[i]["downloadRowId"]);
                        record.SetValue(1, sessionData.Rows[i]["SD_GUID"]);
                        record.SetValue(2, sessionData.Rows[i]["sessionNo"]);
                        record.SetValue(3, sessionData.Rows[i]["readingTime"]);
                        record.SetValue(4, sessionData.Rows[i]["ch1Reading"]);
                        record.SetValue(5, sessionData.Rows[i]["ch1HighAlarm"]);
                        record.SetValue(6, sessionData.Rows[i]["ch1LowAlarm"]);
                        record.SetValue(7, sessionData.Rows[i]["ch2Reading"]);
                        record.SetValue(8, sessionData.Rows[i]["ch2HighAlarm"]);
                        record.SetValue(9, sessionData.Rows[i]["ch2LowAlarm"]);
                        record.SetValue(10, sessionData.Rows[i]["dewPoint"]);
                        record.SetValue(11, sessionData.Rows[i]["customField1"]);
                        record.SetValue(12, sessionData.Rows[i]["customField2"]);
                        record.SetValue(13, sessionData.Rows[i]["customField3"]);
                        record.SetValue(14, sessionData.Rows[i]["customField4"]);
                        record.SetValue(15, sessionData.Rows[i]["customField5"]);
                        // The serial is padded to nine characters to match the other insert
                        // methods.
                        record.SetValue(16, sessionData.Rows[i]["loggerSerialNumber"].ToString().PadLeft(9, '0'));

                        

                        // Insert copies the buffer into the table, so the same record can be
                        // refilled for the next row.
                        rs.Insert(record);
                        recordsinserted++;
                    }
                }

            }
            catch (Exception e)
            {
                // The error is shown, and the counter stops at the rows inserted before the
                // failure.
                MessageBox.Show("insert rows " +e.Message);

            }
            finally
            {
                thisConn.Close();
            }

            // e.g. 500 rows with a failure on row 201 leaves 200 inserted, which does not match,
            // so the result is false.
            if (recordsinserted == sessionData.Rows.Count)
            {
                dataSaved = true;
            }


            return dataSaved;
        }

        // for audit file
        public DataTable GetPreviousSessionAuditFromFile(string databasefullfilepath, bool excludeInitialiseAndStopped = false)
        {
            // Returns the SessionAudit rows of a session file, optionally without literal action
            // ids 12 and 13; the columns match what CreateSessionDatabase compares in
            // previousSessionFileData. A missing file gives an empty table without columns.
            SqlCeConnection thisConn = null;
            string sessionConnectionString = sessionConnectionPart1 + databasefullfilepath + sessionConnectionPart2;
            thisConn = new SqlCeConnection(sessionConnectionString);

            bool dataSaved = false;

            DataTable dtcopy = new DataTable();

            if (File.Exists(thisConn.Database))
            {
                string append = "";
                // The exclusion drops the same two action ids that CreateSessionDatabase writes
                // separately.
                if (excludeInitialiseAndStopped)
                {
                    append += " WHERE actionId != 12 AND actionId != 13 ";
                }
                // The filter text is added only when requested; otherwise the WHERE clause is
                // absent and every row is returned.
                SqlCeCommand query = new SqlCeCommand("SELECT * FROM SessionAudit " + append, thisConn);

                SqlCeDataAdapter da = new SqlCeDataAdapter(query);
                // Fill opens the connection itself; errors are not caught and reach the caller.
                da.Fill(dtcopy);
            }
            // Closing a connection that Fill already closed is harmless.
            thisConn.Close();
            return dtcopy;
        }

        /// <summary>
        /// Reports whether the session file at the given path already holds a header row for the
        /// same session number, session GUID and logger serial, so the caller can tell whether the
        /// file belongs to this download.
        /// </summary>
        public bool IsThisTheSameDownloadFileForSession(int thisSessionNo, Guid thisSessionGuid, string thisLoggerSerial, string databasefullfilepathToOverwrite)
        {
            SqlCeConnection thisConn = null;
            string sessionConnectionString = sessionConnectionPart1 + databasefullfilepathToOverwrite + sessionConnectionPart2;
            thisConn = new SqlCeConnection(sessionConnectionString);

            bool sameDownloadFile = false;
            if (File.Exists(thisConn.Database))
            {
                // All three values must match one header row.
                SqlCeCommand query = new SqlCeCommand("SELECT count(sessionNo) FROM SessionHeaderData WHERE SessionNo = @sessionNo AND SD_GUID = @sd_guid AND loggerSerialNumber = @loggerSerialNumber", thisConn);
                query.Parameters.AddWithValue("@sessionNo", thisSessionNo);
                query.Parameters.AddWithValue("@sd_guid", thisSessionGuid);
                // The serial is compared as given, while the header insert stores it padded to
                // nine characters, so callers must pass the padded form to match.
                query.Parameters.AddWithValue("@loggerSerialNumber", thisLoggerSerial);

                try
                {
                    thisConn.Open();
                    if (Convert.ToInt32(query.ExecuteScalar()) > 0)
                    {
                        sameDownloadFile = true;
                    }
                }
                catch { }
                finally { thisConn.Close(); }
            }
            return sameDownloadFile;
        }

        /// <summary>
        /// Writes one SessionAudit row into a session file, taking the action text from the main
        /// database and all other values from the parameters; returns false on any error.
        /// </summary>
        public bool AddSessionAudit(int userId, Actions action, string comments, Guid SD_GUID, string loggerSerial, long sessionNumber, string databasefullfilepath,DateTime eventDate, Guid userguid, string companyname, string userfullname, Guid pcguid, Guid esguid)
        {
            string thisSessionConnectionString = sessionConnectionPart1 + databasefullfilepath + sessionConnectionPart2;
            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);
            SqlCeConnection dbConnectionSessionFile = new SqlCeConnection(thisSessionConnectionString);

            bool success = false;

            try
            {
                // The action text lives only in the main database, so it is read there first.
                SqlCeCommand query = new SqlCeCommand("SELECT actionName FROM Actions WHERE actionId = @actionId", dbConnection);
                query.Parameters.AddWithValue("@actionId", (int)action);

                dbConnection.Open();
                string actionName = query.ExecuteScalar().ToString();
                // The main connection is closed before the session file is opened, so only one of
                // the two is open at a time.
                dbConnection.Close();
                dbConnectionSessionFile.Open();
                // Session file rows have no logger-type column, unlike the main audit.
                query = new SqlCeCommand("INSERT INTO SessionAudit (userId, USER_GUID, actionId, action, eventDateTime,companyName, userFullName,comments, PC_GUID, ES_GUID, SD_GUID, serial, sessionNo)VALUES( @userId, @user_guid, @actionId, @actionName, @eventDate,@companyName, @fullName ,@comments, @pc_guid, @es_guid,@sd_guid, @serialNumber, @sessionNo)  ", dbConnectionSessionFile);
                query.Parameters.AddWithValue("@userId", userId);
                query.Parameters.AddWithValue("@user_guid", userguid);
                query.Parameters.AddWithValue("@actionId", (int)action);
                query.Parameters.AddWithValue("@actionName", actionName);
                query.Parameters.AddWithValue("@eventDate", eventDate);
                query.Parameters.AddWithValue("@companyName", companyname);
                query.Parameters.AddWithValue("@fullName", userfullname);
                query.Parameters.AddWithValue("@comments", comments);
                query.Parameters.AddWithValue("@pc_guid", pcguid);
                query.Parameters.AddWithValue("@es_guid", esguid);
                query.Parameters.AddWithValue("@sd_guid", SD_GUID);
                // Padding keeps the serial in the nine-character form used for lookups.
                query.Parameters.AddWithValue("@serialNumber", loggerSerial.PadLeft(9, '0'));
                query.Parameters.AddWithValue("@sessionNo", sessionNumber);
                if (query.ExecuteNonQuery() == 1)
                {
                    success = true;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                dbConnectionSessionFile.Close();
                dbConnection.Close();
            }
            return success;
        }




        #endregion

        #region Export user database
        /// <summary>
        /// Creates an encrypted export file (only if the path does not exist) holding the selected
        /// users and, when any settings group is chosen, one SoftwareExportData row plus admin
        /// addresses; audits the export. atleastOneUser and atelastOnSoftware say which parts must
        /// succeed, and reason receives the failure text.
        /// </summary>
        public bool CreateUsersExportDatabase(string databasefullfilepath, Dictionary<string, User> usersDictionary, bool companySelected, bool autoLogOutSelected, bool defaultDownloadSelected, bool emailSettingsSelected, bool atleastOneUser, bool atelastOnSoftware, ref string reason)
        {
            SqlCeConnection thisConn = null;
            string usersExportConnectionString = userExportConnectionPart1 + databasefullfilepath + userExportConnectionPart2;
            thisConn = new SqlCeConnection(usersExportConnectionString);

            bool operationsuccessful = false;
            int usersExported = 0;
            int noOfUsersSelected = 0;
            int countSoftwareSettings = 0;
            string usersExportText = "";
            string softwareExportText = "";


            // An existing file is never overwritten; the method then exports nothing and returns
            // false.
            if (!File.Exists(thisConn.Database))
            {
                // create main database
                int debugline = 0;
                // Progress marker: 0 means the export file could not be created, which the outer
                // handler reports as a permission problem.
                int debugcreatenew = 0;
                try
                {
                    String line = "";
                    SqlCeEngine en = new SqlCeEngine(usersExportConnectionString);
                    en.CreateDatabase();
                    debugcreatenew = 1;
                    // The export schema comes from the CreateUserExportV2 resource, split on GO
                    // like the other scripts.
                    String[] servicesqlarray = Resources.CreateUserExportV2.Split(new string[] { "GO" }, StringSplitOptions.None);
                    debugcreatenew = 2;
                    SqlCeCommand sqlCMD = new SqlCeCommand("", thisConn);
                    #region Database
                    // Opened nowhere in this method but closed in the finally below.
                    SqlCeConnection thisConnectionMain = new SqlCeConnection(connectionString);
                    debugcreatenew = 3;
                    try
                    {

                        thisConn.Open();
                        debugcreatenew = 4;
                        foreach (string sqlstatement in servicesqlarray)
                        {
                            if (sqlstatement.Length > 5)
                            {
                                debugline++;
                                line = sqlstatement;
                                sqlCMD.CommandText = sqlstatement;
                                sqlCMD.ExecuteNonQuery();
                            }
                        }

                        debugline = 991;
                        line = sqlCMD.CommandText;
                        // Settings to export are read from the in-memory global settings, not from
                        // the database.
                        MainSoftwareSettings thisMainSoftware = globalClass.MainSoftwareSettings;

                        if (usersDictionary.Count > 0)
                        {
                            foreach (KeyValuePair<string, User> pair in usersDictionary)
                            {
                                // Only users marked as selected are exported; noOfUsersSelected is
                                // the target the export count is checked against.
                                if (pair.Value.UserIsSelected == true)
                                {
                                    noOfUsersSelected++;
                                    // The export row carries the source installation's PC and ES
                                    // GUIDs and name, which the import later records in its audit.
                                    sqlCMD = new SqlCeCommand("INSERT INTO UserExportData (userId,  PC_GUID, ES_GUID, installationName, USER_GUID,username, firstName,surname, userType, userRights, active )VALUES(@userId, @PC_GUID, @ES_GUID, @installationName, @USER_GUID,@username, @firstName,@surname, @userType, @userRights, @active)  ", thisConn);
                                    sqlCMD.Parameters.AddWithValue("@userid", pair.Value.UserId);
                                    sqlCMD.Parameters.AddWithValue("@PC_GUID", thisMainSoftware.PC_GUID);
                                    sqlCMD.Parameters.AddWithValue("@ES_GUID", thisMainSoftware.ES_GUID);
                                    sqlCMD.Parameters.AddWithValue("@installationName", thisMainSoftware.InstallationName);
                                    sqlCMD.Parameters.AddWithValue("@USER_GUID", pair.Value.UserGUID);
                                    sqlCMD.Parameters.AddWithValue("@username", pair.Value.Username);
                                    sqlCMD.Parameters.AddWithValue("@firstName", pair.Value.FirstName);
                                    sqlCMD.Parameters.AddWithValue("@surname", pair.Value.Surname);
                                    sqlCMD.Parameters.AddWithValue("@userType", pair.Value.UserType);
                                    sqlCMD.Parameters.AddWithValue("@userRights", pair.Value.UserRights);
                                    sqlCMD.Parameters.AddWithValue("@active", pair.Value.Active);

                                    int rowsaffected = sqlCMD.ExecuteNonQuery();
                                    // Each successful insert adds 1; the total is checked against
                                    // the number selected.
                                    usersExported = usersExported + rowsaffected;
                                    // Only successfully written usernames appear in the audit
                                    // text, comma-separated.
                                    if (rowsaffected == 1)
                                    {
                                        if (usersExportText != "")
                                        {
                                            usersExportText += ", ";
                                        }
                                        usersExportText += pair.Value.Username;
                                    }
                                }
                            }
                        }
                        // A fresh command collects the parameters for the optional groups before
                        // its final text is set.
                        sqlCMD = new SqlCeCommand("", thisConn);
                        // The SoftwareExportData row is written only when at least one settings
                        // group is chosen; otherwise countSoftwareSettings stays 0.
                        if (companySelected || autoLogOutSelected || defaultDownloadSelected || emailSettingsSelected)
                        {
                            string updateSQL = "";
                            string updateValues = "";
                            if (companySelected)
                            {
                                updateSQL += ", companyNameSelected, companyName ";
                                updateValues += ", @companyNameSelected, @companyName ";
                                sqlCMD.Parameters.AddWithValue("@companyNameSelected", true);
                                sqlCMD.Parameters.AddWithValue("@companyName", thisMainSoftware.CompanyName);
                                if (softwareExportText != "")
                                {
                                    softwareExportText += "\n";
                                }
                                softwareExportText = softwareExportText + "Company Name:" + thisMainSoftware.CompanyName;
                            }

                            if (autoLogOutSelected)
                            {
                                // The password interval travels with the auto-logout group; there
                                // is no separate choice for it.
                                updateSQL += ", autoLogOutSelected, autoLogoutTime , passwordInterval";
                                updateValues += ", @autoLogOutSelected, @autoLogoutTime, @passwordInterval ";
                                sqlCMD.Parameters.AddWithValue("@autoLogOutSelected", true);
                                sqlCMD.Parameters.AddWithValue("@autoLogoutTime", thisMainSoftware.AutoLogout);
                                sqlCMD.Parameters.AddWithValue("@passwordInterval", thisMainSoftware.PasswordInterval);
                                if (softwareExportText != "")
                                {
                                    softwareExportText += "\n";
                                }
                                softwareExportText = softwareExportText + "Password Life:" + thisMainSoftware.PasswordInterval;
                                softwareExportText = softwareExportText + "\nAuto  logout time:" + thisMainSoftware.AutoLogout;
                            }
                            if (defaultDownloadSelected)
                            {
                                updateSQL += ", defaultDownloadSelected, defaultDownloadDataLocation , defaultExportDataLocation";
                                updateValues += ", @defaultDownloadSelected, @defaultDownloadDataLocation, @defaultExportDataLocation ";
                                sqlCMD.Parameters.AddWithValue("@defaultDownloadSelected", true);
                                sqlCMD.Parameters.AddWithValue("@defaultDownloadDataLocation", thisMainSoftware.DefaultDownloadedDataLocation);
                                sqlCMD.Parameters.AddWithValue("@defaultExportDataLocation", thisMainSoftware.DefaultExportDataLocation);
                                if (softwareExportText != "")
                                {
                                    softwareExportText += "\n";
                                }
                                softwareExportText = softwareExportText + "Default Download Directory:" + thisMainSoftware.DefaultDownloadedDataLocation;
                                softwareExportText = softwareExportText + "\nDefault Export Directory:" + thisMainSoftware.DefaultExportDataLocation;
                            }
                            if (emailSettingsSelected)
                            {
                                //email settings
                                SMTPAdminSettings smtpSettings = GetSmtpSettings();
                                // GetSmtpSettings returns null while no admin addresses are
                                // stored, and then no email columns are exported.
                                if (smtpSettings != null)
                                {
                                    // The SMTP password column is not in the list, so the export
                                    // never carries it; the import writes an empty password for
                                    // the same reason.
                                    updateSQL += ", emailSettingsSelected, emailSettingsId , outgoingSMTPServer, outGoingSMTPPortNumber, username, fromAddress, enableSecureConnection ";
                                    updateValues += ", @emailSettingsSelected, @emailSettingsId, @outgoingSMTPServer, @outGoingSMTPPortNumber, @username, @fromAddress, @enableSecureConnection ";
                                    sqlCMD.Parameters.AddWithValue("@emailSettingsSelected", true);
                                    sqlCMD.Parameters.AddWithValue("@emailSettingsId", smtpSettings.EmailSettingsId);
                                    sqlCMD.Parameters.AddWithValue("@outgoingSMTPServer", smtpSettings.SMTPMailServerName);
                                    sqlCMD.Parameters.AddWithValue("@outGoingSMTPPortNumber", smtpSettings.SMTPOutgoingServerPort);
                                    sqlCMD.Parameters.AddWithValue("@username", smtpSettings.SMTPUsername);
                                    sqlCMD.Parameters.AddWithValue("@fromAddress", smtpSettings.SMTPFromEmail);
                                    sqlCMD.Parameters.AddWithValue("@enableSecureConnection", smtpSettings.EnabledSSLConnection);
                                    if (softwareExportText != "")
                                    {
                                        softwareExportText += "\n";
                                    }
                                    softwareExportText = softwareExportText + "Outgoing mail server name:" + smtpSettings.SMTPMailServerName;
                                    softwareExportText = softwareExportText + "\nOutgoing mail server port:" + smtpSettings.SMTPOutgoingServerPort;
                                    softwareExportText = softwareExportText + "\nSMTP Username:" + smtpSettings.SMTPUsername;
                                    softwareExportText = softwareExportText + "\nFrom address:" + smtpSettings.SMTPFromEmail;
                                    softwareExportText = softwareExportText + "\nEnable secure connection:" + smtpSettings.EnabledSSLConnection;
                                }


                                // The address parameter is added once to the shared command and
                                // its value is changed per address.
                                sqlCMD.Parameters.AddWithValue("@emailAddress", "");
                                // The null check in the loop condition stops the loop when there
                                // are no SMTP settings.
                                for (int i = 0; smtpSettings != null && i < smtpSettings.SMPTPTo.Count; i++)
                                {
                                    // The shared command temporarily runs the address insert; its
                                    // text is replaced afterwards for the settings row.
                                    sqlCMD.CommandText = "INSERT INTO AdminEmails (emailAddress) VALUES( @emailAddress)";
                                    sqlCMD.Parameters["@emailAddress"].Value = smtpSettings.SMPTPTo[i];
                                    if (sqlCMD.ExecuteNonQuery() == 1)
                                    {
                                        if (i == 0)
                                        {
                                            softwareExportText = softwareExportText + "\nSend To: " + smtpSettings.SMPTPTo[i];
                                        }
                                        else
                                        {
                                            softwareExportText = softwareExportText + "\n" + smtpSettings.SMPTPTo[i];
                                        }

                                    }
                                }
                            }
                            // The optional columns and values were collected in the same order
                            // above, so the two lists stay aligned.
                            sqlCMD.CommandText = "INSERT INTO SoftwareExportData (PC_GUID, ES_GUID, installationName, databaseVersionNumber " + updateSQL + ") VALUES(@PC_GUID, @ES_GUID, @installationName, @databaseVersionNumber " + updateValues + ")";
                            sqlCMD.Parameters.AddWithValue("@PC_GUID", thisMainSoftware.PC_GUID);
                            sqlCMD.Parameters.AddWithValue("@ES_GUID", thisMainSoftware.ES_GUID);
                            sqlCMD.Parameters.AddWithValue("@installationName", thisMainSoftware.InstallationName);
                            // The database version is stored so the import can tell which tables
                            // the file contains.
                            sqlCMD.Parameters.AddWithValue("@databaseVersionNumber", thisMainSoftware.DatabaseVersion);
                            // Normally 1; it stays 0 when no group was selected or the insert
                            // failed.
                            countSoftwareSettings = sqlCMD.ExecuteNonQuery();
                        }

                        bool atleastOneSoftwareValues = false;
                        // Software success is only evaluated when the caller requires it.
                        if (atelastOnSoftware)
                        {
                            if (countSoftwareSettings > 0)
                            {
                                atleastOneSoftwareValues = true;

                            }
                        }

                        // When users are required, at least one must be exported and the count
                        // must equal the selection: e.g. 3 selected and 3 written gives true, 2
                        // written gives false; when not required the check always passes.
                        bool copyuSerSuccess = (!atleastOneUser || usersExported != 0) && (!atleastOneUser || usersExported == noOfUsersSelected);

                        // Any required part failing leaves operationsuccessful false and sets a
                        // reason.
                        if (((atleastOneSoftwareValues == false) && atelastOnSoftware) || copyuSerSuccess == false)
                        {
                            reason = "Software settings failed to export. ";
                        }
                        else
                        {
                            operationsuccessful = true;
                            if (atleastOneUser)
                            {
                                // Audit entries are written only for the parts the caller
                                // required.
                                AddSoftwareAudit(globalClass.LoggedInUser.UserId, Actions.UsersExported, usersExportText + "\nExported File:" + databasefullfilepath);
                            }
                            if (atleastOneSoftwareValues)
                            {
                                AddSoftwareAudit(globalClass.LoggedInUser.UserId, Actions.SettingsExported, softwareExportText + "\nExported File:" + databasefullfilepath);
                            }
                        }
                    }
                    catch (IOException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Both connections are closed whatever happened; inner exceptions are
                        // swallowed and leave the result false.
                        thisConn.Close();
                        thisConnectionMain.Close();
                    }
                    #endregion
                }

                catch (IOException)
                {
                    // Reports an I/O failure during file creation with the stage marker; the
                    // result stays false.
                    MessageBox.Show("IOEXDB" + currentdbversion + "#4002#CC" + debugline);
                }
                catch (Exception)
                {

                    // 0 means the file could not be created at all, reported as a write-permission
                    // problem.
                    if (debugcreatenew == 0)
                    {
                        operationsuccessful = false;
                        MessageBox.Show("An error occured creating the export file, please check your write permissions in save location. EXDB" + currentdbversion + "#4003#CC" + debugline);
                    }
                    else
                    {
                        MessageBox.Show("EXDB" + currentdbversion + "#4003#CC" + debugline);
                    }
                }
                finally
                {
                    thisConn.Close();
                }
            }
            // Runs whether or not the file was created, releasing the file handle.
            try // close connection in the case file already exists
            {
                thisConn.Close();
                thisConn.Dispose(); // try to release the file connection or they are recurring open connection errors

            }
            catch
            { }
            // These checks run on every path, so an existing file with both parts required
            // produces both reasons, since nothing was exported.
            if (atelastOnSoftware && countSoftwareSettings == 0)
            {
                reason = "Software settings failed to export. ";
            }
            // The user reason is appended to any software reason already set.
            if ((atleastOneUser && usersExported == 0) || (atleastOneUser && usersExported != noOfUsersSelected))
            {
                reason = reason + "Users failed to export.";
            }

            // true only when the population block reached its success branch.
            return operationsuccessful;
        }

        /// <summary>
        /// Reads an export file back into an ImportUsersAndSettingsModel: all exported users, the
        /// settings groups that were selected, and SMTP settings with admin addresses when email
        /// was exported. Errors are swallowed, so the model may be only partly filled.
        /// </summary>
        public ImportUsersAndSettingsModel UsersAndSettingsFromDbFile(string databasefullfilepath)
        {
            SqlCeConnection thisConn = null;
            string usersExportConnectionString = userExportConnectionPart1 + databasefullfilepath + userExportConnectionPart2;
            thisConn = new SqlCeConnection(usersExportConnectionString);

            ImportUsersAndSettingsModel importUsersAndSettings = new ImportUsersAndSettingsModel();

            Dictionary<string, User> userDictionaryExports = new Dictionary<string, User>();
            List<string> adminEmails = new List<string>();

            // Column order matters because the User constructor below reads by position.
            SqlCeCommand query = new SqlCeCommand("SELECT userId,username, firstName, surname, userRights,userType,USER_GUID,  PC_GUID, ES_GUID, installationName, active   FROM userExportData ", thisConn);
            try
            {
                thisConn.Open();
                SqlCeDataReader reader = query.ExecuteReader();
                while (reader.Read())
                {
                    // Imported users carry their source installation GUIDs and name, and all four
                    // trailing flags set to true.
                    User user = new User(reader.GetInt32(0), reader.GetString(1), reader.GetString(2), reader.GetString(3), "", reader.GetInt32(4), reader.GetInt16(5), reader.GetGuid(6), reader.GetGuid(7), reader.GetGuid(8), reader.GetString(9),
                        reader.GetBoolean(10), true, true, true, true);
                    // Keyed by USER_GUID text, the same key format as the local user dictionaries.
                    userDictionaryExports.Add(user.UserGUID.ToString(), user);
                }
                reader.Close();

                importUsersAndSettings.ImportedUsersDictionary = userDictionaryExports;

                // The export file's own version decides below whether its adminEmails table is
                // read.
                query.CommandText = "SELECT  usersExportDatabaseVersionNumber  FROM UsersExportDatabaseVersion WHERE usersExportDatabaseVersionId = 1";
                int databaseVersionNumber = 0;
                // A missing version row returns null, leaving version 0, so admin addresses are
                // not read.
                if (query.ExecuteScalar() != null)
                {
                    databaseVersionNumber = Convert.ToInt32(query.ExecuteScalar());
                }

                // Constant columns fill positions the export does not store (id 0, empty logo and
                // save location), so the ordinals match the MainSoftwareSettings constructor
                // below.
                query.CommandText = "SELECT   CAST(0 AS int) as softwareSettingsId,companyNameSelected,companyName,'' as companyLogo,  installationName,'' as saveFileLocation, defaultDownloadSelected, defaultDownloadDataLocation, defaultExportDataLocation,autologoutSelected,autoLogoutTime, passwordInterval,databaseVersionNumber, PC_GUID,ES_GUID, emailSettingsSelected,emailSettingsId,outGoingSMTPServer,outGoingSMTPPortNumber,username, password,fromAddress,enableSecureConnection FROM SoftwareExportData WHERE softwareRowId =1 ";

                bool companyNameSelected = false;
                string companyName = "";
                bool autoLogOutSelected = false;
                int autoLogoutTime = 0;
                int passwordInterval = 0;
                bool defaultDownloadSelected = false;
                string defaultDownloadDataLocation = "";
                string defaultExportDataLocation = "";
                bool emailSettingsSelected = false;

                int emailSettingsId = 0;
                string outgoingSMTPServer = "";
                int outGoingSMTPPortNumber = 0;
                string username = "";
                string password = "";
                string fromAddress = "";
                bool enableSecureConnection = false;

                reader = query.ExecuteReader();
                if (reader.Read())
                {
                    // Each group's selected flag decides whether its values are read; values of
                    // unselected groups keep their defaults.
                    companyNameSelected = reader.GetBoolean(1);
                    if (companyNameSelected)
                    {
                        if (!reader.IsDBNull(2))
                        {
                            companyName = reader.GetString(2);
                        }
                    }
                    // Download and export locations belong to the same group.
                    defaultDownloadSelected = reader.GetBoolean(6);
                    if (defaultDownloadSelected)
                    {
                        if (!reader.IsDBNull(7))
                        {
                            defaultDownloadDataLocation = reader.GetString(7);
                        }
                        if (!reader.IsDBNull(8))
                        {
                            defaultExportDataLocation = reader.GetString(8);
                        }
                    }
                    autoLogOutSelected = reader.GetBoolean(9);
                    if (autoLogOutSelected)
                    {
                        if (!reader.IsDBNull(10))
                        {
                            autoLogoutTime = reader.GetInt32(10);
                        }
                        if (!reader.IsDBNull(11))
                        {
                            passwordInterval = reader.GetInt32(11);
                        }
                    }
                    // Email values are read only when the export says email settings were chosen.
                    emailSettingsSelected = reader.GetBoolean(15);
                    if (emailSettingsSelected)
                    {
                        if (!reader.IsDBNull(16))
                        {
                            emailSettingsId = reader.GetInt32(16);
                        }
                        if (!reader.IsDBNull(17))
                        {
                            outgoingSMTPServer = reader.GetString(17);
                        }
                        if (!reader.IsDBNull(18))
                        {
                            outGoingSMTPPortNumber = reader.GetInt32(18);
                        }
                        if (!reader.IsDBNull(19))
                        {
                            username = reader.GetString(19);
                        }
                        if (!reader.IsDBNull(20))
                        {
                            // The export never writes a password, so this column is normally NULL
                            // and the password stays empty.
                            password = reader.GetString(20);
                        }
                        if (!reader.IsDBNull(21))
                        {
                            fromAddress = reader.GetString(21);
                        }
                        if (!reader.IsDBNull(22))
                        {
                            enableSecureConnection = reader.GetBoolean(22);
                        }
                    }


                    // The default password is left empty, and the GUIDs are those of the exporting
                    // installation.
                    MainSoftwareSettings softwareSettings = new MainSoftwareSettings(reader.GetInt32(0), companyName, reader.GetString(3), reader.GetString(4), reader.GetString(5), defaultDownloadDataLocation, defaultExportDataLocation, passwordInterval, autoLogoutTime, "", reader.GetInt32(12), reader.GetGuid(13), reader.GetGuid(14));

                    importUsersAndSettings.AutoLogoutSelected = autoLogOutSelected;
                    importUsersAndSettings.CompanyNameSelected = companyNameSelected;
                    importUsersAndSettings.DefaultDownloadSelected = defaultDownloadSelected;
                    importUsersAndSettings.EmailSettingsSelected = emailSettingsSelected;
                    importUsersAndSettings.ImportedSoftwareSettings = softwareSettings;

                }

                reader.Close();
                // Email settings are only assembled when that group was exported; otherwise
                // ImportedEmailSettings is left as the model's default.
                if (emailSettingsSelected)
                {
                    // Only export files with a version above 1 are read for admin addresses; older
                    // ones give an empty list.
                    if (databaseVersionNumber > 1)
                    {
                        //adminEmails
                        query.CommandText = "SELECT emailAddress FROM adminEmails";
                        reader = query.ExecuteReader();
                        while (reader.Read())
                        {
                            adminEmails.Add(reader.GetString(0));
                        }
                        reader.Close();
                    }
                    // The password comes from the export, which does not carry it, so it is
                    // normally empty.
                    SMTPAdminSettings smtpSettings = new SMTPAdminSettings(emailSettingsId, adminEmails, outgoingSMTPServer, outGoingSMTPPortNumber, username, password, fromAddress, enableSecureConnection);

                    importUsersAndSettings.ImportedEmailSettings = smtpSettings;

                }
                reader.Dispose();
            }
            catch
            { }
            finally
            {
                // The connection and command are released whether or not reading succeeded.
                thisConn.Close();
                query.Dispose();
            }

            return importUsersAndSettings;
        }

        /// <summary>
        /// Applies a confirmed import in one transaction: inserts the chosen users, updates the
        /// chosen SoftwareSettings columns, upserts EmailSettings row 1 and replaces the admin
        /// addresses; the finally commits and audits when no error was flagged, otherwise rolls
        /// back. Returns true only after a commit.
        /// </summary>
        public bool ImportUsersAndSettings(ImportUsersAndSettingsModel importUsersAndSettings)
        {
            bool success = false;
            SqlCeConnection dbConnection = new SqlCeConnection(connectionString);
            SqlCeTransaction dbTransaction = null;
            int totalAffected = 0;
            bool errorexists = false;
            string securityDetails = "";
            string usersImportAudit = "";
            bool emailSettings = false;

            List<User> auditUsers = new List<User>();

            Guid firstPCGUID = Guid.Empty;
            Guid firstESGUID = Guid.Empty;

            try
            {
                dbConnection.Open();

                dbTransaction = dbConnection.BeginTransaction();
                // Imported users get an empty password and a reset date of now, so they do not log
                // in with a hash from the other installation.
                SqlCeCommand query = new SqlCeCommand("INSERT INTO Users (USER_GUID, username, firstname, surname, userType, active,userRights, password, passwordLastResetDate) VALUES (@USER_GUID, @username, @firstname, @surname, @userType, @active,@userRights, '', GETDATE())", dbConnection, dbTransaction);

                // Parameters are created once with placeholder values and only their values are
                // changed per user.
                query.Parameters.AddWithValue("@USER_GUID", Guid.Empty);
                query.Parameters.AddWithValue("@username", "");
                query.Parameters.AddWithValue("@firstname", "");
                query.Parameters.AddWithValue("@surname", "");
                query.Parameters.AddWithValue("@userType", 0);
                query.Parameters.AddWithValue("@active", false);
                query.Parameters.AddWithValue("@userRights", 0);
                // Only users in FinalConfirmedImportUsers are inserted.
                foreach (KeyValuePair<string, User> pair in importUsersAndSettings.FinalConfirmedImportUsers)
                {
                    query.Parameters["@USER_GUID"].Value = pair.Value.UserGUID;
                    query.Parameters["@username"].Value = pair.Value.Username;
                    query.Parameters["@firstname"].Value = pair.Value.FirstName;
                    query.Parameters["@surname"].Value = pair.Value.Surname;
                    query.Parameters["@userType"].Value = pair.Value.UserType;
                    query.Parameters["@active"].Value = pair.Value.Active;
                    query.Parameters["@userRights"].Value = pair.Value.UserRights;

                    firstPCGUID = pair.Value.PCGUID;
                    firstESGUID = pair.Value.ESGUID;

                    // A constraint violation throws into the catch, which flags an error and rolls
                    // back the whole import.
                    int rowsaffected = query.ExecuteNonQuery();
                    totalAffected = totalAffected + rowsaffected;
                    if (rowsaffected == 1)
                    {
                        if (usersImportAudit != "")
                        {
                            usersImportAudit += ",";
                        }
                        usersImportAudit += pair.Value.Username;
                        auditUsers.Add(pair.Value);
                    }
                }
                // All users must be inserted; e.g. 5 confirmed and 4 written rolls everything
                // back.
                if (!(totalAffected == importUsersAndSettings.FinalConfirmedImportUsers.Count))
                {
                    errorexists = true;
                }

                if (!errorexists)
                {
                    // Settings are only applied when at least one group was chosen for import.
                    if (importUsersAndSettings.AtLeastOneSoftwareSettingSelected)
                    {
                        string updateSQL = "";

                        // The SET list and its parameters are collected on this command before its
                        // text is set.
                        query = new SqlCeCommand("", dbConnection, dbTransaction);

                        // The source installation's GUIDs are recorded on the settings-import
                        // audit entry.
                        firstPCGUID = importUsersAndSettings.ImportedSoftwareSettings.PC_GUID;
                        firstESGUID = importUsersAndSettings.ImportedSoftwareSettings.ES_GUID;

                        // Each chosen group adds its assignments, separated by commas, e.g.
                        // "companyName = @companyName , defaultDownloadDataLocation = ..." when
                        // company and download are chosen.
                        if (importUsersAndSettings.CompanyNameSelected)
                        {
                            if (updateSQL != "")
                            {
                                updateSQL += ", ";
                            }
                            updateSQL += "  companyName =  @companyName ";
                            query.Parameters.AddWithValue("@companyName", importUsersAndSettings.ImportedSoftwareSettings.CompanyName);
                            if (securityDetails != "")
                            {
                                securityDetails += "\n";
                            }
                            securityDetails = securityDetails + "Company Name:" + importUsersAndSettings.ImportedSoftwareSettings.CompanyName;
                        }

                        if (importUsersAndSettings.AutoLogoutSelected)
                        {
                            if (updateSQL != "")
                            {
                                updateSQL += ", ";
                            }
                            updateSQL += "  autoLogoutTime = @autoLogoutTime , passwordInterval = @passwordInterval ";
                            query.Parameters.AddWithValue("@autoLogoutTime", importUsersAndSettings.ImportedSoftwareSettings.AutoLogout);
                            query.Parameters.AddWithValue("@passwordInterval", importUsersAndSettings.ImportedSoftwareSettings.PasswordInterval);
                            if (securityDetails != "")
                            {
                                securityDetails += "\n";
                            }
                            securityDetails = securityDetails + "Password Life:" + importUsersAndSettings.ImportedSoftwareSettings.PasswordInterval;
                            securityDetails = securityDetails + "\nAuto  logout time:" + importUsersAndSettings.ImportedSoftwareSettings.AutoLogout;
                        }

                        if (importUsersAndSettings.DefaultDownloadSelected)
                        {
                            if (updateSQL != "")
                            {
                                updateSQL += ", ";
                            }
                            updateSQL += " defaultDownloadDataLocation =  @defaultDownloadDataLocation, defaultExportDataLocation = @defaultExportDataLocation ";
                            query.Parameters.AddWithValue("@defaultDownloadDataLocation", importUsersAndSettings.ImportedSoftwareSettings.DefaultDownloadedDataLocation);
                            query.Parameters.AddWithValue("@defaultExportDataLocation", importUsersAndSettings.ImportedSoftwareSettings.DefaultExportDataLocation);
                            if (securityDetails != "")
                            {
                                securityDetails += "\n";
                            }
                            securityDetails = securityDetails + "Default Download Directory:" + importUsersAndSettings.ImportedSoftwareSettings.DefaultDownloadedDataLocation;
                            securityDetails = securityDetails + "\nDefault Export Directory:" + importUsersAndSettings.ImportedSoftwareSettings.DefaultExportDataLocation;
                        }
                        // When only email settings were chosen, the SET list is empty and
                        // SoftwareSettings is left unchanged.
                        if (updateSQL != "")
                        {
                            query.CommandText = "UPDATE SoftwareSettings SET  " + updateSQL + " WHERE softwareSettingsId = 1";
                            if (query.ExecuteNonQuery() == 1)
                            {
                                // emailSettings records that some settings were imported; it
                                // decides whether the settings audit is written and the globals
                                // are reloaded.
                                emailSettings = true;
                            }
                            else
                            {
                                errorexists = true;
                            }
                        }
                        // Email settings are skipped if the SoftwareSettings update failed.
                        if (!errorexists)
                        {
                            if (importUsersAndSettings.EmailSettingsSelected)
                            {
                                if (importUsersAndSettings.ImportedEmailSettings != null)
                                {
                                    // The update clears the stored SMTP password because the
                                    // export does not carry one.
                                    updateSQL = " outgoingSMTPServer = @outgoingSMTPServer, outGoingSMTPPortNumber =  @outGoingSMTPPortNumber, username =  @username, fromAddress = @fromAddress, enableSecureConnection =  @enableSecureConnection, password  = '' ";
                                    string columnNames = ",  outgoingSMTPServer, outGoingSMTPPortNumber, username, fromAddress, enableSecureConnection ";
                                    string columnValues = ",  @outgoingSMTPServer, @outGoingSMTPPortNumber, @username, @fromAddress, @enableSecureConnection ";

                                    query = new SqlCeCommand("SELECT count(emailSettingsId) FROM EmailSettings WHERE emailSettingsId = 1", dbConnection, dbTransaction);
                                    // Row 1 is inserted when missing, otherwise updated, matching
                                    // the id the other methods use.
                                    if (Convert.ToInt32(query.ExecuteScalar()) == 0)
                                    {
                                        // The insert lists no password, so that column keeps its
                                        // default.
                                        query = new SqlCeCommand("INSERT INTO EmailSettings (emailSettingsId  " + columnNames + ") VALUES(1 " + columnValues + ")", dbConnection, dbTransaction);
                                    }
                                    else
                                    {
                                        query = new SqlCeCommand("UPDATE EmailSettings SET " + updateSQL + " WHERE emailSettingsId = 1 ", dbConnection, dbTransaction);
                                    }
                                    query.Parameters.AddWithValue("@outgoingSMTPServer", importUsersAndSettings.ImportedEmailSettings.SMTPMailServerName);
                                    query.Parameters.AddWithValue("@outGoingSMTPPortNumber", importUsersAndSettings.ImportedEmailSettings.SMTPOutgoingServerPort);
                                    query.Parameters.AddWithValue("@username", importUsersAndSettings.ImportedEmailSettings.SMTPUsername);
                                    query.Parameters.AddWithValue("@fromAddress", importUsersAndSettings.ImportedEmailSettings.SMTPFromEmail);
                                    query.Parameters.AddWithValue("@enableSecureConnection", importUsersAndSettings.ImportedEmailSettings.EnabledSSLConnection);
                                    if (securityDetails != "")
                                    {
                                        securityDetails += "\n";
                                    }
                                    securityDetails = securityDetails + "Outgoing mail server name:" + importUsersAndSettings.ImportedEmailSettings.SMTPMailServerName;
                                    securityDetails = securityDetails + "\nOutgoing mail server port:" + importUsersAndSettings.ImportedEmailSettings.SMTPOutgoingServerPort;
                                    securityDetails = securityDetails + "\nSMTP Username:" + importUsersAndSettings.ImportedEmailSettings.SMTPUsername;
                                    securityDetails = securityDetails + "\nFrom address:" + importUsersAndSettings.ImportedEmailSettings.SMTPFromEmail;
                                    securityDetails = securityDetails + "\nEnable secure connection:" + importUsersAndSettings.ImportedEmailSettings.EnabledSSLConnection.ToString();
                                    

                                    // Exactly one row written counts as success; anything else
                                    // flags an error and rolls back the import.
                                    if (query.ExecuteNonQuery() == 1)
                                    {
                                        emailSettings = true;
                                        bool sendTOEMail = false;
                                        // The admin addresses are replaced rather than merged.
                                        query = new SqlCeCommand("DELETE AdminEmails ", dbConnection, dbTransaction);
                                        query.ExecuteNonQuery();
                                        // The parameter is added to the command that ran the
                                        // delete; its text alternates between the existence check
                                        // and the insert, both sharing this parameter.
                                        query.Parameters.AddWithValue("@emailAddress", "");
                                        for (int i = 0; i < importUsersAndSettings.ImportedEmailSettings.SMPTPTo.Count; i++)
                                        {
                                            query.CommandText = "SELECT count(*) FROM AdminEmails WHERE emailAddress = @emailAddress";
                                            query.Parameters["@emailAddress"].Value = importUsersAndSettings.ImportedEmailSettings.SMPTPTo[i];
                                            // Duplicates in the imported list are stored once,
                                            // e.g. ["a", "b", "a"] stores a and b.
                                            if (Convert.ToInt32(query.ExecuteScalar()) == 0)
                                            {
                                                query.CommandText = "INSERT INTO AdminEmails (emailAddress) Values (@emailAddress) ";
                                                int rowsaffected = query.ExecuteNonQuery();
                                                if (rowsaffected == 1)
                                                {
                                                    if (!sendTOEMail)
                                                    {
                                                        securityDetails = securityDetails + "\nSend mail to: " + importUsersAndSettings.ImportedEmailSettings.SMPTPTo[i];
                                                        sendTOEMail = true;
                                                    }
                                                    else
                                                    {
                                                        securityDetails = securityDetails + "\n" + importUsersAndSettings.ImportedEmailSettings.SMPTPTo[i];
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        errorexists = true;
                                        emailSettings = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception flags an error so the finally rolls back.
                errorexists = true;
            }
            finally
            {
                // The finally decides between commit and rollback, so it runs on both the normal
                // and the exception path.
                if (!errorexists)
                {
                    // Committed before any audit; the audits use their own connections and cannot
                    // undo the import.
                    dbTransaction.Commit();

                    // The settings audit and global reload happen only when some settings were
                    // imported.
                    if (emailSettings)
                    {
                        AddSoftwareAudit(globalClass.LoggedInUser.UserId, Actions.SettingsImported, securityDetails + "\nImported From:" + importUsersAndSettings.ImportedSoftwareSettings.InstallationName, firstPCGUID, firstESGUID);
                        // The running program's cached settings are refreshed so imported values
                        // take effect at once.
                        DBDataFunctions thisDBFunction = new DBDataFunctions();
                        globalClass.MainSoftwareSettings = thisDBFunction.GetSoftwareSettings();
                        if (importUsersAndSettings.EmailSettingsSelected)
                        {
                            // SMTP settings are reloaded only when email settings were part of the
                            // import.
                            globalClass.SMTPSettings = thisDBFunction.GetSmtpSettings();
                        }
                    }
                    // One audit entry per inserted user.
                    foreach (User user in auditUsers)
                    {

                        string comments = "";
                        if (user.IsAdministrator(user))
                        {
                            comments = "Administrator rights:Yes";
                        }
                        else
                        {
                            comments = "Administrator rights:No\n";
                            comments = comments + "Initialise logger:" + (user.CanInitialiseLogger(user) ? "Yes" : "No");
                            comments = comments + "\nSet stop/download restrictions:" + (user.CanSetStopDownloadRestrictions(user) ? "Yes" : "No");
                            comments = comments + "\nStop & download logger:" + (user.CanStopDownloadLogger(user) ? "Yes" : "No");
                            comments = comments + "\nAdd/edit comments:" + (user.CanAddEditComments(user) ? "Yes" : "No");
                            comments = comments + "\nExport data:" + (user.CanExportData(user) ? "Yes" : "No");
                            comments = comments + "\nApprove/un-approve data:" + (user.CanApproveUnaproveData(user) ? "Yes" : "No");
                            comments = comments + "\nView/export Software audit:" + (user.CanViewExportAudit(user) ? "Yes" : "No");
                        }
                        // Each entry names the installation the user was exported from.
                        comments = comments + "\nImported from:" + user.InstallationName;
                        // The user's own source GUIDs are passed instead of the local ones, using
                        // the five-argument overload.
                        AddSoftwareAudit(globalClass.LoggedInUser.UserId, Actions.UserImported, "Username: " + user.Username + "\nFirst name:" + user.FirstName + "\nSurname:" + user.Surname + "\n" + comments, user.PCGUID, user.ESGUID);
                    }
                    success = true;
                }
                else if (dbTransaction != null)
                {
                    // The null check covers failures before the transaction began, such as opening
                    // the connection.
                    dbTransaction.Rollback();
                }
                dbConnection.Close();
            }
            return success;
        }



        #endregion
    }
}
