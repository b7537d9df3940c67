using System.Windows.Forms;

namespace SytaVanUSBSecure
{
    /// <summary>
    /// The base of the program's windows: each one is known to the main window, which can close
    /// them all.
    /// </summary>
    public class ObservedForm : Form
    {
        public ObservedForm()
        {
        }

        public ObservedForm(MainForm mainWindow)
        {
            if (mainWindow != null)
            {
                mainWindow.Observe(this);
            }
        }
    }
}
