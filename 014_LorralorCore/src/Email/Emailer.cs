/*
 * Sends email over SMTP through one SmtpClient that is configured once in the constructor. The
 * SendSync and SendAsync overloads that take no sender use FromAddress instead. All sends go
 * through SendEmail, which builds a UTF-8 HTML MailMessage and passes it, with the shared client,
 * to a SendAction callback that decides how the message is transmitted. The synchronous path
 * disposes the attachments after sending or failing, while the asynchronous path returns as soon
 * as the send has started.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace Lorralor.Core.Email
{
    public class Emailer
    {
        private SmtpClient client;

        /// <summary>
        /// Default SMTP port is 25
        /// </summary>
        public const int DefaultSmtpPort = 25;

        /// <summary>
        /// Default send timeout is 100 seconds.
        /// </summary>
        public const int DefaultSendTimeout = 100000;

        /// <summary>
        /// Uses port 25, a 100 second timeout, no SSL and the default credentials, with user,
        /// password and domain left empty.
        /// </summary>
        public Emailer(string host)
            : this(host, DefaultSmtpPort, DefaultSendTimeout, false, true
            , String.Empty, String.Empty, String.Empty)
        { }

        /// <summary>
        /// Keeps the default port and timeout and passes an empty domain, so any explicit
        /// credential is built without one.
        /// </summary>
        public Emailer(string host, bool enableSsl
            , bool useDefaultcredentials, string user, string password)
            : this(host, DefaultSmtpPort, DefaultSendTimeout, enableSsl
            , useDefaultcredentials, user, password, string.Empty)
        { }

        public Emailer(string host, int port, int syncSendTimeout, bool enableSsl
            , bool useDefaultCredentials, string user, string password, string domain)
        {
            // Starts empty, so FromAddress must be set before using the overloads that omit the
            // sender, because MailAddress rejects an empty address.
            _fromAddress = String.Empty;

            client = new SmtpClient();

            client.Host = host;
            client.Port = port;
            client.Timeout = syncSendTimeout;
            client.EnableSsl = enableSsl;
            client.UseDefaultCredentials = useDefaultCredentials;

            // Explicit credentials are attached only when default credentials are off and a user
            // name is given; for example, useDefaultCredentials false with an empty user leaves
            // the client's credentials unset by this code.
            if (!useDefaultCredentials && !string.IsNullOrEmpty(user))
            {
                NetworkCredential cred = new NetworkCredential(user, password, domain);
                client.Credentials = cred;
            }
        }

        private string _fromAddress;
        public string FromAddress { get { return _fromAddress; } set { _fromAddress = value; } }
        /// <summary>
        /// Send email synchronously. This method might take up to 'Default SendTimeout' seconds 
        /// to return upon success.
        /// </summary>
        /// <param name="to">To-address(es)</param>
        /// <param name="subject">Email subject</param>
        /// <param name="messageBody">Email message</param>
        public void SendSync(string[] to, string subject, string messageBody, params Attachment[] attachments)
        {
            SendSync(FromAddress, to, subject, messageBody, attachments);
        }

        /// <summary>
        /// Send email synchronously. This method might take up to 'Default SendTimeout' seconds 
        /// to return upon success.
        /// </summary>
        /// <param name="from">From-address</param>
        /// <param name="to">To-address(es)</param>
        /// <param name="subject">Email subject</param>
        /// <param name="messageBody">Email message</param>
        public void SendSync(string from, string[] to, string subject, string messageBody, params Attachment[] attachments)
        {
            try
            {
                // The callback uses the blocking Send, so this returns only after the server
                // accepts the message or an exception occurs, bounded by client.Timeout.
                SendEmail(from, to, subject, messageBody, true, (client, message) =>
                {
                    //Synchronous send doesnt accept any method of error or destruction handling so we are manully managing diposing
                    try
                    {
                        client.Send(message);

                        // Attachments are disposed on success and on failure so their streams are
                        // released either way; on failure the original exception is rethrown after
                        // disposal.
                        foreach (var attch in message.Attachments)
                        {
                            attch.Dispose();
                        }
                    }
                    catch (Exception)
                    {
                        foreach (var attch in message.Attachments)
                        {
                            attch.Dispose();
                        }
                        throw;
                    }
                }, attachments);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void SendAsync(string to, string subject, string messageBody, params Attachment[] attachments)
        {
            SendAsync(FromAddress, to, subject, messageBody, attachments);
        }

        public void SendAsync(string from, string to, string subject, string messageBody, params Attachment[] attachments)
        {
            try
            {
                // Wraps the single address in a one-element array so the multi-recipient message
                // builder can be reused.
                SendEmail(from, new string[] { to }, subject, messageBody, true, (client, message) =>
                {
                    // SmtpClient.SendAsync starts the send and returns immediately, with null
                    // passed as the user state.
                    client.SendAsync(message, null);
                }, attachments);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void SendEmail(string from, string[] to, string subject
            , string messageBody, bool isHtml, SendAction invokehandler, Attachment[] attachments)
        {

            try
            {
                //Create a MailMessage object
                MailMessage message = new MailMessage();
                message.Subject = subject;
                message.Body = messageBody;
                message.From = new MailAddress(@from);

                // Each entry becomes a MailAddress, so one malformed or empty address throws
                // before anything is sent.
                foreach (string recipient in to)
                {
                    message.To.Add(new MailAddress(recipient));
                }

                // Both callers pass isHtml as true, so every message goes out as HTML with a UTF-8
                // subject and body.
                message.IsBodyHtml = isHtml;
                message.BodyEncoding = Encoding.UTF8;
                message.SubjectEncoding = Encoding.UTF8;

                // A null attachments array is skipped; the caller's Attachment objects are added
                // directly, so they are the same objects SendSync later disposes.
                if (attachments != null)
                {
                    foreach (Attachment atch in attachments)
                        message.Attachments.Add(atch);
                }

                // The callback decides the transport: a blocking send with cleanup, or a started
                // asynchronous send.
                invokehandler(client, message);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Callback signature that SendEmail uses to hand the built message and the shared client
        /// to the chosen send routine.
        /// </summary>
        private delegate void SendAction(SmtpClient client, MailMessage message);
    }
}
