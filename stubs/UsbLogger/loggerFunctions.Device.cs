// Stand-in for the USB data logger, which can't be had here: it answers as a connected logger
// that holds no start or stop record (empty text, empty GUIDs, default dates). It is compiled
// into the main program as the device half of loggerFunctions.
using System;

namespace SytaVanUSBSecure
{
    static partial class loggerFunctions
    {
        public static string GetStartCompanyName() { return ""; }
        public static string GetStartInstallationName() { return ""; }
        public static string GetStartUserFullName() { return ""; }
        public static Guid GetStartUSERGUID() { return Guid.Empty; }
        public static Guid GetStartPCGUID() { return Guid.Empty; }
        public static Guid GetStartESGUID() { return Guid.Empty; }
        public static DateTime getInitialisedDateSecure() { return new DateTime(); }

        public static string GetStopCompanyName() { return ""; }
        public static string GetStopInstallationName() { return ""; }
        public static string GetStopUserFullName() { return ""; }
        public static Guid GetStopUSERGUID() { return Guid.Empty; }
        public static Guid GetStopPCGUID() { return Guid.Empty; }
        public static Guid GetStopESGUID() { return Guid.Empty; }
        public static DateTime getStopDateSecure() { return new DateTime(); }
    }
}
