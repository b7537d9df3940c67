/*
 * Stores the first two or three startup arguments in the shared application Properties under
 * integer keys 0 to 2, or warns and shuts down when fewer than two are given.
 */
using System.Windows;

namespace AuditViewer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        void OnStartup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length > 2)
            {
                Current.Properties.Add(0, e.Args[0]);
                Current.Properties.Add(1, e.Args[1]);
                Current.Properties.Add(2, e.Args[2]);
            }
            else if (e.Args.Length > 1)
            {
                Current.Properties.Add(0, e.Args[0]);
                Current.Properties.Add(1, e.Args[1]);
                // Key 2 is filled with an empty string so later reads of it find an entry.
                Current.Properties.Add(2, "");
            }
            else
            {
                MessageBox.Show("Please load the audit viewer via the main SytaVan 21CFR software or the graph", "Cannot Open", MessageBoxButton.OK, MessageBoxImage.Warning);
                Current.Shutdown();
            }
        }

    }
}
