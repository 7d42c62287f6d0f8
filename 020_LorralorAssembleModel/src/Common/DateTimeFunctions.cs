namespace DateNTimeFunktions
{
    /// <summary>
    /// Date and time texts of the time ports: the default format of their time-string outputs and
    /// the text shown when there is no time.
    /// </summary>
    public static class DateTimeFunctions
    {
        public const string DateTime_Format4Google_GMTDateTime = "yyyy-MM-ddTHH:mm:ssZ";

        public const string DateTime_Zero = "0000-00-00T00:00:00Z";
    }
}
