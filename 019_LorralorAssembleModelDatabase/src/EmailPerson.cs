namespace Lorralor.Assemble.Model.Database
{
    using System;

    /// <summary>
    /// Plain settings holder with no link to the entity model; it pairs a user with the channels
    /// that user should be notified on.
    /// </summary>
    public class EmailPerson
    {
        private System.Guid _userID;

        /// <summary>
        /// Gets or sets the user ID.
        /// </summary>
        /// <value>The user ID.</value>
        public System.Guid UserID
        {
            get { return _userID; }
            set { _userID = value; }
        }

        private bool _sendEmail;

        /// <summary>
        /// Gets or sets a value indicating whether [send email].
        /// </summary>
        /// <value><c>true</c> if [send email]; otherwise, <c>false</c>.</value>
        public bool SendEmail
        {
            // SendEmail and SendSms are independent, so both, either or neither may be true.
            get { return _sendEmail; }
            set { _sendEmail = value; }
        }

        private bool _sendSms;

        /// <summary>
        /// Gets or sets a value indicating whether [send SMS].
        /// </summary>
        /// <value><c>true</c> if [send SMS]; otherwise, <c>false</c>.</value>
        public bool SendSms
        {
            get { return _sendSms; }
            set { _sendSms = value; }
        }

        /// <summary>
        /// Email, Email2 and Mobile may each be null; the flags above are not checked against them,
        /// so a send flag can be set with no address or number.
        /// </summary>
        private string _email;

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        private string _email2;

        /// <summary>
        /// Gets or sets the alternative email.
        /// </summary>
        /// <value>The alternative email.</value>
        public string Email2
        {
            get { return _email2; }
            set { _email2 = value; }
        }

        private string _mobile;

        /// <summary>
        /// Gets or sets the mobile.
        /// </summary>
        /// <value>The mobile.</value>
        public string Mobile
        {
            get { return _mobile; }
            set { _mobile = value; }
        }
    }
}
