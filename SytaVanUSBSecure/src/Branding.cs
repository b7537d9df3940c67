using Microsoft.Win32;
using SytaVanUSBSecure.Languages;
using System.Windows.Forms;

namespace SytaVanUSBSecure
{
    /// <summary>
    /// This defines the brand of this build
    /// </summary>
    public enum Branding { Lansano = 1, Omega = 2 };
}
