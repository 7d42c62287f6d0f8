namespace Lorralor.Assemble.Model.Communication.CustomProtocol
{
    /// <summary>
    /// A modem phone number. An international number keeps its '+'; PartialNumber drops it and the
    /// country code 86 that the modem's own sending adds, so it is the number as the port's list
    /// holds it.
    /// </summary>
    public class SmsPhoneNumber
    {
        public const string CountryCode = "86";

        public SmsPhoneNumber(string number)
        {
            Number = (number ?? string.Empty).Trim().Replace(" ", string.Empty);
        }

        public string Number { get; }

        public bool IsInternational => Number.StartsWith("+");

        public string PartialNumber
        {
            get
            {
                if (!IsInternational)
                    return Number;
                string digits = Number.Substring(1);
                return digits.StartsWith(CountryCode) ? digits.Substring(CountryCode.Length) : digits;
            }
        }

        public override string ToString()
        {
            return Number;
        }
    }
}
