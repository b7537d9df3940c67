/*
 * Holds the outgoing mail server settings and the administrator addresses that notifications go
 * to. All values are set once through the constructor, and every property has a private setter.
 */
using System.Collections.Generic;

namespace SytaVanUSBSecure
{
    /// <summary>
    /// The outgoing mail server and the administrators' addresses that notifications go to.
    /// </summary>
    public class SMTPAdminSettings
    {
        /// <summary>
        /// Stores every argument as given. The address list is kept by reference, so later changes
        /// to the caller's list show up in SMPTPTo.
        /// </summary>
        public SMTPAdminSettings(int emailSettingsId, List<string> adminEmails, string mailServerName, int outgoingServerPort, string username, string password, string fromEmail, bool enableSSL)
        {
            EmailSettingsId = emailSettingsId;
            SMPTPTo = adminEmails;
            SMTPMailServerName = mailServerName;
            SMTPOutgoingServerPort = outgoingServerPort;
            SMTPUsername = username;
            SMTPPassword = password;
            SMTPFromEmail = fromEmail;
            EnabledSSLConnection = enableSSL;
        }

        public int EmailSettingsId { get; private set; }
        /// <summary>
        /// The recipient list: the administrators' addresses passed to the constructor.
        /// </summary>
        public List<string> SMPTPTo { get; private set; }
        public string SMTPMailServerName { get; private set; }
        public int SMTPOutgoingServerPort { get; private set; }
        public string SMTPUsername { get; private set; }
        public string SMTPPassword { get; private set; }
        public string SMTPFromEmail { get; private set; }
        /// <summary>
        /// Whether the connection to the mail server uses SSL.
        /// </summary>
        public bool EnabledSSLConnection { get; private set; }
    }
}
