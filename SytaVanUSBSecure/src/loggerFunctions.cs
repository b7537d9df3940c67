using System;
using Microsoft.Win32;

namespace SytaVanUSBSecure
{
    /// <summary>
    /// This PC's identity, and what the connected USB logger holds (see the device part of this
    /// class).
    /// </summary>
    static partial class loggerFunctions
    {
        const string settingsKey = "SOFTWARE\\Lansano Electronics\\SytaVan 21CFR\\Settings";

        /// <summary>
        /// The PC's GUID, PC_GUID under the installation's registry key; Guid.Empty when the key,
        /// the value or a valid GUID is missing.
        /// </summary>
        public static Guid GetPCGUID()
        {
            Guid pcGuid = Guid.Empty;
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(settingsKey, false);
                pcGuid = new Guid(key.GetValue("PC_GUID", "").ToString());
            }
            catch { }
            return pcGuid;
        }
    }
}
