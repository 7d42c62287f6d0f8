/*
 * Holds the settings for sending mail: the SMTP host, port and SSL flag, the sender address, and
 * whether to use default credentials or a user name and password.
 */
namespace Lorralor.Assemble.Model.Database
{
        public class MailSettings
        {
            public MailSettings()
            {

            }
            public bool EmailDefaultCredential { get; set; }
            public string EmailFromAddress { get; set; }
            public int EmailPort { get; set; }
            public bool EmailSSL { get; set; }
            public string EmailUser { get; set; }
            public string EmailPassword { get; set; }
            public string Smtp { get; set; }
           
        }
     
}
