/*
 * Starts the program in order. It checks the main database, loads the software and e-mail settings
 * into the shared state, shows the login dialog in first-run or normal mode, and runs the main
 * window only after a successful login.
 */
using System;
using System.Windows.Forms;

namespace SytaVanUSBSecure
{
    static class Program
    {
        /// <summary>
        /// Creates or upgrades the main database, loads the settings, logs a user in and opens
        /// the main window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            DBDataFunctions db = new DBDataFunctions();
            string errorcode = "";
            // On failure the message shows the error code reported by the check, and the program
            // exits without logging anyone in.
            if (!db.VerifyDatabaseExists(ref errorcode))
            {
                MessageBox.Show("The main database could not be opened: " + errorcode, "SytaVan 21CFR");
                return;
            }
            // The settings are loaded before login, so they are already in place while the login
            // dialog and the main window run.
            globalClass.MainSoftwareSettings = db.GetSoftwareSettings();
            globalClass.SMTPSettings = db.GetSmtpSettings();

            using (LoginForm login = new LoginForm(db.CheckFirstRun(ref errorcode)))
            {
                // Cancelling or closing the dialog ends the program.
                if (login.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
            }
            // Created only after login, so its constructor can show the logged-in user.
            Application.Run(new MainForm());
        }
    }
}
