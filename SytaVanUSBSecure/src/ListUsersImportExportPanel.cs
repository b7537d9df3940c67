/*
 * Builds one fixed-size row for the user import and export lists. The row has three truncating
 * labels at set column offsets and a small tick box on the right. Each tick change is reported
 * through a callback that carries the row's user id and GUID, so the list owner can track
 * selections without reading the rows back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CustomControls;

namespace SytaVanUSBSecure
{
    /// <summary>
    /// One user's row in the import and export lists: the login name, first name and surname
    /// under their column headers, and a tick box.
    /// </summary>
    public class ListUsersImportExportPanel : UserControl
    {
        /// <summary>
        /// Receives both the numeric id and the GUID, so an owner can key on either.
        /// </summary>
        public delegate void CheckUserCheckBox(int userId, Guid userGuid, bool checkedState);

        /// <summary>
        /// Called with the row's user whenever the tick changes.
        /// </summary>
        public CheckUserCheckBox CheckUserCheckBoxCallback { get; set; }

        private readonly int userId;
        private readonly Guid userGuid;
        private readonly CustomCheckboxSmall userCheckBox = new CustomCheckboxSmall();

        public ListUsersImportExportPanel(int userId, Guid userGuid, string username, string firstName, string surname, bool selected, bool readOnly)
        {
            this.userId = userId;
            this.userGuid = userGuid;
            this.Size = new Size(430, 30);
            this.BackColor = Color.FromArgb(43, 43, 43);
            this.ForeColor = Color.White;

            // The columns start at x 7, 122 and 262 with widths 108, 135 and 135, and the tick box
            // sits at x 400 inside the 430-pixel row.
            AddLabel(username, 7, 108);
            AddLabel(firstName, 122, 135);
            AddLabel(surname, 262, 135);

            userCheckBox.Location = new Point(400, 5);
            userCheckBox.CheckCheckBox(selected, false);
            // A read-only row shows the tick but disables the box, so the user cannot change it.
            userCheckBox.SetEnabled(!readOnly);
            userCheckBox.OnUserControlCheckChanged += new CustomCheckboxSmall.ChecboxChangeEventHandler(userCheckBox_CheckChanged);
            this.Controls.Add(userCheckBox);
        }

        private void AddLabel(string text, int x, int width)
        {
            Label label = new Label();
            label.Text = text;
            // Long names are cut off with an ellipsis instead of spilling into the next column.
            label.AutoEllipsis = true;
            label.Font = new Font("Franklin Gothic Medium", 9.75F);
            label.Location = new Point(x, 6);
            label.Size = new Size(width, 18);
            label.BackColor = Color.Transparent;
            this.Controls.Add(label);
        }

        private void userCheckBox_CheckChanged(object sender, EventArgs e)
        {
            // The callback is optional; without one, changing the tick has no effect outside the
            // row.
            if (CheckUserCheckBoxCallback != null)
            {
                CheckUserCheckBoxCallback(userId, userGuid, userCheckBox.Checked);
            }
        }
    }
}
