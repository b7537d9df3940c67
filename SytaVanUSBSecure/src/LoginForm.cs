/*
 * Shows the modal login dialog and, when the program has no administrator yet, also gathers the
 * names for creating one. The layout is built in code with a running y offset. The OK handler
 * creates the administrator if needed, logs in with the entered credentials, and rejects unknown
 * or inactive users. On success it stores the user in the shared global state and closes with
 * DialogResult.OK, which the caller checks before opening the main window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SytaVanUSBSecure
{
    /// <summary>
    /// Logs a user in before the main window opens. While no administrator exists, it first
    /// creates one from the names and password entered.
    /// </summary>
    public class LoginForm : Form
    {
        /// <summary>
        /// Decides both which fields are shown and whether the OK button creates the administrator
        /// before logging in.
        /// </summary>
        private readonly bool firstRun;
        private readonly TextBox usernameTextBox = new TextBox();
        private readonly TextBox passwordTextBox = new TextBox();
        private readonly TextBox firstNameTextBox = new TextBox();
        private readonly TextBox surnameTextBox = new TextBox();
        private readonly Label messageLabel = new Label();

        public LoginForm(bool firstRun)
        {
            this.firstRun = firstRun;
            this.Text = firstRun ? "Create the administrator" : "Log in";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;

            // Each field adds 30 to y. On a first run, y goes 12 → 42 → 72 → 102 → 132, so the
            // message label sits at 132, the buttons at 168, and the client height is 204.
            // Otherwise the form ends at 144.
            int y = 12;
            if (firstRun)
            {
                AddField("First name", firstNameTextBox, ref y);
                AddField("Surname", surnameTextBox, ref y);
            }
            AddField("Username", usernameTextBox, ref y);
            AddField("Password", passwordTextBox, ref y);
            passwordTextBox.UseSystemPasswordChar = true;

            messageLabel.Location = new Point(12, y);
            messageLabel.Size = new Size(300, 32);
            messageLabel.ForeColor = Color.DarkRed;
            this.Controls.Add(messageLabel);

            Button okButton = new Button();
            okButton.Text = firstRun ? "Create" : "Log in";
            okButton.Location = new Point(156, y + 36);
            okButton.Click += new EventHandler(okButton_Click);
            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(237, y + 36);
            // Cancel closes the modal dialog by itself. The OK button instead closes it only when
            // its handler sets DialogResult.
            cancelButton.DialogResult = DialogResult.Cancel;
            this.Controls.Add(okButton);
            this.Controls.Add(cancelButton);
            // Enter presses OK and Escape presses Cancel.
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
            this.ClientSize = new Size(324, y + 72);
        }

        private void AddField(string caption, TextBox textBox, ref int y)
        {
            Label label = new Label();
            label.Text = caption;
            label.Location = new Point(12, y + 3);
            label.Size = new Size(90, 20);
            // Each text box is named after its caption.
            textBox.Name = caption;
            textBox.Location = new Point(104, y);
            textBox.Size = new Size(208, 20);
            this.Controls.Add(label);
            this.Controls.Add(textBox);
            y += 30;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            DBDataFunctions db = new DBDataFunctions();
            // The username is trimmed but the password is used exactly as typed.
            string username = usernameTextBox.Text.Trim();
            string password = passwordTextBox.Text;

            if (firstRun)
            {
                if (!db.ValidPassword(password))
                {
                    messageLabel.Text = "The password needs at least one letter and one number.";
                    return;
                }
                // A result of 0 means failure. The dialog stays open with a message, and no login
                // is attempted.
                if (db.SaveAdminAndEmailSettings(username, firstNameTextBox.Text.Trim(), surnameTextBox.Text.Trim(), password, 0, "", 0, "", "", "", false, true) == 0)
                {
                    messageLabel.Text = "The administrator could not be created.";
                    return;
                }
            }

            // On a first run, this logs in with the account just created. A positive id means the
            // credentials matched.
            int userId = db.Login(username, password);
            User user = userId > 0 ? db.UserForId(userId) : null;
            // An unknown user and a disabled account get different messages, and in both cases the
            // password box is emptied.
            if (user == null || !user.Active)
            {
                messageLabel.Text = user == null ? "The username or password is incorrect." : "This account is disabled.";
                passwordTextBox.Clear();
                return;
            }
            // Must be set before the dialog closes, because MainForm reads the logged-in user in
            // its constructor.
            globalClass.LoggedInUser = user;
            this.DialogResult = DialogResult.OK;
        }
    }
}
