using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Windows.Controls;

namespace Lorralor.Assemble.View.Common.Rules
{
    /// <summary>
    /// The rule of the IP address fields: the text must be an IPv4 address in dotted form (four
    /// numbers 0-255).
    /// </summary>
    public class IPValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string text = value as string;
            IPAddress address;
            if (!string.IsNullOrEmpty(text) && text.Split('.').Length == 4 && IPAddress.TryParse(text, out address)
                && address.AddressFamily == AddressFamily.InterNetwork)
            {
                return ValidationResult.ValidResult;
            }
            return new ValidationResult(false, "IP");
        }
    }
}
