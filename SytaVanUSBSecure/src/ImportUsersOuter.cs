using System.Drawing;
using System.Windows.Forms;
using SytaVanUSBSecure.Models;

namespace SytaVanUSBSecure
{
    /// <summary>
    /// The import window: it hosts the ImportUsersAndSettings page for one users export file.
    /// </summary>
    public class ImportUsersOuter : Form
    {
        public ImportUsersOuter(MainForm parent, ImportUsersAndSettingsModel importUsersSettings)
        {
            MParent = parent;
            ImportUsersSettings = importUsersSettings;

            this.Text = "Import Users and Settings";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.BackColor = Color.Black;

            ImportUsersAndSettings page = new ImportUsersAndSettings(this);
            page.TopLevel = false;
            page.Location = new Point(0, 0);
            this.ClientSize = page.ClientSize;
            this.Controls.Add(page);
            page.Show();
        }

        /// <summary>
        /// The main window, which closes this window when the import ends.
        /// </summary>
        public MainForm MParent { get; private set; }

        public ImportUsersAndSettingsModel ImportUsersSettings { get; private set; }
    }
}
