namespace SytaVanUSBSecure
{
    /// <summary>
    /// State shared by the whole program: the loaded settings and the logged-in user.
    /// </summary>
    public static class globalClass
    {
        /// <summary>
        /// Rights of an administrator: bit 1 (administrator) with every other right, bits 2 to 8.
        /// </summary>
        public const int ADMINRIGHTSVALUE = 255;

        /// <summary>
        /// When true, database errors are also shown in a message box.
        /// </summary>
        public static bool DBDEBUGMODE = false;

        public static bool MainDatabaseNotFound = false;

        public static int loggertype = 0;

        public static MainSoftwareSettings MainSoftwareSettings { get; set; }

        /// <summary>
        /// Null when no administrator e-mail addresses have been entered.
        /// </summary>
        public static SMTPAdminSettings SMTPSettings { get; set; }

        public static User LoggedInUser { get; set; }
    }
}
