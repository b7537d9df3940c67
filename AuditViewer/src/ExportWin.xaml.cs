/*
 * Export dialog that writes the user's choice, "current", "all" or "cancel", to shared application
 * Properties key 3 and closes by setting DialogResult; each construction first resets key 3 to an
 * empty string.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace AuditViewer
{
    /// <summary>
    /// Interaction logic for ExportWin.xaml
    /// </summary>
    public partial class ExportWin : Window
    {
        public ExportWin()
        {
            InitializeComponent();
            try
            {
                // Add throws when key 3 already exists from an earlier dialog, so the catch
                // overwrites it instead.
                Application.Current.Properties.Add(3, "");
            }
            catch
            {
                Application.Current.Properties[3] = "";
            }

        }

        private void currentbut_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            Application.Current.Properties[3] = "current";
            DialogResult = true;
        }

        private void allbut_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            Application.Current.Properties[3] = "all";
            DialogResult = true;
        }

        private void cancelbut_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            Application.Current.Properties[3] = "cancel";
            DialogResult = false;
        }
    }
}
