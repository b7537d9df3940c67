using System.Collections.Generic;
using System.Linq;

namespace SytaVanUSBSecure.Models
{
    /// <summary>
    /// What a users export file holds, and which of it the user chose to import.
    /// </summary>
    public class ImportUsersAndSettingsModel
    {
        private Dictionary<string, User> offeredUsers = new Dictionary<string, User>();

        public ImportUsersAndSettingsModel()
        {
            ImportedUsersDictionary = new Dictionary<string, User>();
        }

        /// <summary>
        /// The users read from the file, keyed by their GUID string.
        /// </summary>
        public Dictionary<string, User> ImportedUsersDictionary { get; set; }

        public bool CompanyNameSelected { get; set; }
        public bool AutoLogoutSelected { get; set; }
        public bool DefaultDownloadSelected { get; set; }
        public bool EmailSettingsSelected { get; set; }

        public bool AtLeastOneSoftwareSettingSelected
        {
            get { return CompanyNameSelected || AutoLogoutSelected || DefaultDownloadSelected || EmailSettingsSelected; }
        }

        public MainSoftwareSettings ImportedSoftwareSettings { get; set; }
        public SMTPAdminSettings ImportedEmailSettings { get; set; }

        /// <summary>
        /// The offered users that are still ticked.
        /// </summary>
        public Dictionary<string, User> FinalConfirmedImportUsers
        {
            get { return offeredUsers.Where(u => u.Value.UserIsSelected).ToDictionary(u => u.Key, u => u.Value); }
        }

        /// <summary>
        /// Offers the selected imported users that clash with no existing account, and returns
        /// them; the import screen lists these and ticks them on and off.
        /// </summary>
        public Dictionary<string, User> SetFinalConfirmedUsersToImport()
        {
            DBDataFunctions db = new DBDataFunctions();
            offeredUsers = new Dictionary<string, User>();
            foreach (KeyValuePair<string, User> pair in ImportedUsersDictionary)
            {
                if (pair.Value.UserIsSelected && DuplicateState(db, pair.Value) == ImportUsersDuplicateState.NoMatches)
                {
                    offeredUsers.Add(pair.Key, pair.Value);
                }
            }
            return offeredUsers;
        }

        private static ImportUsersDuplicateState DuplicateState(DBDataFunctions db, User user)
        {
            bool usernameMatch = !db.CheckUsernameAvailable(0, user.Username);
            bool signatureMatch = !db.CheckFirstNameSurnameComboAvailable(0, user.FirstName, user.Surname);
            if (usernameMatch && signatureMatch)
                return ImportUsersDuplicateState.UsernameAndSignatureMatch;
            if (usernameMatch)
                return ImportUsersDuplicateState.UsernameMatch;
            if (signatureMatch)
                return ImportUsersDuplicateState.SignatureMatch;
            return ImportUsersDuplicateState.NoMatches;
        }
    }
}
