namespace Lorralor.Assemble.Model.Database
{
    /// <summary>
    /// This class contains all Data Storage Settings.
    /// The user can change these settings from within the application.
    /// </summary>
    public class DataStorageSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataStorageSettings"/> class.
        /// </summary>
        public DataStorageSettings()
        {
            // Only ExpireDateMonths gets a default; every other number starts at 0 and every
            // string at null until set.
            ExpireDateMonths = 3;
        }

        private string _serverHostname;

        /// <summary>
        /// The hostname of our SMTP server
        /// </summary>
        public string ServerHostname
        {
            // Despite the class name, this holds the SMTP server host used for sending mail.
            get { return _serverHostname; }
            set { _serverHostname = value; }
        }

        /// <summary>
        /// The field name differs from the property; EmailSendHour is documented as 0 to 23, but
        /// the setter accepts any int without checking.
        /// </summary>
        private int _serverHour;

        /// <summary>
        /// The hour the email is send; 0 to 23.
        /// </summary>
        public int EmailSendHour
        {
            // Nothing here enforces the 0 to 23 range, so callers reading this must handle
            // out-of-range values.
            get { return _serverHour; }
            set { _serverHour = value; }
        }

        private int _statisticFileDeleteDays;

        /// <summary>
        /// Statistic file delete days.
        /// </summary>
        public int StatisticFileDeleteDays
        {
            get { return _statisticFileDeleteDays; }
            set { _statisticFileDeleteDays = value; }
        }

        /// <summary>
        /// Count and delay are plain ints with no unit or range check; a value of 0 is stored as
        /// given.
        /// </summary>
        private int _connectTimeoutCount;

        /// <summary>
        /// Connect timeout count
        /// </summary>
        public int ConnectTimeoutCount
        {
            get { return _connectTimeoutCount; }
            set { _connectTimeoutCount = value; }
        }

        private int _connectTimeoutDelay;

        /// <summary>
        /// Connect timeout delay
        /// </summary>
        public int ConnectTimeoutDelay
        {
            get { return _connectTimeoutDelay; }
            set { _connectTimeoutDelay = value; }
        }

        private string _languageFile;

        /// <summary>
        /// Language file
        /// </summary>
        public string LanguageFile
        {
            get { return _languageFile; }
            set { _languageFile = value; }
        }

        private string _defaultEmailSubject;

        /// <summary>
        /// Gets or sets the default email subject.
        /// </summary>
        /// <value>The default email subject.</value>
        public string DefaultEmailSubject
        {
            get { return _defaultEmailSubject; }
            set { _defaultEmailSubject = value; }
        }

        private string _defaultSummaryEmailSubject;

        /// <summary>
        /// Gets or sets the default summary email subject.
        /// </summary>
        /// <value>The default summary email subject.</value>
        public string DefaultSummaryEmailSubject
        {
            get { return _defaultSummaryEmailSubject; }
            set { _defaultSummaryEmailSubject = value; }
        }

        /// <summary>
        /// Defaults to 3 from the constructor; a negative or zero value is stored unchanged.
        /// </summary>
        private int _expireDateMonths;

        /// <summary>
        /// Gets or sets the expire date months.
        /// </summary>
        /// <value>The expire date months.</value>
        public int ExpireDateMonths
        {
            get { return _expireDateMonths; }
            set { _expireDateMonths = value; }
        }
    }
}
