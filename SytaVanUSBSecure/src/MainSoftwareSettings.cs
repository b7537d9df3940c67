/*
 * Holds one fixed set of software settings: the constructor copies its thirteen arguments into
 * private fields, and getter-only properties return them unchanged. No member writes a field after
 * construction, so callers must build a new instance to get different values.
 */
using System;

namespace SytaVanUSBSecure {
    public class MainSoftwareSettings {
        /// <summary>
        /// Each argument is stored as given with no checks, so null strings or Guid.Empty pass
        /// straight through to the matching property.
        /// </summary>
        public MainSoftwareSettings(int softwareSettingsId, string companyName, string companyLogo, string installationName, string saveFileLocation, string defaultDownloadedDataLocation, string defaultExportedDataLocation, int passwordInterval, int autoLogout, string defaultPassword, int databaseVersion, Guid pc_guid, Guid es_guid) {
            this.softwareSettingsId = softwareSettingsId;
            this.companyName = companyName;
            this.companyLogo = companyLogo;
            this.installationName = installationName;
            this.saveFileLocation = saveFileLocation;
            this.defaultDownloadedDataLocation = defaultDownloadedDataLocation;
            this.defaultExportedDataLocation = defaultExportedDataLocation;
            this.passwordInterval = passwordInterval;
            this.autoLogout = autoLogout;
            this.defaultPassword = defaultPassword;
            this.databaseVersion = databaseVersion;
            this.pc_guid = pc_guid;
            this.es_guid = es_guid;
        }

        // Instance variables
        private int softwareSettingsId = 0;
        private string companyName = "";
        private string companyLogo = "";
        private string installationName = "";
        private string saveFileLocation = "";
        private string defaultDownloadedDataLocation = "";
        private string defaultExportedDataLocation = "";
        /// <summary>
        /// Field initializers run before the constructor body, and the only constructor assigns
        /// every field. So these defaults, such as 7 here and 3600 below, are always replaced by
        /// the caller's arguments.
        /// </summary>
        private int passwordInterval = 7;
        private int autoLogout = 3600;
        private string defaultPassword = "";
        private int databaseVersion = 0;
        /// <summary>
        /// A property returns Guid.Empty only if the caller passed Guid.Empty, because no code here
        /// generates a new Guid.
        /// </summary>
        private Guid pc_guid = System.Guid.Empty;
        private Guid es_guid = System.Guid.Empty;

        public int SoftwareSettingsId { get { return softwareSettingsId; } }
        public string CompanyName { get { return companyName; } }
        public string CompanyLogo { get { return companyLogo; } }
        public string InstallationName { get { return installationName; } }
        public string SaveFileLocation { get { return saveFileLocation; } }
        public string DefaultDownloadedDataLocation { get { return defaultDownloadedDataLocation; } }
        /// <summary>
        /// The property name differs slightly from its field, and it returns the value passed as
        /// defaultExportedDataLocation.
        /// </summary>
        public string DefaultExportDataLocation { get { return defaultExportedDataLocation; } }
        public int PasswordInterval { get { return passwordInterval; } }
        public int AutoLogout { get { return autoLogout; } }
        public string DefaultPassword { get { return defaultPassword; } }
        public int DatabaseVersion { get { return databaseVersion; } }
        public Guid PC_GUID { get { return pc_guid; } }
        public Guid ES_GUID { get { return es_guid; } }
    }
}
