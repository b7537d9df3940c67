/*
 * Shows the rows of an audit table from a password-protected SQL Server Compact file in a WPF
 * grid, lets the user filter them, and exports the filtered rows to a PDF built with iTextSharp. A
 * one-second timer waits until the application properties hold the file path and audit kind. Then
 * populateData reads the rows once into auditData, builds outputTable with readable action names,
 * and collects each column's distinct values. refreshData turns the selected values (the f_ lists)
 * into a DataView RowFilter and binds the grid. Checkbox popups edit those selections, and
 * export_click writes the PDF, records the export through addToAudit and reloads. Most user
 * actions call updateLocking, which rewrites a timestamp file beside the executable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Data;
using System.Data.SqlServerCe;
using iTextSharp;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Diagnostics;

namespace AuditViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Polls once a second until the startup arguments are present. Each tick stops it, and it
        /// is only restarted while those arguments are missing.
        /// </summary>
        DispatcherTimer m_loadTimer = null;
        /// <summary>
        /// Path of the audit database file. It comes from application property 0 and is also passed
        /// to addToAudit.
        /// </summary>
        private string m_dataPath = "";
        /// <summary>
        /// Audit kind from application property 1. "software" selects the SoftwareAudit table and
        /// the filter columns. Any other value opens SessionAudit, but only the exact value
        /// "session" sets the session title, the serial and session numbers, and the copy into the
        /// session file.
        /// </summary>
        private string m_dataTitle = "";

        // detailedAudit - holds toggle data for audiit details (ture/false)
        private DataTable auditData = new DataTable();
        /// <summary>
        /// When true, outputTable also gets the GUID columns (and SD_GUID for software audits).
        /// adv_click flips it and rebuilds the table.
        /// </summary>
        private bool detailedAudit = false;
        /// <summary>
        /// Rebuilt on every populateData with columns that depend on detailedAudit and m_dataTitle.
        /// refreshData binds its DefaultView.
        /// </summary>
        private DataTable outputTable = new DataTable();

        // Variables for filtering
        private List<string> userNames = new List<string>();
        /// <summary>
        /// The distinct lists are filled in the order values first appear in auditData, newest row
        /// first. A value's index in its list is the number carried in its checkbox name, so the
        /// popup and the check handlers must walk the same list in the same order.
        /// </summary>
        private List<string> actions = new List<string>();
        private List<string> dates = new List<string>();
        private List<string> serialNos = new List<string>();

        /// <summary>
        /// The f_ lists hold the values currently ticked. They are filled with every value only on
        /// a first-time populateData, and otherwise survive reloads. refreshData ORs the values in
        /// each list into the RowFilter.
        /// </summary>
        private List<string> f_userNames = new List<string>();
        private List<string> f_actions = new List<string>();
        /// <summary>
        /// Holds one DateTime per selected day, not a text date. refreshData widens each one to
        /// that whole day.
        /// </summary>
        private List<DateTime> f_dates = new List<DateTime>();
        private List<string> f_serialNos = new List<string>();

        /// <summary>
        /// Maps each day's text key (the part of the DateTime text before the first space) to the
        /// DateTime of the first row seen on that day. The popup and the check handlers use it to
        /// turn a listed day back into the DateTime kept in f_dates. It is written only on
        /// first-time loads.
        /// </summary>
        private Dictionary<string, DateTime> dateToDate = new Dictionary<string, DateTime>();
        /// <summary>
        /// Static values taken from the last session row processed. They are used in the session
        /// export file name and in the audit entry for the export.
        /// </summary>
        private static string serialNo = "";
        private static string sessionNo = "";
        /// <summary>
        /// While false, rows whose stored action is "logger initialised cal" (in any case) are left
        /// out of the table and the filter lists.
        /// </summary>
        private bool CALVersion = false;

        /// <summary>
        /// Name of the column whose filter popup was opened last: "User", "Action", "Date_Time" or
        /// "Serial_Number". c_Checked and c_Unchecked read it to pick the list the checkbox index
        /// refers to.
        /// </summary>
        private string filter = "";

        // Text output
        private DataView dataOut = new DataView();

        /// <summary>
        /// Registry.GetValue takes the full key path including the root hive name, so keyName joins
        /// the two. GetPCGUID reads the PC_GUID value under it.
        /// </summary>
        private const string userRoot = "HKEY_LOCAL_MACHINE";
        private const string subkey = "Software\\Lansano Electronics\\SytaVan 21CFR\\Settings";
        private const string keyName = userRoot + "\\" + subkey;

        /// <summary>
        /// The constructor does not load any data. Loading waits for the timer, which gives the
        /// startup code time to fill Application.Current.Properties.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Load the data into the page
            m_loadTimer = new DispatcherTimer();
            m_loadTimer.Tick += new EventHandler(m_loadTimer_Tick);
            // TimeSpan(days, hours, minutes, seconds, milliseconds) gives a one-second interval.
            m_loadTimer.Interval = new TimeSpan(0, 0, 0, 1, 0);
            m_loadTimer.Start();
            
            // The runtime calls this handler only when it cannot find an assembly by normal
            // probing. Referenced libraries such as SQL Server Compact or iTextSharp can then come
            // from the executable's embedded resources.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        /// <summary>
        /// Builds the resource name from the requested assembly's simple name. A request for
        /// "itextsharp, Version=..., Culture=neutral" becomes
        /// "AuditViewer.Resources.itextsharp.dll". Returning null tells the runtime the lookup
        /// failed, and that happens after a message box whenever no such resource is embedded.
        /// </summary>
        System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            //Loading an embedded DLL file - converts the embedded data into a dll and uses it

            string resourceName = "AuditViewer.Resources." + new System.Reflection.AssemblyName(args.Name).Name + ".dll";
            System.Reflection.Assembly assembly = null;
            using (System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream != null)
                {
                    // The buffer is sized to the whole resource stream and filled with one Read
                    // call, then loaded from memory.
                    byte[] assemblyData = new byte[stream.Length];
                    stream.Read(assemblyData, 0, assemblyData.Length);
                    assembly = System.Reflection.Assembly.Load(assemblyData);
                }
                else
                {
                    System.Windows.MessageBox.Show("Failed to load embedded assembly: " + resourceName);
                }
            }
            return assembly;
        }

        /// <summary>
        /// Loads the page data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_loadTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so another tick cannot start a second load while this one runs.
            m_loadTimer.Stop();

            // Get the arguements
            try
            {
                // Application.Properties is keyed by the integers 0 and 1 here. A missing key
                // yields null, and ToString then throws, which sends control to the retry below.
                m_dataPath = Application.Current.Properties[0].ToString();
                m_dataTitle = Application.Current.Properties[1].ToString();
            }
            catch 
            {
                // Restarting the timer tries again one second later, until the arguments appear.
                m_loadTimer.Start();
                return;
            }
            // Populate the datatable
            populateData(true);
        }

        /// <summary>
        /// Overwrites gropen.cfr in the executable's folder with the current UTC time as
        /// "yyyy-MM-dd HH:mm:ss", so the file records the most recent activity in this window. It
        /// returns false on any file error; none of the callers shown check the result.
        /// </summary>
        public static bool updateLocking()
        {
            try
            {
                // The false argument replaces any earlier contents instead of appending.
                TextWriter tw = new StreamWriter(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\gropen.cfr", false);
                tw.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.UtcNow));
                tw.Close();
                tw.Dispose();

            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the gropen.cfr timestamp file. It returns false if the delete throws, for
        /// example when the folder cannot be written.
        /// </summary>
        public static bool killLocking()
        {
            try
            {
                File.Delete(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\gropen.cfr");
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Populates the data table as per the detailtype
        /// </summary>
        /// <param name="firsttime"></param>
        /// <param name="export"></param>
        private void populateData(bool firsttime = false, bool export = false)
        {
            // The grid is hidden while the table is rebuilt; refreshData makes it visible again.
            dataTable.Visibility = Visibility.Collapsed;
            updateLocking();
            // The distinct lists are rebuilt on every call so the popups match the current rows.
            // Clearing serialNos only when it is non-empty leaves the same result as clearing it
            // every time.
            userNames = new List<string>();
            actions = new List<string>();
            dates = new List<string>();
            if (serialNos.Count > 0) { serialNos = new List<string>(); }
            // Only a first-time load resets the selections, so toggling the view keeps whatever
            // the user has unticked.
            if (firsttime)
            {
                f_userNames = new List<string>();
                f_actions = new List<string>();
                f_dates = new List<DateTime>();
                if (f_serialNos.Count > 0) { f_serialNos = new List<string>(); }
            }
            string settingTable = "";
            SqlCeConnection dbCon =null;

            // The audit kind picks the table, the heading and the database password. Any title
            // other than "software" is treated as a session audit file.
            if (m_dataTitle == "software") { title.Text = "Software Audit"; settingTable = "SoftwareAudit"; dbCon = new SqlCeConnection("Data Source=" + m_dataPath + ";Password=MAIN_DB_PASSWORD;"); }
            else { title.Text = "Session Audit"; settingTable = "SessionAudit"; dbCon = new SqlCeConnection("Data Source=" + m_dataPath + ";Password=SESSION_DB_PASSWORD;"); }

            dataGrid.Visibility = Visibility.Visible;
            // A file that cannot be opened is fatal: the error text is shown and the application
            // shuts down.
            try { dbCon.Open(); }
            catch (Exception err)
            {
                dbCon.Dispose();
                MessageBox.Show("Error loading audit data, please try again, the raw error follows:" + Environment.NewLine + Environment.NewLine + err.Message);
                Application.Current.Shutdown();
                return;
            }

            // Rows are cached, so the database is read only while auditData is empty: on the first
            // load, after export_click clears it, or every time if the table has no rows. View
            // toggles reuse the cached rows.
            if (auditData.Rows.Count == 0)
            {
                auditData = new DataTable("AuditData");
                // DESC order puts the newest event first. That order fixes the order of every
                // distinct list, and so the popup entries and checkbox indexes.
                SqlCeDataAdapter selCmd = new SqlCeDataAdapter("SELECT actionId, userFullName, USER_GUID, action, eventDateTime, serial, sessionNo, SD_GUID, comments, PC_GUID, ES_GUID from " + settingTable + " order by eventdatetime DESC", dbCon);
                selCmd.Fill(auditData);
                selCmd.Dispose();
            }

            // Get table output
            outputTable = new DataTable();
            {
                // The detailed layout adds USER_GUID, PC_GUID and ES_GUID, plus SD_GUID for
                // software audits. The standard layout keeps only user, action, time, comments
                // and, for software, serial and session.
                if (detailedAudit)
                {
                    // Link Columns up
                    outputTable.Columns.Add("User");
                    outputTable.Columns.Add("USER_GUID");
                    outputTable.Columns.Add("Action");
                    outputTable.Columns.Add("Date_Time", typeof(DateTime));
                    if (m_dataTitle == "software") 
                    { 
                        outputTable.Columns.Add("Serial_Number"); 
                        outputTable.Columns.Add("Session");
                        outputTable.Columns.Add("SD_GUID");
                    }
                    outputTable.Columns.Add("Comments");
                    outputTable.Columns.Add("PC_GUID");
                    outputTable.Columns.Add("ES_GUID");
                }
                else
                {
                    outputTable.Columns.Add("User");
                    outputTable.Columns.Add("Action");
                    outputTable.Columns.Add("Date_Time", typeof(DateTime));
                    if (m_dataTitle == "software") { outputTable.Columns.Add("Serial_Number"); outputTable.Columns.Add("Session"); }
                    outputTable.Columns.Add("Comments");
                }

                // Each cached row is copied into the output table while its user, action, day and
                // serial are collected into the distinct lists.
                foreach (DataRow dr in auditData.Rows)
                {
                    if (!CALVersion)
                    {
                        // Skipping here, before Rows.Add, keeps these rows out of both the table
                        // and the filter lists.
                        if (dr["Action"].ToString().ToLower() == "logger initialised cal") 
                        { 
                            continue; 
                        }
                    }

                    // Rows.Add() with no arguments appends an empty row, and the fields are filled
                    // in afterwards.
                    DataRow newDr = outputTable.Rows.Add();
                    if (detailedAudit)
                    {
                        newDr["User"] = dr["userFullName"];
                        bool foundD = false;
                        // Blank names are shown but not collected, so they get no checkbox. The
                        // duplicate test ignores case and keeps the first spelling seen; for
                        // example "Smith" and "SMITH" give one entry, "Smith".
                        if (dr["userFullName"].ToString() != "")
                        {
                            foreach (string str in userNames) { if (str.ToLower() == dr["userFullName"].ToString().ToLower()) { foundD = true; break; } }
                            if (!foundD)
                            {
                                userNames.Add(dr["userFullName"].ToString());
                                // On a first-time load every collected value also goes into its
                                // selection list, so the grid starts with everything ticked.
                                if (firsttime) { f_userNames.Add(dr["userFullName"].ToString()); }
                            }
                        }
                        newDr["USER_GUID"] = dr["USER_GUID"];
                        // Stored action codes are matched exactly, case included, and turned into
                        // display text. The Action filter and the exported PDF both use this
                        // display text.
                        switch (dr["Action"].ToString())
                        {
                            case "SoftwareInstallation": newDr["Action"] = "Software Installed"; break;
                            case "UserCreated": newDr["Action"] = "User Created"; break;
                            case "UserEdited": newDr["Action"] = "User Edited"; break;
                            case "UserLogsIn": newDr["Action"] = "User Logged In"; break;
                            case "UserLogsOut": newDr["Action"] = "User Logged Out"; break;
                            case "FailedLogIn": newDr["Action"] = "Failed Log In"; break;
                            case "UserPasswordChanged": newDr["Action"] = "Users Password Changed"; break;
                            case "UserPasswordCreated": newDr["Action"] = "Users Password Created"; break;
                            case "SoftwareSettingsChanged": newDr["Action"] = "Software Settings Changed"; break;
                            case "UsersPasswordReset": newDr["Action"] = "Users Password Reset"; break;
                            case "SytaVanSecureDatabaseMovedLocation": newDr["Action"] = "Database Moved Location"; break;
                            case "LoggerIsInitialised": newDr["Action"] = "Logger Initialised"; break;
                            case "LoggerIsStopped": newDr["Action"] = "Logger Stopped"; break;
                            case "DataIsDownloaded": newDr["Action"] = "Data Downloaded"; break;
                            case "CommentsAreAddedOrEdited": newDr["Action"] = "Comment Added/Edited"; break;
                            // One stored code covers approving and un-approving, and the comment
                            // decides which: a comment containing "un-approve" in any case, such
                            // as "UN-APPROVED after review", shows as "Data Un-Approved"; any
                            // other comment shows as "Data Approved".
                            case "DataIsApprovedOrUnaproved": if (dr["Comments"].ToString().ToLower().Contains("un-approve")) { newDr["Action"] = "Data Un-Approved"; } else { newDr["Action"] = "Data Approved"; } break;
                            case "DataIsExported": newDr["Action"] = "Data Exported"; break;
                            // Codes not listed above are shown as stored.
                            default:
                                if (!CALVersion)
                                {
                                    if (dr["Action"].ToString().ToLower() != "logger initialised cal")
                                    {
                                        newDr["Action"] = dr["Action"].ToString();
                                    }
                                }
                                else
                                {
                                    newDr["Action"] = dr["Action"].ToString();
                                }
                                break;
                        }
                        foundD = false;
                        // Actions are collected by their display text, so each readable name gets
                        // a single filter entry.
                        foreach (string str in actions) { if (str.ToLower() == newDr["Action"].ToString().ToLower()) { foundD = true; break; } }
                        if (!foundD)
                        {
                            actions.Add(newDr["Action"].ToString());
                            if (firsttime) { f_actions.Add(newDr["Action"].ToString()); }
                        }
                        newDr["Date_Time"] = dr["eventDateTime"];
                        foundD = false;
                        // The day key is the text before the first space in the DateTime's string,
                        // which is the culture's short date. Every row on the same day gives the
                        // same key, whatever its time.
                        string[] tempsplit = newDr["Date_Time"].ToString().Split(' ');
                        foreach (string dt in dates) { if (dt == tempsplit[0]) { foundD = true; break; } }
                        if (!foundD)
                        {
                            dates.Add(tempsplit[0]);
                            if (firsttime)
                            {
                                // Only the first row seen on a day is stored, and with DESC order
                                // that is that day's latest event. refreshData widens it to the
                                // whole day, so its time of day does not matter.
                                f_dates.Add((DateTime)newDr["Date_Time"]);
                                dateToDate[tempsplit[0]] = (DateTime)newDr["Date_Time"];
                            }
                        }
                        // Serial and session columns exist only in the software layout. Serials
                        // are collected like user names: blanks skipped, duplicates ignored
                        // regardless of case.
                        if (m_dataTitle == "software")
                        {
                            newDr["Serial_Number"] = dr["serial"];
                            if (dr["serial"].ToString() != "")
                            {
                                foundD = false;
                                foreach (string str in serialNos) { if (str.ToLower() == dr["serial"].ToString().ToLower()) { foundD = true; break; } }
                                if (!foundD) { serialNos.Add(dr["serial"].ToString()); if (firsttime) { f_serialNos.Add(dr["serial"].ToString()); } }
                            }

                            newDr["Session"] = dr["sessionNo"];
                            newDr["SD_GUID"] = dr["SD_GUID"];
                        }
                        newDr["Comments"] = dr["Comments"];
                        newDr["PC_GUID"] = dr["PC_GUID"];
                        newDr["ES_GUID"] = dr["ES_GUID"];
                    }
  
                    else
                    {
                        // The standard layout fills the same lists in the same way as the detailed
                        // branch above; only the GUID columns are left out.
                        newDr["User"] = dr["userFullName"];
                        bool foundD = false;
                        if (dr["userFullName"].ToString() != "")
                        {
                            foreach (string str in userNames) { if (str.ToLower() == dr["userFullName"].ToString().ToLower()) { foundD = true; break; } }
                            if (!foundD)
                            {
                                userNames.Add(dr["userFullName"].ToString());
                                if (firsttime) { f_userNames.Add(dr["userFullName"].ToString()); }
                            }
                        }
                        switch (dr["Action"].ToString())
                        {
                            case "SoftwareInstallation": newDr["Action"] = "Software Installed"; break;
                            case "UserCreated": newDr["Action"] = "User Created"; break;
                            case "UserEdited": newDr["Action"] = "User Edited"; break;
                            case "UserLogsIn": newDr["Action"] = "User Logged In"; break;
                            case "UserLogsOut": newDr["Action"] = "User Logged Out"; break;
                            case "FailedLogIn": newDr["Action"] = "Failed Log In"; break;
                            case "UserPasswordChanged": newDr["Action"] = "Users Password Changed"; break;
                            case "UserPasswordCreated": newDr["Action"] = "Users Password Created"; break;
                            case "SoftwareSettingsChanged": newDr["Action"] = "Software Settings Changed"; break;
                            case "UsersPasswordReset": newDr["Action"] = "Users Password Reset"; break;
                            case "SytaVanSecureDatabaseMovedLocation": newDr["Action"] = "Database Moved Location"; break;
                            case "LoggerIsInitialised": newDr["Action"] = "Logger Initialised"; break;
                            case "LoggerIsStopped": newDr["Action"] = "Logger Stopped"; break;
                            case "DataIsDownloaded": newDr["Action"] = "Data Downloaded"; break;
                            case "CommentsAreAddedOrEdited": newDr["Action"] = "Comment Added/Edited"; break;
                            case "DataIsApprovedOrUnaproved": if (dr["Comments"].ToString().ToLower().Contains("un-approve")) { newDr["Action"] = "Data Un-Approved"; } else { newDr["Action"] = "Data Approved"; } break;
                            case "DataIsExported": newDr["Action"] = "Data Exported"; break;
                            default:
                                if (!CALVersion)
                                {
                                    if (dr["Action"].ToString().ToLower() != "logger initialised cal")
                                    {
                                        newDr["Action"] = dr["Action"].ToString();
                                    }
                                }
                                else
                                {
                                    newDr["Action"] = dr["Action"].ToString();
                                }
                                break;
                        }
                        foundD = false;
                        foreach (string str in actions) { if (str.ToLower() == newDr["Action"].ToString().ToLower()) { foundD = true; break; } }
                        if (!foundD)
                        {
                            actions.Add(newDr["Action"].ToString());
                            if (firsttime) { f_actions.Add(newDr["Action"].ToString()); }
                        }
                        newDr["Date_Time"] = dr["eventDateTime"];
                        foundD = false;
                        string[] tempsplit = newDr["Date_Time"].ToString().Split(' ');
                        foreach (string dt in dates) { if (dt == tempsplit[0]) { foundD = true; break; } }
                        if (!foundD)
                        {
                            dates.Add(tempsplit[0]);
                            if (firsttime)
                            {
                                f_dates.Add((DateTime)newDr["Date_Time"]);
                                dateToDate[tempsplit[0]] = (DateTime)newDr["Date_Time"];
                            }
                        }
                        if (m_dataTitle == "software")
                        {
                            newDr["Serial_Number"] = dr["serial"];
                            if (dr["serial"].ToString() != "")
                            {
                                foundD = false;
                                foreach (string str in serialNos) { if (str.ToLower() == dr["serial"].ToString().ToLower()) { foundD = true; break; } }
                                if (!foundD) { serialNos.Add(dr["serial"].ToString()); if (firsttime) { f_serialNos.Add(dr["serial"].ToString()); } }
                            }
                            newDr["Session"] = dr["sessionNo"];
                        }
                        newDr["Comments"] = dr["Comments"];
                    }
                    // In a session file every row overwrites these values, so the heading and the
                    // export file name end up with the last row processed (the oldest) that has a
                    // serial. sessionNo is taken even when the serial is null.
                    if (m_dataTitle == "session")
                    {
                        sessionNo = dr["sessionNo"].ToString();
                        if (!(dr["serial"] is DBNull))
                        {
                            serialNo = dr["serial"].ToString();
                            title.Text = "Session Audit - " + dr["serial"].ToString() + " - " + dr["sessionNo"].ToString();
                        }
                    }
                    // Marks the new row as unchanged so the view does not treat it as a pending
                    // insert.
                    newDr.AcceptChanges();
                }
            }
            dbCon.Close();
            dbCon.Dispose();

            // Passes the export request on, so a reload started by export_click continues straight
            // into the PDF export.
            refreshData(export);
        }

        /// <summary>
        /// Runs once for each column the grid generates from the bound DataView. Every column is
        /// made read-only. In a software audit the User, Action, Date_Time and Serial_Number
        /// headers get a filter button; session audits only get the date format.
        /// </summary>
        private void dataTable_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            e.Column.IsReadOnly = true;
            if (m_dataTitle == "software")
            {
                if (e.Column.Header.ToString() == "Date_Time" || e.Column.Header.ToString() == "User" || e.Column.Header.ToString() == "Action" || e.Column.Header.ToString() == "Serial_Number")
                {
                    // The original column name is kept before the header text changes to
                    // "Date/Time". The button needs the name that b_Click and refreshData compare
                    // against.
                    string colName = e.Column.Header.ToString();
                    if (e.Column.Header.ToString() == "Date_Time")
                    {
                        e.Column.Header = "Date/Time";
                        e.Column.CanUserSort = true;
                        e.Column.IsReadOnly = true;
                        // Date and time patterns come from the user's regional settings in the
                        // registry. When a value is absent, the given ISO-style default is used.
                        String dateFormat = (string)Registry.GetValue("HKEY_CURRENT_USER\\Control Panel\\International", "sShortDate", "yyyy-MM-dd");
                        String timeFormat = (string)Registry.GetValue("HKEY_CURRENT_USER\\Control Panel\\International", "sTimeFormat", "HH:mm:ss");
                        (e.Column as DataGridTextColumn).Binding.StringFormat = dateFormat + " " + timeFormat;
                    }

                    Grid gd_head = new Grid();
                    gd_head.HorizontalAlignment = HorizontalAlignment.Stretch;

                    ColumnDefinition cd_0 = new ColumnDefinition();
                    // Star widths of 80 and 20 give the header text four fifths of the header
                    // width and the filter button one fifth.
                    cd_0.Width = new GridLength(80, GridUnitType.Star);
                    gd_head.ColumnDefinitions.Add(cd_0);
                    ColumnDefinition cd_1 = new ColumnDefinition();
                    cd_1.Width = new GridLength(20, GridUnitType.Star);
                    gd_head.ColumnDefinitions.Add(cd_1);

                    TextBlock txt_head = new TextBlock();
                    txt_head.Text = e.Column.Header.ToString();
                    Grid.SetRow(txt_head, 0);
                    Grid.SetColumn(txt_head, 0);
                    gd_head.Children.Add(txt_head);


                    System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                    img.Source = new BitmapImage(new Uri(@"/Images/filter.png", UriKind.Relative));
                    img.Width = 12;
                    img.Height = 12;

                    Button b = new Button();
                    b.Content = img;
                    // The button's Name carries the column name to b_Click. All four column names
                    // are valid WPF element names.
                    b.Name = colName;
                    b.Click += new RoutedEventHandler(b_Click);
                    b.Background = Brushes.Transparent;
                    b.BorderBrush = Brushes.Transparent;
                    b.OverridesDefaultStyle = true;
                    // FindResource throws if no "ButtonStyle" resource can be found from this
                    // window.
                    b.Style = (Style)FindResource("ButtonStyle");
                    Thickness th = new Thickness();
                    th.Top = 0;
                    th.Bottom = 0;
                    th.Left = 0;
                    th.Right = 0;
                    b.BorderThickness = th;
                    Grid.SetRow(b, 0);
                    Grid.SetColumn(b, 1);
                    gd_head.Children.Add(b);

                    e.Column.Header = gd_head;
                }
            }
            else { if (e.Column.Header.ToString() == "Date_Time") { e.Column.Header = "Date/Time"; e.Column.CanUserSort = true; e.Column.IsReadOnly = true; String dateFormat = (string)Registry.GetValue("HKEY_CURRENT_USER\\Control Panel\\International", "sShortDate", "yyyy-MM-dd"); String timeFormat = (string)Registry.GetValue("HKEY_CURRENT_USER\\Control Panel\\International", "sTimeFormat", "HH:mm:ss"); (e.Column as DataGridTextColumn).Binding.StringFormat = dateFormat + " " + timeFormat; } }
        }

        /// <summary>
        /// Builds a new popup under the clicked header button each time: two links to tick or
        /// untick all, then a list of checkboxes, one per value in the column's distinct list,
        /// ticked when the value is in the matching f_ list. StaysOpen = false closes it when the
        /// user clicks elsewhere.
        /// </summary>
        private void b_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender; 
            filter = b.Name;

            Popup p = new Popup();
            p.Name = "popup_filter";
            p.PlacementTarget = (Button)sender;
            p.StaysOpen = false;
            p.Width = 200;
            p.Height = 150;
            Border bd = new Border();
            bd.Background = Brushes.White;
            bd.BorderBrush = Brushes.Black;
            bd.BorderThickness = new Thickness(1.0);

            WrapPanel wp = new WrapPanel();

            TextBlock sat = new TextBlock();
            sat.Text = "Select All";
            sat.Margin = new Thickness(3, 0, 0, 0);
            sat.Foreground = Brushes.Blue;
            sat.Cursor = Cursors.Hand;
            sat.MouseDown += new MouseButtonEventHandler(sat_MouseDown);
            wp.Children.Add(sat);
            TextBlock desat = new TextBlock();
            desat.Text = "De-Select All";
            desat.Foreground = Brushes.Blue;
            desat.Cursor = Cursors.Hand;
            desat.MouseDown += new MouseButtonEventHandler(desat_MouseDown);
            desat.Margin = new Thickness(20, 0, 0, 0);
            wp.Children.Add(desat);
            ListBox lb = new ListBox();
            lb.Name = "popup_options";
            lb.Height = 130;
            lb.Width = 200;
            lb.BorderBrush = Brushes.Transparent;

            // Starting at -1 makes the first value's checkbox "filter_0".
            int iCount = -1;
            if (filter == "User")
            {
                foreach (string s in userNames)
                {
                    // Empty values get no checkbox but still advance the counter, as the handlers'
                    // counter does, so each checkbox's index is its value's place in the list.
                    iCount++;
                    if (s != "")
                    {
                        WrapPanel wps = new WrapPanel();
                        CheckBox cb = new CheckBox();
                        cb.Name = "filter_" + iCount.ToString();
                        bool foundD = false;
                        // A checkbox starts ticked when its value is in the selection list,
                        // compared without regard to case.
                        foreach (string str in f_userNames) { if (str.ToLower() == s.ToLower()) { foundD = true; break; } }
                        // IsChecked is set before the Checked and Unchecked handlers are attached,
                        // so building the popup does not change the filter or refresh the grid.
                        if (foundD) { cb.IsChecked = true; } else { cb.IsChecked = false; }
                        cb.Checked += new RoutedEventHandler(c_Checked);
                        cb.Unchecked += new RoutedEventHandler(c_Unchecked);
                        wps.Children.Add(cb);
                        TextBlock txt = new TextBlock();
                        txt.Margin = new Thickness(3, 0, 0, 0);
                        if (s == "") { txt.Text = "(Blank)"; } else { txt.Text = s; }
                        wps.Children.Add(txt);

                        lb.Items.Add(wps);
                    }
                }

            }
            else if (filter == "Action")
            {
                foreach (string s in actions)
                {
                    iCount++;
                    if (s != "")
                    {
                        WrapPanel wps = new WrapPanel();
                        CheckBox cb = new CheckBox();
                        cb.Name = "filter_" + iCount.ToString();
                        bool foundD = false;
                        foreach (string str in f_actions) { if (str.ToLower() == s.ToLower()) { foundD = true; break; } }
                        if (foundD) { cb.IsChecked = true; } else { cb.IsChecked = false; }
                        cb.Checked += new RoutedEventHandler(c_Checked);
                        cb.Unchecked += new RoutedEventHandler(c_Unchecked);
                        wps.Children.Add(cb);
                        TextBlock txt = new TextBlock();
                        txt.Margin = new Thickness(3, 0, 0, 0);
                        if (s == "") { txt.Text = "(Blank)"; } else { txt.Text = s; }
                        wps.Children.Add(txt);
                        lb.Items.Add(wps);
                    }
                }
            }
            else if (filter == "Date_Time")
            {
                foreach (string s in dates)
                {
                    iCount++;
                    if (s != "")
                    {
                        WrapPanel wps = new WrapPanel();
                        CheckBox cb = new CheckBox();
                        cb.Name = "filter_" + iCount.ToString();
                        bool foundD = false;
                        // Days are compared as DateTime values. Both sides come from the same
                        // stored row value, so an exact match is enough.
                        foreach (DateTime dt in f_dates) { if (dt == dateToDate[s]) { foundD = true; break; } }
                        if (foundD) { cb.IsChecked = true; } else { cb.IsChecked = false; }
                        cb.Checked += new RoutedEventHandler(c_Checked);
                        cb.Unchecked += new RoutedEventHandler(c_Unchecked);
                        wps.Children.Add(cb);
                        TextBlock txt = new TextBlock();
                        txt.Margin = new Thickness(3, 0, 0, 0);
                        if (s == "") { txt.Text = "(Blank)"; } else { txt.Text = s; }
                        wps.Children.Add(txt);

                        lb.Items.Add(wps);
                    }
                }
            }
            else if (filter == "Serial_Number")
            {
                foreach (string s in serialNos)
                {
                    iCount++;
                    if (s != "")
                    {
                        WrapPanel wps = new WrapPanel();
                        CheckBox cb = new CheckBox();
                        cb.Name = "filter_" + iCount.ToString();
                        bool foundD = false;
                        foreach (string str in f_serialNos) { if (str.ToLower() == s.ToLower()) { foundD = true; break; } }
                        if (foundD) { cb.IsChecked = true; } else { cb.IsChecked = false; }
                        cb.Checked += new RoutedEventHandler(c_Checked);
                        cb.Unchecked += new RoutedEventHandler(c_Unchecked);
                        wps.Children.Add(cb);
                        TextBlock txt = new TextBlock();
                        txt.Margin = new Thickness(3, 0, 0, 0);
                        if (s == "") { txt.Text = "(Blank)"; } else { txt.Text = s; }
                        wps.Children.Add(txt);

                        lb.Items.Add(wps);
                    }
                }
            }

            // The ListBox goes into the same WrapPanel as the two links, and sat_MouseDown and
            // desat_MouseDown find it there as a sibling of the link that was clicked.
            wp.Children.Add(lb);

            bd.Child = wp;


            p.Child = bd;
            p.IsOpen = true;
        }

        /// <summary>
        /// Walks the children of the link's parent panel. Casts that fail, such as the links
        /// themselves or the text labels, are caught and skipped. Every CheckBox inside the ListBox
        /// is ticked, and each box whose state changes raises c_Checked, which adds its value and
        /// refreshes the grid.
        /// </summary>
        void sat_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = (TextBlock)sender;
            WrapPanel parent = tb.Parent as WrapPanel;

            foreach (var child in parent.Children)
            {
                try 
                {
                    ListBox lb = (ListBox)child;

                    foreach (var item in lb.Items)
                    {
                        try
                        {
                            WrapPanel wp = (WrapPanel)item;
                            foreach (var checkbox in wp.Children)
                            {
                                try
                                {
                                    CheckBox cb = (CheckBox)checkbox;
                                    cb.IsChecked = true;
                                }
                                catch { }
                            }
                        }
                        catch { }
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Works like sat_MouseDown but unticks each checkbox. Every box that changes raises
        /// c_Unchecked, so after the last one an empty selection for that column hides all rows
        /// that have a value there.
        /// </summary>
        void desat_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = (TextBlock)sender;
            WrapPanel parent = tb.Parent as WrapPanel;

            foreach (var child in parent.Children)
            {
                try
                {
                    ListBox lb = (ListBox)child;

                    foreach (var item in lb.Items)
                    {
                        try
                        {
                            WrapPanel wp = (WrapPanel)item;
                            foreach (var checkbox in wp.Children)
                            {
                                try
                                {
                                    CheckBox cb = (CheckBox)checkbox;
                                    cb.IsChecked = false;
                                }
                                catch { }
                            }
                        }
                        catch { }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Reads the index back from the checkbox name; "filter_3", for example, gives 3. It then
        /// walks the list for the current column to its fourth entry and removes that value from
        /// the selection list. List.Remove drops the first equal value and does nothing if the
        /// value is absent.
        /// </summary>
        void c_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            int cb_id = Convert.ToInt32(cb.Name.Replace("filter_", ""));
            int iCount = -1;
            if (filter == "User")
            {
                foreach (string s in userNames)
                {
                    iCount++;
                    if (iCount == cb_id)
                    {
                        f_userNames.Remove(s);
                        break;
                    }
                }
            }
            else if (filter == "Action")
            {
                foreach (string s in actions)
                {
                    iCount++;
                    if (iCount == cb_id)
                    {
                        f_actions.Remove(s);
                        break;
                    }
                }
            }
            else if (filter == "Date_Time")
            {
                foreach (string s in dates)
                {
                    iCount++;
                    if (iCount == cb_id)
                    {
                        // The day key is turned back into the DateTime stored in f_dates, so the
                        // same instance is removed.
                        f_dates.Remove(dateToDate[s]);
                        break;
                    }
                }
            }
            else if (filter == "Serial_Number")
            {
                foreach (string s in serialNos)
                {
                    iCount++;
                    if (iCount == cb_id)
                    {
                        f_serialNos.Remove(s);
                        break;
                    }
                }
            }

            refreshData();
        }

        /// <summary>
        /// Mirror of c_Unchecked: the value at the checkbox's index in the current column's list is
        /// added to its selection list, and the grid refreshes.
        /// </summary>
        void c_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            int cb_id = Convert.ToInt32(cb.Name.Replace("filter_", ""));
            int iCount = -1;
            if (filter == "User")
            {
                foreach (string s in userNames)
                {
                    iCount++;
                    if (iCount == cb_id)
                    {
                        f_userNames.Add(s);
                        break;
                    }
                }
            }
            else if (filter == "Action")
            {
                foreach (string s in actions)
                {
                    iCount++;
                    if (iCount == cb_id)
                    {
                        f_actions.Add(s);
                        break;
                    }
                }
            }
            else if (filter == "Date_Time")
            {
                foreach (string s in dates)
                {
                    iCount++;
                    if (iCount == cb_id)
                    {
                        f_dates.Add(dateToDate[s]);
                        break;
                    }
                }
            }
            else if (filter == "Serial_Number")
            {
                foreach (string s in serialNos)
                {
                    iCount++;
                    if (iCount == cb_id)
                    {
                        f_serialNos.Add(s);
                        break;
                    }
                }
            }



            refreshData();
        }

        /// <summary>
        /// Binds outputTable's DefaultView to the grid. For software audits it first sets a
        /// RowFilter: values within a column are ORed, and the four columns are ANDed. A column
        /// with nothing ticked becomes "IS NULL", which hides every row that has a value in it.
        /// User and serial clauses also keep rows whose field is null.
        /// </summary>
        private void refreshData(bool export = false)
        {
            updateLocking();

            dataOut = outputTable.DefaultView;

            if (m_dataTitle == "software")
            {
                string filterUsers = "";
                foreach (string s in f_userNames)
                {
                    if (filterUsers == "")
                    {
                        // Single quotes are doubled because a DataColumn expression string literal
                        // ends at a lone quote. For example, a value B'C becomes User = 'B''C'.
                        filterUsers = "User = '" + s.Replace("'", "''") + "'";
                    }
                    else
                    {
                        filterUsers = filterUsers + " or User = '" + s.Replace("'", "''") + "'";
                    }
                }
                string filterActions = "";
                foreach (string s in f_actions)
                {
                    if (filterActions == "")
                    {
                        filterActions = "Action = '" + s.Replace("'", "''") + "'";
                    }
                    else
                    {
                        filterActions = filterActions + " or Action = '" + s.Replace("'", "''") + "'";
                    }
                }
                string filterDates = "";
                foreach (DateTime dt in f_dates)
                {
                    // Each selected day becomes a range from 00:00:00 to 23:59:59 on that day,
                    // whatever time the stored DateTime has.
                    DateTime dt_start = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                    DateTime dt_end = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59);

                    if (filterDates == "")
                    {
                        // In a custom format string ":" stands for the culture's time separator,
                        // so a culture using "." would give "00.00.00". The Replace turns that
                        // back into "00:00:00" for the # date literal in the filter.
                        filterDates = "Date_Time >= #" + (dt_start.ToString("yyyy-MM-dd HH:mm:ss")).Replace(".", ":") + "# and Date_Time <= #" + (dt_end.ToString("yyyy-MM-dd HH:mm:ss")).Replace(".", ":") + "#";
                    }
                    else
                    {
                        // "and" binds more tightly than "or" in the filter syntax, so each day's
                        // start and end stay paired; the full list is put in parentheses below.
                        filterDates = filterDates + " or Date_Time >= #" + (dt_start.ToString("yyyy-MM-dd HH:mm:ss")).Replace(".", ":") + "# and Date_Time <= #" + (dt_end.ToString("yyyy-MM-dd HH:mm:ss")).Replace(".", ":") + "#"; ;
                    }
                }
                string filterSerials = "";
                foreach (string s in f_serialNos)
                {
                    if (filterSerials == "")
                    {
                        filterSerials = "Serial_Number = '" + s.Replace("'", "''") + "'";
                    }
                    else
                    {
                        filterSerials = filterSerials + " or Serial_Number = '" + s.Replace("'", "''") + "'";
                    }
                }

                string filterOverall = "";
                if (filterUsers != "")
                {
                    // Rows with no user stay visible whenever at least one user is ticked.
                    filterUsers = "(" + filterUsers + " OR User IS NULL)";
                    if (filterOverall == "")
                    {
                        filterOverall = filterUsers;
                    }
                    else
                    {
                        filterOverall = filterOverall + " and " + filterUsers;
                    }
                }
                else
                {
                    // With no user ticked, only rows whose User is null pass.
                    if (filterOverall == "") { filterOverall = "(User IS NULL)"; } else { filterOverall += " and (User IS NULL)"; }
                }
                if (filterActions != "")
                {
                    // Actions get no null allowance, so a row passes only if its action is one of
                    // the ticked ones.
                    filterActions = "(" + filterActions + ")";
                    if (filterOverall == "")
                    {
                        filterOverall = filterActions;
                    }
                    else
                    {
                        filterOverall = filterOverall + " and " + filterActions;
                    }
                }
                else
                {
                    if (filterOverall == "") { filterOverall = "(Action IS NULL)"; } else { filterOverall += " and (Action IS NULL)"; }
                }
                if (filterDates != "")
                {
                    filterDates = "(" + filterDates + ")";
                    if (filterOverall == "")
                    {
                        filterOverall = filterDates;
                    }
                    else
                    {
                        filterOverall = filterOverall + " and " + filterDates;
                    }
                }
                else
                {
                    if (filterOverall == "") { filterOverall = "(Date_Time IS NULL)"; } else { filterOverall += " and (Date_Time IS NULL)"; }
                }
                if (filterSerials != "")
                {
                    // As with users, rows without a serial stay visible whenever at least one
                    // serial is ticked.
                    filterSerials = "(" + filterSerials + " OR Serial_Number IS NULL)";
                    if (filterOverall == "")
                    {
                        filterOverall = filterSerials;
                    }
                    else
                    {
                        filterOverall = filterOverall + " and " + filterSerials;
                    }
                }
                else
                {
                    if (filterOverall == "") { filterOverall = "(Serial_Number IS NULL)"; } else { filterOverall += " and (Serial_Number IS NULL)"; }
                }

                // Setting RowFilter re-evaluates the view straight away, and an expression that
                // cannot be parsed throws here.
                dataOut.RowFilter = filterOverall;
            }

            dataTable.DataContext = dataOut;
            dataTable.ItemsSource = dataOut;

            dataTable.Visibility = Visibility.Visible;
            // True only when export_click asked for a full reload. The export then runs again
            // against the refreshed view.
            if (export)
            {
                export_click(null, null);
            }
        }

        // adv_click - handles the three buttons on the menu NOT the datarows
        private void adv_click(object sender, MouseButtonEventArgs e)
        {
            updateLocking();
            if (!detailedAudit) { 
                adv_view.Source = new BitmapImage(new Uri(@"/Images/advanced.png", UriKind.Relative));
                adv_text.Text = "Standard View";
                detailedAudit = true;
                populateData();
            }
            else 
            { 
                adv_view.Source = new BitmapImage(new Uri(@"/Images/standard.png", UriKind.Relative));
                adv_text.Text = "Advanced View";
                detailedAudit = false;
                populateData();
            }
        }

        /// <summary>
        /// When any selection list is shorter than its distinct list (a filter is in effect),
        /// ExportWin asks whether to export everything. Its answer is read from application
        /// property 3. "all" reloads with every value ticked and re-enters this method through
        /// refreshData. The counts are then equal, so the dialog is not shown a second time.
        /// </summary>
        private void export_click(object sender, MouseButtonEventArgs e)
        {
            updateLocking();
            // Test for date arrays of difference, if different then get the popup choice
            if (f_userNames.Count != userNames.Count || f_actions.Count != actions.Count || f_dates.Count != dates.Count || f_serialNos.Count != serialNos.Count) 
            {
                ExportWin ew = new ExportWin();
                ew.ShowDialog();
                if (ew.DialogResult == false) { return; }
                if (Application.Current.Properties[3].ToString() == "all") { populateData(true, true); return; }
            }
            bool go = false;
            // dataOut.Count counts only the rows that pass the current RowFilter.
            if (dataOut.Count > 0)
            {
                go = true;
            }
            else
            {
                MessageBox.Show("No data to export", "No Data", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                generatingPDF.Visibility = Visibility.Hidden;
                this.Cursor = Cursors.Arrow;
                return;
            }

            generatingPDF.Visibility = Visibility.Visible;
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = "Save SytaVan File";
            saveFileDialog.InitialDirectory = getExportLocation();
            saveFileDialog.RestoreDirectory = true;
            DateTime tdt = DateTime.Now;
            // The time stamp uses hyphens and zero padding so the file name contains no colons and
            // sorts in time order.
            string part_FileName = tdt.Year.ToString() + "-" + tdt.Month.ToString().PadLeft(2, '0') + "-" + tdt.Day.ToString().PadLeft(2, '0') + " " + tdt.Hour.ToString().PadLeft(2, '0') + "-" + tdt.Minute.ToString().PadLeft(2, '0') + "-" + tdt.Second.ToString().PadLeft(2, '0');
            if (m_dataTitle == "software")
            {
                saveFileDialog.FileName = "SytaVan 21CFR Software Audit " + part_FileName + ".pdf";
            }
            else
            {
                saveFileDialog.FileName = "SytaVan 21CFR Session Audit - " + serialNo + "-" + sessionNo + ".pdf";
            }

            saveFileDialog.DefaultExt = ".pdf";
            saveFileDialog.Filter = "PDF Files (.pdf)|*.pdf";
            if (saveFileDialog.ShowDialog() == true)
            {
                // An existing file is deleted first, and the export stops if that fails, for
                // example while another program has the file open.
                if (File.Exists(saveFileDialog.FileName)) { try { File.Delete(saveFileDialog.FileName); } catch { MessageBox.Show("Unable to overwrite the selected file, please make sure it is not open and try again", "Unable To Save", MessageBoxButton.OK, MessageBoxImage.Exclamation); generatingPDF.Visibility = Visibility.Hidden; return; } }

                this.Cursor = Cursors.Wait;                
                // A4 in landscape, with left, right, top and bottom margins of 30, 30, 40 and 25
                // points.
                Document pdfDoc = new Document(PageSize.A4.Rotate(), 30f, 30f, 40f, 25f);
                PdfWriter writer = PdfWriter.GetInstance(pdfDoc, new FileStream(saveFileDialog.FileName, FileMode.OpenOrCreate));
                // The PDF table has one column for every column of outputTable, so its layout
                // follows the current view mode.
                int columns = dataOut.Table.Columns.Count;
                pdfDoc.Open();
                pdfDoc.Add(new iTextSharp.text.Paragraph(title.Text));
                pdfDoc.Add(new iTextSharp.text.Paragraph(" "));
                PdfPTable table = new PdfPTable(columns);
                table.WidthPercentage = 100;
                for (int i = 0; i < dataOut.Table.Columns.Count; i++)
                {
                    Font font = FontFactory.GetFont("Helvetica", 10, Font.BOLD);
                    PdfPCell cell = new PdfPCell(new Phrase(dataOut.Table.Columns[i].ColumnName, font));
                    table.AddCell(cell);
                }
                // Loop through data
                for (int i = 0; i < dataOut.Count; i++)
                {
                    // Every 50 rows the table built so far goes into the document and its rows are
                    // dropped, so memory stays bounded. At i = 0 only the column-name cells are
                    // present, so they are written once at the top. At i = 50, rows 0 to 49 are
                    // written, and so on.
                    if (i % 50 == 0) { pdfDoc.Add(table); table.DeleteBodyRows(); table.SkipFirstHeader = true; }
                    for (int j = 0; j < dataOut.Table.Columns.Count; j++)
                    {
                        go = true;
                        // dataOut[i] indexes the view's filtered rows, so only the rows visible in
                        // the grid are exported.
                        DataRow workingRow = dataOut[i].Row;
                        Font font = FontFactory.GetFont("Helvetica", 10, Font.NORMAL);
                        // Values are written with their default ToString, so dates follow the
                        // current culture rather than the grid's registry-based format.
                        PdfPCell cell = new PdfPCell(new Phrase(workingRow[j].ToString(), font));
                        table.AddCell(cell);
                    }
                }
                // Writes the rows added since the last 50-row flush.
                pdfDoc.Add(table);
                pdfDoc.Close();
                this.Cursor = Cursors.Arrow;
                generatingPDF.Visibility = Visibility.Hidden;
                if (go)
                {
                    // The export is recorded with action id 17 and code "DataIsExported", under
                    // the user GUID from application property 2. The comment contains the audit
                    // kind and the saved path.
                    addToAudit(m_dataPath, Application.Current.Properties[2].ToString(), serialNo, 17, "DataIsExported", "PDF (" + m_dataTitle + " audit) exported." + Environment.NewLine + saveFileDialog.FileName, true);
                    Process.Start(saveFileDialog.FileName);
                    // Emptying the cached rows makes the reload read the audit row just added.
                    auditData.Clear();
                    populateData();
                }
                else
                {
                    generatingPDF.Visibility = Visibility.Hidden;
                    this.Cursor = Cursors.Arrow;
                }
            }
            else
            {
                generatingPDF.Visibility = Visibility.Hidden;
                this.Cursor = Cursors.Arrow;
            }

        }
        /// <summary>
        /// Gathers the user's name, session number, SD GUID, ES GUID and company name through the
        /// helper queries. It then inserts one row into softwareaudit in the main database in the
        /// executable's Data folder. For session audits the same row also goes into the session
        /// file's sessionaudit. It returns false only when a connection cannot be opened. A failed
        /// insert into the main database is shown in a message box, and the method still returns
        /// true.
        /// </summary>
        public bool addToAudit(string sqlFilePath, string userGUID, string serialno, int actionid, string action, string comment, bool setType = true)
        {
            // The userid column always receives 1; the user is identified by name and GUID
            // instead.
            int userId_forCompat = 1;
            string userName = getUserName(userGUID);
            int sessionNo = getSessionNo(sqlFilePath);


            string sdguid = GetSDGUID(sqlFilePath);
            string esguid = GetESGUID();
            string compName = GetCompanyName();

            // Add the audit data to the audit database
            SqlCeConnection dbCon = new SqlCeConnection("Data Source=" + System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\Data\MainDatabase.els;Password=MAIN_DB_PASSWORD;");
            try { dbCon.Open(); }
            catch { dbCon.Dispose(); return false; }
            SqlCeCommand cmd;
            if (setType)
            {
                // Probes for a loggertype column. If the select throws, setType becomes false and
                // the insert below leaves that column out.
                cmd = new SqlCeCommand("SELECT loggertype from softwareaudit", dbCon);
                try { cmd.ExecuteScalar(); }
                catch { setType = false; }
                cmd.Dispose();
            }
            if (setType) { cmd = new SqlCeCommand("INSERT INTO softwareaudit(actionid,userid,userfullname,user_guid,action,eventdatetime,serial,sessionno,comments,pc_guid,es_guid,companyName,sd_guid,loggertype) VALUES (@actionid,@userid,@usersname,@user_guid,@action,getdate(),@serial,@sessionno,@comments,@pc_guid,@es_guid,@companyname,@sd_guid,@loggertype)", dbCon); }
            else
            {
                cmd = new SqlCeCommand("INSERT INTO softwareaudit(actionid,userid,userfullname,user_guid,action,eventdatetime,serial,sessionno,comments,pc_guid,es_guid,companyName,sd_guid) VALUES (@actionid,@userid,@usersname,@user_guid,@action,getdate(),@serial,@sessionno,@comments,@pc_guid,@es_guid,@companyname,@sd_guid)", dbCon);
            }
            cmd.Parameters.AddWithValue("@actionid", actionid);
            cmd.Parameters.AddWithValue("@userid", userId_forCompat);
            cmd.Parameters.AddWithValue("@usersname", userName);
            cmd.Parameters.AddWithValue("@user_guid", userGUID);
            cmd.Parameters.AddWithValue("@action", action);
            // Software audits store null serial and session numbers. Session audits store the
            // given serial, and a session number of 0 becomes null.
            if (m_dataTitle == "software")
            {
                cmd.Parameters.AddWithValue("@serial", DBNull.Value);
                cmd.Parameters.AddWithValue("@sessionno", DBNull.Value);
            }
            else
            {
                cmd.Parameters.AddWithValue("@serial", serialno);
                if (sessionNo == 0)
                {
                    cmd.Parameters.AddWithValue("@sessionno", DBNull.Value);
                }
                else
                {
                    cmd.Parameters.AddWithValue("@sessionno", sessionNo);
                }
            }
            cmd.Parameters.AddWithValue("@comments", comment);
            cmd.Parameters.AddWithValue("@pc_guid", GetPCGUID());
            cmd.Parameters.AddWithValue("@es_guid", esguid);
            cmd.Parameters.AddWithValue("@companyname", compName);
            // An SD GUID that could not be read arrives as an empty string and is stored as null.
            if (sdguid == "")
            {
                cmd.Parameters.AddWithValue("@sd_guid", DBNull.Value);
            }
            else
            {
                cmd.Parameters.AddWithValue("@sd_guid", sdguid);
            }

            if (setType)
            {
                // Uses whatever getLoggerType returns, with null stored as a database null.
                int? a = getLoggerType(sqlFilePath);
                if (a == null)
                { cmd.Parameters.AddWithValue("@loggertype", DBNull.Value); }
                else
                { cmd.Parameters.AddWithValue("@loggertype", a); }
            }
            try { cmd.ExecuteNonQuery(); }
            catch (Exception ex) { MessageBox.Show("Error: " + ex.Message); }
            cmd.Dispose();

            // Reaching this point means the main database row has already been inserted. If the
            // session file cannot be opened, both connections are disposed and false is returned
            // without the second copy.
            if (m_dataTitle == "session")
            {
                // Copy over to the session audit - if the logger is plugged in!
                SqlCeConnection dbCon2 = new SqlCeConnection("Data Source=" + sqlFilePath + ";Password=SESSION_DB_PASSWORD;");
                try { dbCon2.Open(); }
                catch { dbCon2.Dispose(); dbCon.Close(); dbCon.Dispose(); return false; }
                cmd = new SqlCeCommand("INSERT INTO sessionaudit(actionid,userid,userfullname,user_guid,action,eventdatetime,serial,sessionno,comments,pc_guid,es_guid,companyName,sd_guid) VALUES (@actionid,@userid,@usersname,@user_guid,@action,getdate(),@serial,@sessionno,@comments,@pc_guid,@es_guid,@companyname,@sd_guid)", dbCon2);
                cmd.Parameters.AddWithValue("@actionid", actionid);
                cmd.Parameters.AddWithValue("@userid", userId_forCompat);
                cmd.Parameters.AddWithValue("@usersname", userName);
                cmd.Parameters.AddWithValue("@user_guid", userGUID);
                cmd.Parameters.AddWithValue("@action", action);
                cmd.Parameters.AddWithValue("@serial", serialno);
                // Unlike the main insert, the raw session number is stored here, 0 included.
                cmd.Parameters.AddWithValue("@sessionno", sessionNo);
                cmd.Parameters.AddWithValue("@comments", comment);
                cmd.Parameters.AddWithValue("@pc_guid", GetPCGUID());
                cmd.Parameters.AddWithValue("@es_guid", esguid);
                cmd.Parameters.AddWithValue("@companyname", compName);
                cmd.Parameters.AddWithValue("@sd_guid", sdguid);
                cmd.ExecuteNonQuery();
                cmd.Dispose();

                dbCon2.Close();
                dbCon2.Dispose();
            }

            dbCon.Close();
            dbCon.Dispose();


            return true;
        }

        /// <summary>
        /// Opens the given file as a session database and reads loggertype from sessionheaderdata.
        /// It returns -1 when the file cannot be opened and null when the query throws.
        /// </summary>
        public static int? getLoggerType(string sqlFilePath)
        {
            int? returner = null;
            SqlCeConnection dbCon = new SqlCeConnection("Data Source=" + sqlFilePath + ";Password=SESSION_DB_PASSWORD;");
            try { dbCon.Open(); }
            catch { dbCon.Dispose(); return -1; }
            SqlCeCommand cmd = new SqlCeCommand("SELECT loggertype from sessionheaderdata", dbCon);
            try { returner = Convert.ToInt32(cmd.ExecuteScalar()); }
            catch { }
            dbCon.Close();
            dbCon.Dispose();
            return returner;
        }

        /// <summary>
        /// Joins the user's first name and surname with a space and trims the result. A first name
        /// of "A" and a surname of "B" give "A B"; a missing first name gives " B", which trims to
        /// "B". An empty GUID returns "" without opening the database.
        /// </summary>
        public string getUserName(string userGUID)
        {
            string userName = "";
            if (userGUID == "") return userName;
            SqlCeConnection dbCon = new SqlCeConnection("Data Source=" + System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\Data\MainDatabase.els;Password=MAIN_DB_PASSWORD;");
            try { dbCon.Open(); }
            catch { dbCon.Dispose(); return userName; }
            SqlCeCommand cmd = new SqlCeCommand("SELECT firstname from users where USER_GUID = @userGUID", dbCon);
            try
            {
                cmd.Parameters.AddWithValue("@userGUID", userGUID);
                userName = cmd.ExecuteScalar().ToString();
            }
            catch { userName = ""; }
            cmd.Dispose();

            cmd = new SqlCeCommand("SELECT surname from users where USER_GUID = @userGUID", dbCon);
            cmd.Parameters.AddWithValue("@userGUID", userGUID);
            userName = userName + " " + cmd.ExecuteScalar().ToString();
            cmd.Dispose();

            dbCon.Close();
            dbCon.Dispose();

            return userName.Trim();
        }

        /// <summary>
        /// Returns 0 when the session file cannot be opened. Otherwise it returns the sessionno of
        /// the first row in sessionheaderdata, since ExecuteScalar reads the first column of the
        /// first row.
        /// </summary>
        public int getSessionNo(string sqlFilePath)
        {
            int returner = 0;
            SqlCeConnection dbCon = new SqlCeConnection("Data Source=" + sqlFilePath + ";Password=SESSION_DB_PASSWORD;");
            try { dbCon.Open(); }
            catch { dbCon.Dispose(); return returner; }
            SqlCeCommand cmd = new SqlCeCommand("SELECT sessionno from sessionheaderdata", dbCon);
            returner = Convert.ToInt32(cmd.ExecuteScalar());
            cmd.Dispose();

            dbCon.Close();
            dbCon.Dispose();
            return returner;
        }

        /// <summary>
        /// Reads PC_GUID from the registry key above. A missing key or value, or text that does not
        /// parse as a GUID, leaves Guid.Empty.
        /// </summary>
        public Guid GetPCGUID()
        {
            Guid pc_guid = Guid.Empty;
            try { pc_guid = new Guid(Registry.GetValue(keyName, "PC_GUID", "").ToString()); }
            catch { }
            return pc_guid;
        }

        /// <summary>
        /// Returns the session file's SD_GUID as text, or "" when the file cannot be opened or the
        /// query throws.
        /// </summary>
        public string GetSDGUID(string sqlFilePath)
        {
            string guid = "";
            SqlCeConnection dbCon = new SqlCeConnection("Data Source=" + sqlFilePath + ";Password=SESSION_DB_PASSWORD;");
            try { dbCon.Open(); }
            catch { dbCon.Dispose(); return guid; }
            SqlCeCommand cmd = new SqlCeCommand("SELECT SD_GUID FROM sessionheaderdata", dbCon);
            try { guid = cmd.ExecuteScalar().ToString(); }
            catch (Exception) { }
            dbCon.Close();
            dbCon.Dispose();
            return guid;
        }

        /// <summary>
        /// Reads companyName from the main database's SoftwareSettings, returning "" on any
        /// failure.
        /// </summary>
        public string GetCompanyName()
        {
            string guid = "";
            SqlCeConnection dbCon = new SqlCeConnection("Data Source=" + System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\Data\MainDatabase.els;Password=MAIN_DB_PASSWORD;");
            try { dbCon.Open(); }
            catch { dbCon.Dispose(); return guid; }
            SqlCeCommand cmd = new SqlCeCommand("SELECT companyName FROM SoftwareSettings", dbCon);
            try { guid = cmd.ExecuteScalar().ToString(); }
            catch (Exception) { }
            dbCon.Close();
            dbCon.Dispose();
            return guid;
        }

        /// <summary>
        /// Reads ES_GUID from the main database's SoftwareSettings, returning "" on any failure.
        /// </summary>
        public string GetESGUID()
        {
            string guid = "";
            SqlCeConnection dbCon = new SqlCeConnection("Data Source=" + System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\Data\MainDatabase.els;Password=MAIN_DB_PASSWORD;");
            try { dbCon.Open(); }
            catch { dbCon.Dispose(); return guid; }
            SqlCeCommand cmd = new SqlCeCommand("SELECT ES_GUID FROM SoftwareSettings", dbCon);
            try { guid = cmd.ExecuteScalar().ToString(); }
            catch (Exception) { }
            dbCon.Close();
            dbCon.Dispose();
            return guid;
        }

        /// <summary>
        /// Opens the operation guide PDF in the executable's folder with its default program, or
        /// reports that the file is missing.
        /// </summary>
        private void help_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string exeDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            string helpPath = System.IO.Path.Combine(exeDir, "SytaVan 21CFR Operation Guide.pdf");
            if (File.Exists(helpPath))
            {
                Process.Start(helpPath);
            }
            else
            {
                MessageBox.Show("Unable to locate help file 'SytaVan 21CFR Operation Guide.pdf'", "Unable To Locate Help", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Starts from the user's Documents folder. A configured default export folder replaces it
        /// only when it is non-empty and exists; a folder that is set but missing brings up a
        /// message and falls back to Documents.
        /// </summary>
        private string getExportLocation()
        {
            string returner = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            SqlCeConnection dbCon = new SqlCeConnection("Data Source=" + System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\Data\MainDatabase.els;Password=MAIN_DB_PASSWORD;");
            try { dbCon.Open(); }
            catch { dbCon.Dispose(); return returner; }
            SqlCeCommand cmd = new SqlCeCommand("SELECT defaultexportdatalocation from softwaresettings", dbCon);
            // A failed query is treated like an empty setting and falls through to Documents
            // below.
            try { returner = cmd.ExecuteScalar().ToString(); } catch { returner = ""; }
            cmd.Dispose();

            if (returner != "")
            {
                if (!Directory.Exists(returner)) { MessageBox.Show("Default directory cannot be found (see Software Settings to change)", "Default Directory Cannot Be Found", MessageBoxButton.OK, MessageBoxImage.Asterisk); returner = Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
            }
            else
            {
                returner = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            dbCon.Close();
            dbCon.Dispose();

            return returner;
        }

        /// <summary>
        /// Scrolling and clicking in the grid count as activity and refresh the gropen.cfr
        /// timestamp.
        /// </summary>
        private void audit_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            updateLocking();
        }

        private void audit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            updateLocking();
        }

    }
}
