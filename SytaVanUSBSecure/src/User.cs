/*
 * Holds one account's details, password flags, identifying GUIDs and a rights bitmask, and answers
 * permission questions from that mask. Every permission check hands a fixed 1-based bit position
 * to IsBitOn. The checks read the rights of the User or int passed in, not those of the instance
 * they are called on. The GUIDs and the installation name have only getters, so whichever
 * constructor is used fixes them.
 */
using System;

namespace SytaVanUSBSecure
{
    public class User
    {
        /// <summary>
        /// The defaults give a new User empty strings, zero ids and rights, Guid.Empty and every
        /// flag false.
        /// </summary>
        private int userId = 0;
        private string username = "";
        private string firstName = "";
        private string surname = "";
        /// <summary>
        /// Kept as plain text and returned unchanged by UnencryptedPassword.
        /// </summary>
        private string unencryptedPassword = "";
        private int userRights = 0;
        private bool needsPasswordReset = false;
        private bool needsNewPassword = false;
        private bool passwordExpired = false;
        private bool active = false;
        private int userType = 0;
        private Guid userGuid = Guid.Empty;
        private bool userSelected = false;

        private Guid pc_guid = Guid.Empty;
        private Guid es_guid = Guid.Empty;

        private string installationName = "";

        public User()
        {
        }

        /// <summary>
        /// Leaves PCGUID, ESGUID and InstallationName at their defaults. userSelected is false when
        /// it is omitted.
        /// </summary>
        public User(int userId, string username,
            string firstName, string surname, string unencryptedPassword,
            int userRights, int userType, Guid userGuid, bool active, bool needsPasswordReset, bool needsNewPassword, bool passwordexpired, bool userSelected = false)
        {
            this.userId = userId;
            this.username = username;
            this.firstName = firstName;
            this.surname = surname;
            this.unencryptedPassword = unencryptedPassword;
            this.userRights = userRights;
            this.needsPasswordReset = needsPasswordReset;
            this.needsNewPassword = needsNewPassword;
            this.passwordExpired = passwordexpired;
            this.active = active;
            this.userType = userType;
            this.userGuid = userGuid;
            this.userSelected = userSelected;
        }

        /// <summary>
        /// Runs the shorter constructor first, then sets the three fields that constructor does not
        /// cover.
        /// </summary>
        public User(int userId, string username,
            string firstName, string surname, string unencryptedPassword,
            int userRights, int userType, Guid userGuid, Guid pcGuid, Guid esguid, string installationName, bool active, bool needsPasswordReset, bool needsNewPassword, bool passwordexpired, bool userSelected = false) :
            this(userId, username, firstName, surname, unencryptedPassword, userRights, userType, userGuid, active, needsPasswordReset, needsNewPassword, passwordexpired, userSelected)
        {
            this.pc_guid = pcGuid;
            this.es_guid = esguid;
            this.installationName = installationName;
        }

        public int UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        public string FirstName
        {
            get { return firstName; }
            set { firstName = value; }
        }

        public string Surname
        {
            get { return surname; }
            set { surname = value; }
        }

        /// <summary>
        /// Joins the names with one space, so two empty names give a single space.
        /// </summary>
        public string FullName
        {
            get { return this.firstName + " " + this.surname; }
        }

        public string UnencryptedPassword
        {
            get { return unencryptedPassword; }
            set { unencryptedPassword = value; }
        }

        public int UserRights
        {
            get { return userRights; }
            set { userRights = value; }
        }

        public int UserType
        {
            get { return userType; }
            set { userType = value; }
        }

        public Guid UserGUID
        {
            get { return userGuid; }
        }

        public Guid PCGUID
        {
            get { return pc_guid; }
        }

        public Guid ESGUID
        {
            get { return es_guid; }
        }

        public string InstallationName
        {
            get { return installationName; }
        }

        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        public bool NeedsPasswordReset
        {
            get { return needsPasswordReset; }
            set { needsPasswordReset = value; }
        }

        public bool NeedsNewPassword
        {
            get { return needsNewPassword; }
            set { needsNewPassword = value; }
        }

        public bool PasswordExpired
        {
            get { return passwordExpired; }
            set { passwordExpired = value; }
        }

        public bool UserIsSelected
        {
            get { return this.userSelected; }
            set { this.userSelected = value; }
        }

        /// <summary>
        /// Tests bit 1 of the passed user's rights. A null user throws NullReferenceException when
        /// UserRights is read.
        /// </summary>
        public bool IsAdministrator(User user)
        {
            if (IsBitOn(user.UserRights, 1))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Same test as above on a raw rights value, for callers that have no User.
        /// </summary>
        public bool IsAdministrator(int userRights)
        {
            if (IsBitOn(userRights, 1))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Positions 2 to 8 are spread across these checks. For rights 5 (binary 101), only
        /// IsAdministrator and CanSetStopDownloadRestrictions return true.
        /// </summary>
        public bool CanInitialiseLogger(User user)
        {
            if (IsBitOn(user.UserRights, 2))
            {
                return true;
            }
            else
                return false;
        }

        public bool CanSetStopDownloadRestrictions(User user)
        {
            if (IsBitOn(user.UserRights, 3))
            {
                return true;
            }
            else
                return false;
        }

        public bool CanStopDownloadLogger(User user)
        {
            if (IsBitOn(user.UserRights, 4))
            {
                return true;
            }
            else
                return false;
        }
        public bool CanAddEditComments(User user)
        {
            if (IsBitOn(user.UserRights, 5))
            {
                return true;
            }
            else
                return false;
        }
        public bool CanExportData(User user)
        {
            if (IsBitOn(user.UserRights, 6))
            {
                return true;
            }
            else
                return false;
        }

        public bool CanApproveUnaproveData(User user)
        {
            if (IsBitOn(user.UserRights, 7))
            {
                return true;
            }
            else
                return false;
        }

        public bool CanViewExportAudit(User user)
        {
            if (IsBitOn(user.UserRights, 8))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Shifts the 1-based bit down to position 0 and masks it. For valin 6 and bit 2, 6
        /// &gt;&gt; 1 is 3 and 3 &amp; 1 is 1, so the result is true. C# uses only the low five
        /// bits of an int shift count, so bit 0 shifts by 31 and tests the sign bit, and bit 33
        /// wraps back to bit 1.
        /// </summary>
        public bool IsBitOn(int valin, short bit)
        {
            if (((valin >> (bit - 1)) & 1) == 1)
                return true;
            else
                return false;
        }
    }
}
