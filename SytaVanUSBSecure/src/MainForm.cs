/*
 * Runs the main window: a File menu, a label naming the logged-in user, a single import window,
 * and a registry of the other open windows. Windows derived from ObservedForm add themselves
 * through Observe and remove themselves when they close, so closeForms always works on the windows
 * still open. The import flow reads the chosen export file, closes any import window already
 * shown, and then opens a new one owned by this window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SytaVanUSBSecure.Models;

namespace SytaVanUSBSecure
{
    /// <summary>
    /// The main window: it opens the program's other windows and keeps track of them.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Holds the open ObservedForm windows. Entries are added by Observe and removed by each
        /// window's FormClosed handler.
        /// </summary>
        private readonly List<ObservedForm> observedForms = new List<ObservedForm>();
        private ImportUsersOuter importUsersWindow;

        public MainForm()
        {
            this.Text = "SytaVan 21CFR";
            this.ClientSize = new Size(640, 400);

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add(new ToolStripMenuItem("&Import users and settings...", null, importUsersMenuItem_Click));
            menu.Items.Add(file);
            this.MainMenuStrip = menu;

            Label loggedIn = new Label();
            loggedIn.AutoSize = true;
            loggedIn.Location = new Point(12, 40);
            // The label is filled only when a user is already logged in at construction time.
            if (globalClass.LoggedInUser != null)
            {
                loggedIn.Text = "Logged in as " + globalClass.LoggedInUser.FullName + " (" + globalClass.LoggedInUser.Username + ")";
            }
            this.Controls.Add(loggedIn);
            this.Controls.Add(menu);
        }

        internal void Observe(ObservedForm form)
        {
            observedForms.Add(form);
            // Removing the window on close keeps the list limited to open windows, so closeForms
            // never calls Close on a disposed form.
            form.FormClosed += delegate { observedForms.Remove(form); };
        }

        private void importUsersMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "Choose a users export file";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    showImportUsers(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Reads a users export file and shows the import window for it.
        /// </summary>
        public void showImportUsers(string exportFilePath)
        {
            // The file is read before the current import window is closed, so if reading throws,
            // that window stays open.
            ImportUsersAndSettingsModel model = new DBDataFunctions().UsersAndSettingsFromDbFile(exportFilePath);
            hideImportUsers();
            importUsersWindow = new ImportUsersOuter(this, model);
            // Shown non-modally and owned by this window, so it stays above the main window and
            // closes with it.
            importUsersWindow.Show(this);
        }

        /// <summary>
        /// Closes the import window, if it is open.
        /// </summary>
        public void hideImportUsers()
        {
            if (importUsersWindow != null)
            {
                importUsersWindow.Close();
                // Clearing the field lets the next showImportUsers or hideImportUsers call see
                // that no import window is open.
                importUsersWindow = null;
            }
        }

        /// <summary>
        /// Closes the program's other open windows; pages hosted inside a window close with it.
        /// </summary>
        public void closeForms()
        {
            // A snapshot is iterated because each Close raises FormClosed, which removes the
            // window from the list. Changing a List inside its own foreach would throw.
            foreach (ObservedForm form in observedForms.ToArray())
            {
                // Windows that are hosted inside another window have TopLevel false and are left
                // for their host to close.
                if (form.TopLevel)
                {
                    form.Close();
                }
            }
        }

        public void showEmailNotConfigured()
        {
            MessageBox.Show(this, "E-mail is not set up: enter the outgoing mail server's password in the e-mail settings so that notifications can be sent.", "E-mail Not Configured");
        }
    }
}
