/*
 * Finds an open window by its caption and presses its No button from code, searching the window's
 * controls depth-first through every nested container.
 */
using System.Windows.Forms;

namespace SytaVanUSBSecure
{
    public static class DialogCloser
    {
        /// <summary>
        /// Presses the No button of an open dialog with this caption, if there is one.
        /// </summary>
        public static void ClickButtonLabeledNo(string caption)
        {
            foreach (Form form in Application.OpenForms)
            {
                // Only the first window with this caption that has a No button is clicked; the
                // loop returns right after that click.
                if (form.Text == caption)
                {
                    Button no = FindNoButton(form);
                    if (no != null)
                    {
                        no.PerformClick();
                        return;
                    }
                }
            }
        }

        private static Button FindNoButton(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                Button button = control as Button;
                // Ampersands are dropped before comparing, so a "&No" mnemonic caption still
                // matches.
                if (button != null && button.Text.Replace("&", "") == "No")
                {
                    return button;
                }
                // Recurses into every control, not only containers, and returns the first match in
                // control order.
                Button inner = FindNoButton(control);
                if (inner != null)
                {
                    return inner;
                }
            }
            return null;
        }
    }
}
