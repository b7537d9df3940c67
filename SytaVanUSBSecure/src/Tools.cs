/*
 * Builds and sends email through System.Net.Mail using the server, credentials, port, SSL flag and
 * sender address held in globalClass.SMTPSettings. The full SendEmail overload does the work. The
 * shorter overloads fill in an empty attachment set or a synchronous send, and the shortest also
 * takes the recipient list from the settings. Callers learn of failure from the return value and
 * the errorref text, which is written only when something goes wrong. The settings are read on
 * every call, so a change to them applies to the next send.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.IO;

namespace SytaVanUSBSecure
{
    public class Tools
    {
        public Tools()
        {

        }

        /// <summary>
        /// An empty recipient list sends nothing and returns true, leaving errorref untouched. The
        /// sender address is taken from SMTPFromEmail in the settings.
        /// </summary>
        public bool SendEmail(string from, List<string> to, string subject, string message, bool highPriority, Dictionary<Stream, string> attachments, bool async, ref string errorref)
        {
            if (to.Count > 0)
            {
                try
                {
                    if (globalClass.SMTPSettings != null)
                    {
                        MailMessage omessage;
                        // The first address goes into the constructor and the loop below adds the
                        // rest, so a list of three puts to[0] here and to[1] and to[2] through the
                        // loop.
                        omessage = new MailMessage(globalClass.SMTPSettings.SMTPFromEmail, to[0], subject, message);

                        for (int i = 1; i < to.Count; i++)
                        {
                            omessage.To.Add(to[i]);
                        }

                        if (highPriority)
                            omessage.Priority = MailPriority.High;

                        // Each key is the stream the attachment is read from, and its value is the
                        // name given to Attachment. An empty dictionary adds nothing.
                        foreach (var item in attachments)
                            omessage.Attachments.Add(new Attachment(item.Key, item.Value));

                        SmtpClient client = new SmtpClient(globalClass.SMTPSettings.SMTPMailServerName, globalClass.SMTPSettings.SMTPOutgoingServerPort);
                        client.Credentials = new System.Net.NetworkCredential(globalClass.SMTPSettings.SMTPUsername, globalClass.SMTPSettings.SMTPPassword);
                        client.Port = globalClass.SMTPSettings.SMTPOutgoingServerPort;
                        client.EnableSsl = globalClass.SMTPSettings.EnabledSSLConnection;

                        // With an asynchronous send, failures come later through SmtpClient
                        // events, so the catch below sees only errors raised while the send is
                        // starting.
                        // The message and the client are disposed once the send has ended.
                        if (async)
                        {
                            client.SendCompleted += delegate { omessage.Dispose(); client.Dispose(); };
                            client.SendAsync(omessage, new object());
                        }
                        else
                        {
                            // Both objects are disposed when Send returns or throws.
                            using (omessage)
                            using (client)
                                client.Send(omessage);
                        }
                    }
                    else
                    {
                        errorref = "Email settings have not been entered";
                    }
                }
                catch (Exception ex)
                {
                    // Any error from building the message or sending it lands here. When the
                    // configured port is 465, a hint toward port 587 with SSL is appended to the
                    // exception text.
                    if (globalClass.SMTPSettings.SMTPOutgoingServerPort == 465)
                    {
                        errorref = ex.Message + "Instead of using port 465 it is recommended that you use port 587 with ssl checked";
                    }
                    else
                    {
                        errorref = ex.Message;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends synchronously with the given attachments.
        /// </summary>
        public bool SendEmail(string from, List<string> to, string subject, string message, bool highPriority, Dictionary<Stream, string> attachments, ref string errorref)
        {
            return SendEmail(from, to, subject, message, highPriority, attachments,false, ref errorref);
        }

        /// <summary>
        /// Sends with no attachments, either synchronously or asynchronously as chosen.
        /// </summary>
        public bool SendEmail(string from, List<string> to, string subject, string message, bool highPriority, bool async, ref string errorref)
        {
            return SendEmail(from, to, subject, message, highPriority, new Dictionary<Stream, string>(),async, ref errorref);
        }

        /// <summary>
        /// Sends synchronously with no attachments.
        /// </summary>
        public bool SendEmail(string from, List<string> to, string subject, string message, bool highPriority, ref string errorref)
        {
            return SendEmail(from, to, subject, message, highPriority, new Dictionary<Stream, string>(),false, ref errorref);
        }

        /// <summary>
        /// Takes both the sender and the recipient list from the stored SMTP settings. Without
        /// them it sets errorref and returns false, as nothing can be sent.
        /// </summary>
        public bool SendEmail(string subject, string message, bool highPriority, bool async, ref string errorref)
        {
            if (globalClass.SMTPSettings == null)
            {
                errorref = "Email settings have not been entered";
                return false;
            }
            // The stored list SMPTPTo is passed on, so if that list is empty the call returns true
            // and nothing is sent.
            return SendEmail(globalClass.SMTPSettings.SMTPFromEmail, globalClass.SMTPSettings.SMPTPTo, subject, message, highPriority, async, ref errorref);
        }
    }
}
