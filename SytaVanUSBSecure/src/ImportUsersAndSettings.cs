/*
 * Shows the users confirmed for import as a sortable, scrollable list of rows, lets each be ticked
 * or unticked, and on Finish passes the outer form's import settings to the database layer. The
 * constructor takes a dictionary keyed by GUID string from those settings and builds the rows
 * through popUsersPanel. Header clicks flip or reset a per-column sort direction and rebuild the
 * rows. Each row's checkbox callback writes into the matching User in usersDict, except while a
 * rebuild is running. The custom scrollbar drives the panel's AutoScrollPosition, and
 * setupScrollbar resynchronises its range after every rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Data.SqlServerCe;
using System.Drawing;
using System.Text;
using System.Resources;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using CustomControls;

namespace SytaVanUSBSecure
{
    public partial class ImportUsersAndSettings : ObservedForm
    {

        /// <summary>
        /// The base form receives the outer form's MParent, and the same parent is later used to
        /// hide this view, close forms and show the email notice.
        /// </summary>
        public ImportUsersAndSettings(ImportUsersOuter frm1) : base(frm1.MParent)
        {
            InitializeComponent();

            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.BackgroundImage = SytaVanUSBSecure.Properties.Resources.background;
            this.BackgroundImageLayout = ImageLayout.Stretch;
            importUserOuterForm = frm1;

            // This must run after InitializeComponent, because it overwrites the designer's
            // default label texts with localized strings from the ImportExport resource set.
            ResourceManager messages = new ResourceManager("SytaVanUSBSecure.Languages.ImportExport", typeof(ImportUsersAndSettings).Assembly);
            importUsersAndSettingsLabel1.Text = messages.GetString("importUsers");
            followingUsersWillBeImportedLabel1.Text = messages.GetString("usersWhoWillBeImported");

            DBDataFunctions dd = new DBDataFunctions();

            // The first listing is by first name; since firstnameAsc starts true and popUsersPanel
            // records currentSort, the first click on the First Name header switches to
            // descending.
            usersDict = frm1.ImportUsersSettings.SetFinalConfirmedUsersToImport();
            popUsersPanel("FirstName");
 
        }

        protected override void OnClosed(EventArgs e)
        {
            // Every close of this form asks DialogCloser to press the No button of a dialog
            // captioned "Import Failed".
            DialogCloser.ClickButtonLabeledNo("Import Failed");
            base.OnClosed(e);
        }

        /// <summary>
        /// Row checkbox callback: stores the new checked state on the User found by its GUID
        /// string, ignoring GUIDs not in the dictionary and any call made while ignoreit is set.
        /// </summary>
        private void userCheckBoxIsChecked(int userId, Guid userGuid, bool checkedState)
        {
            if (!ignoreit)
            {
                if (usersDict.ContainsKey(userGuid.ToString()))
                {
                    User tempUser = usersDict[userGuid.ToString()];
                    tempUser.UserIsSelected = checkedState;
                }
            }
        }

        /// <summary>
        /// Rebuilds every row from usersDict in the requested column and direction, stacking rows
        /// from y = 5 with a 3-pixel gap; with 30-pixel rows they sit at 5, 38 and 71.
        /// </summary>
        private void popUsersPanel(string sortBy)
        {
            // ignoreit stays true until the rows and scrollbar are rebuilt, so
            // userCheckBoxIsChecked changes nothing in usersDict during that time.
            ignoreit = true;   //do not run the checkfun for this occurance
            // The ToList copy lets rows be disposed without enumerating the Controls collection
            // while it changes, since disposing a child removes it from its parent.
            foreach (Control row in usersListScrollyPanel.Controls.Cast<Control>().ToList())
            {
                row.Dispose();
            }
            usersListScrollyPanel.Controls.Clear();

            int itemY = 5;
            currentSort = sortBy;

            if (sortBy == "LoginName")
            {
                if (loginNameAsc)
                {
                    // OrderBy is stable, so rows with equal user names keep the dictionary's
                    // enumeration order.
                    foreach (KeyValuePair<string, User> user in usersDict.OrderBy(x => x.Value.Username))
                    {
                        ListUsersImportExportPanel lu = new ListUsersImportExportPanel(user.Value.UserId, user.Value.UserGUID, user.Value.Username, user.Value.FirstName, user.Value.Surname, user.Value.UserIsSelected, false);
                        lu.Location = new Point(5, itemY);
                        itemY = itemY + lu.Height + 3;
                        // Each row is created with the User's current UserIsSelected, so ticks
                        // survive a re-sort because they were written back to usersDict.
                        lu.CheckUserCheckBoxCallback = userCheckBoxIsChecked;
                        usersListScrollyPanel.Controls.Add(lu);
                    }
                }
                else
                {
                    foreach (KeyValuePair<string, User> user in usersDict.OrderByDescending(x => x.Value.Username))
                    {
                        ListUsersImportExportPanel lu = new ListUsersImportExportPanel(user.Value.UserId, user.Value.UserGUID, user.Value.Username, user.Value.FirstName, user.Value.Surname, user.Value.UserIsSelected, false);
                        lu.Location = new Point(5, itemY);
                        itemY = itemY + lu.Height + 3;
                        lu.CheckUserCheckBoxCallback = userCheckBoxIsChecked;
                        usersListScrollyPanel.Controls.Add(lu);
                    }
                }
            }
            else if (sortBy == "FirstName")
            {
                if (firstnameAsc)
                {
                    foreach (KeyValuePair<string, User> user in usersDict.OrderBy(x => x.Value.FirstName))
                    {
                        ListUsersImportExportPanel lu = new ListUsersImportExportPanel(user.Value.UserId, user.Value.UserGUID, user.Value.Username, user.Value.FirstName, user.Value.Surname, user.Value.UserIsSelected, false);
                        lu.Location = new Point(5, itemY);
                        itemY = itemY + lu.Height + 3;
                        lu.CheckUserCheckBoxCallback = userCheckBoxIsChecked;
                        usersListScrollyPanel.Controls.Add(lu);
                    }
                }
                else
                {
                    // Descending first-name order breaks ties by the GUID key, also descending.
                    foreach (KeyValuePair<string, User> user in usersDict.OrderByDescending(x => x.Value.FirstName).ThenByDescending(x => x.Key))
                    {
                        ListUsersImportExportPanel lu = new ListUsersImportExportPanel(user.Value.UserId, user.Value.UserGUID, user.Value.Username, user.Value.FirstName, user.Value.Surname, user.Value.UserIsSelected, false);
                        lu.Location = new Point(5, itemY);
                        itemY = itemY + lu.Height + 3;
                        lu.CheckUserCheckBoxCallback = userCheckBoxIsChecked;
                        usersListScrollyPanel.Controls.Add(lu);
                    }
                }
            }
            else if (sortBy == "Surname")
            {
                if (surnameAsc)
                {
                    foreach (KeyValuePair<string, User> user in usersDict.OrderBy(x => x.Value.Surname))
                    {
                        ListUsersImportExportPanel lu = new ListUsersImportExportPanel(user.Value.UserId, user.Value.UserGUID, user.Value.Username, user.Value.FirstName, user.Value.Surname, user.Value.UserIsSelected, false);
                        lu.Location = new Point(5, itemY);
                        itemY = itemY + lu.Height + 3;
                        lu.CheckUserCheckBoxCallback = userCheckBoxIsChecked;
                        usersListScrollyPanel.Controls.Add(lu);
                    }
                }
                else
                {
                    foreach (KeyValuePair<string, User> user in usersDict.OrderByDescending(x => x.Value.Surname).ThenByDescending(x => x.Key))
                    {
                        ListUsersImportExportPanel lu = new ListUsersImportExportPanel(user.Value.UserId, user.Value.UserGUID, user.Value.Username, user.Value.FirstName, user.Value.Surname, user.Value.UserIsSelected, false);
                        lu.Location = new Point(5, itemY);
                        itemY = itemY + lu.Height + 3;
                        lu.CheckUserCheckBoxCallback = userCheckBoxIsChecked;
                        usersListScrollyPanel.Controls.Add(lu);
                    }
                }
            }

            // The row total decides the content height, so the scrollbar range has to be
            // recalculated after every rebuild.
            setupScrollbar();
            ignoreit = false;   // enable the checkfun for the next occurance
        }

        /// <summary>
        /// Clicking the sorted column again reverses its direction; choosing a different column
        /// always starts it ascending. The label handler below does the same, so clicks on the text
        /// and on its panel behave alike.
        /// </summary>
        private void loginnameHeaderPanel1_Click(object sender, EventArgs e)
        {
            if (currentSort == "LoginName")
            {
                loginNameAsc = !loginNameAsc;
            }
            else
            {
                loginNameAsc = true;
            }
            popUsersPanel("LoginName");
        }

        private void loginNameHeaderLbl_Click(object sender, EventArgs e)
        {
            if (currentSort == "LoginName")
            {
                loginNameAsc = !loginNameAsc;
            }
            else
            {
                loginNameAsc = true;
            }
            popUsersPanel("LoginName");
        }

        private void firstnameHeaderPanel1_Click(object sender, EventArgs e)
        {
            if (currentSort == "FirstName")
            {
                firstnameAsc = !firstnameAsc;
            }
            else
            {
                firstnameAsc = true;
            }
           popUsersPanel("FirstName");
        }

        private void firstNameHeaderLbl_Click(object sender, EventArgs e)
        {
            if (currentSort == "FirstName")
            {
                firstnameAsc = !firstnameAsc;
            }
            else
            {
                firstnameAsc = true;
            }
            popUsersPanel("FirstName");
        }

        private void surnameHeaderPanel1_Click(object sender, EventArgs e)
        {
            if (currentSort == "Surname")
            {
                surnameAsc = !surnameAsc;
            }
            else
            {
                surnameAsc = true;
            }
            popUsersPanel("Surname");
        }

        private void surnameHeaderLbl_Click(object sender, EventArgs e)
        {
            if (currentSort == "Surname")
            {
                surnameAsc = !surnameAsc;
            }
            else
            {
                surnameAsc = true;
            }
            popUsersPanel("Surname");
        }

        private void ImportUsersAndSettings_Load(object sender, EventArgs e)
        {
            // Shows every top-level control whose name ends in "1", which includes the header
            // strip, its frame and the two labels hidden in the designer.
            foreach (Control con in Controls)
            {
                if (con.Name.Substring(con.Name.Length - 1) == "1")
                {
                    con.Visible = true;
                }
            }

            // The scrollbar's visibility is copied from the panel's native vertical scrollbar
            // state immediately after that bar is hidden.
            usersListScrollyPanel.VerticalScroll.Visible = false;

            customScroll1.Visible = usersListScrollyPanel.VerticalScroll.Visible;

        }

        #region CreateParams
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // WS_EX_COMPOSITED makes Windows paint the form and all its children
                // double-buffered, bottom to top, which cuts flicker when the rows are rebuilt.
                cp.ExStyle |= 0x02000000;  // Turn on WS_EX_COMPOSITED
                return cp;
            }
        }
        #endregion

        private void ImportUsersAndSettings_Shown(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Leaves without importing; the parent hides the import view.
        /// </summary>
        private void cancelCIButton1_OnUserControlButtonClicked(object sender, EventArgs e)
        {
            importUserOuterForm.MParent.hideImportUsers();
        }

        /// <summary>
        /// On success the parent closes its forms and hides the import view, then warns about email
        /// only if SMTP settings exist with an empty password; on failure a message box is shown.
        /// The normal button image is restored in both cases.
        /// </summary>
        private void saveCIButton1_OnUserControlButtonClicked(object sender, EventArgs e)
        {
            Debug.WriteLine("save start");
            saveCIButton1.SetButtonImage(saveCIButton1.FocusedImage);
            // The sleep blocks the UI thread for 200 ms on every click.
            Thread.Sleep(200);    //So we can see there has been an update to the image.

            DBDataFunctions DB = new DBDataFunctions();
            if (DB.ImportUsersAndSettings(importUserOuterForm.ImportUsersSettings))
            {
                importUserOuterForm.MParent.closeForms();

                importUserOuterForm.MParent.hideImportUsers();

                if (globalClass.SMTPSettings != null)
                {
                    if (globalClass.SMTPSettings.SMTPPassword == "")
                    {
                        importUserOuterForm.MParent.showEmailNotConfigured();
                    }
                }
            }
            else
            {
                MessageBox.Show("Import failed", "Import Failed");
            }
            saveCIButton1.SetButtonImage(saveCIButton1.NomalImage);
        }

        private void logger_name_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Builds a resource manager and a database helper but uses neither, and returns true.
        /// </summary>
        public bool saveGlobs()
        {
            ResourceManager messages = new ResourceManager("SytaVanUSBSecure.Languages.SoftwareSettingsStrings", typeof(SoftwareSettings).Assembly);
            bool showmac = false;
            DBDataFunctions db = new DBDataFunctions();
            return true;

        }

        private void logger_name_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = false;
        }

        private void showLoggingPullDown()
        {
            // Clamps a negative scrollbar value to zero and moves the panel to that offset, with
            // the same result on each pass, then makes the scrollbar and panel visible.
            for (int i = 0; i < usersListScrollyPanel.Controls.Count; i++)
            {
                if (customScroll1.Value < 0)
                {
                    customScroll1.Value = 0;
                }
                usersListScrollyPanel.AutoScrollPosition = new System.Drawing.Point(0, customScroll1.Value);
                customScroll1.Invalidate();
            }

            customScroll1.Visible = true;
            usersListScrollyPanel.Visible = true;

        }

        private void setupScrollbar()
        {

            Point oldScrollPos = new Point(usersListScrollyPanel.AutoScrollPosition.X, usersListScrollyPanel.AutoScrollPosition.Y);


            customScroll1.Minimum = 0;
            // DisplayRectangle.Height is the full height of the row content, not just the visible
            // part.
            customScroll1.Maximum = usersListScrollyPanel.DisplayRectangle.Height;
            customScroll1.SmallChange = 15;
            // Integer division: with 600 pixels of content, a 219-pixel scrollbar and a 217-pixel
            // panel this gives 600 / 219 = 2, plus 217, so 219.
            customScroll1.LargeChange = customScroll1.Maximum / customScroll1.Height + usersListScrollyPanel.Height;
            // AutoScrollPosition.Y is zero or negative once scrolled, so its absolute value is the
            // offset in scrollbar units.
            customScroll1.Value = Math.Abs(usersListScrollyPanel.AutoScrollPosition.Y);
        }

        private void usersScroll1_Scroll(object sender, EventArgs e)
        {
            // Scrolls the panel to match the scrollbar, then repaints and pumps pending messages
            // so the list follows during a drag.
            usersListScrollyPanel.AutoScrollPosition = new System.Drawing.Point(0, customScroll1.Value);
            customScroll1.Invalidate();
            Application.DoEvents();
        }

        private void usersScroll1Normal_Scroll(object sender, EventArgs e)
        {
            Application.DoEvents();
        }

        private void scrolling_MouseWheel(object sender, MouseEventArgs e)
        {
            // One wheel notch gives Delta 120, so increment 6 (up) or -6 (down); the value drops
            // by increment, so wheeling up scrolls toward the top.
            int increment = (int)Math.Floor(e.Delta * 0.05);
            if (usersListScrollyPanel.Visible == true)
            {
                // The limit is content height minus visible height plus a 5-pixel margin.
                int maxVal = usersListScrollyPanel.DisplayRectangle.Height - usersListScrollyPanel.Height + 5;

                // Example with maxVal 400: value 100, increment 6 gives 94; value 3, increment 6
                // skips the first two cases and clamps to 0; value 398, increment -6 fails the
                // upper check and clamps to 400.
                if (customScroll1.Value > increment && customScroll1.Value < (maxVal + increment)) customScroll1.Value = customScroll1.Value - increment;
                else if (customScroll1.Value > increment) customScroll1.Value = maxVal;
                else if (customScroll1.Value < (maxVal + increment)) customScroll1.Value = 0;
                usersListScrollyPanel.AutoScrollPosition = new Point(0, customScroll1.Value);
                customScroll1.Invalidate();
                Application.DoEvents();
            }
        }

       

        private void loggingScroll1_Scroll(object sender, EventArgs e)
        {
            Application.DoEvents();
        }

       
        private void dayboxTb1_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Codes 48 to 57 are the ASCII digits and 8 is backspace; any other key is swallowed.
            if ((e.KeyChar >= (char)48 && e.KeyChar <= (char)57) || e.KeyChar == (char)8)
            {
                //numbers only
                e.Handled = false;
            }
            else
            {
                //dont allow
                e.Handled = true;
            }
        }
       
    }
}
