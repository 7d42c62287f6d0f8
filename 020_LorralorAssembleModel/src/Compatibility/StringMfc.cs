using System.Text.RegularExpressions;

namespace Lorralor.Assemble.Model.Compatibility
{
    /// <summary>
    /// String formatting for message texts: {n} takes the n-th text, and a placeholder without a
    /// text stays empty instead of failing.
    /// </summary>
    public static class StringMfc
    {
        private static readonly Regex Placeholder = new Regex(@"\{(\d+)\}");

        public static string Format(string format, string[] args)
        {
            if (format == null)
                return string.Empty;
            return Placeholder.Replace(format, m =>
            {
                int i = int.Parse(m.Groups[1].Value);
                return args != null && i < args.Length ? args[i] ?? string.Empty : string.Empty;
            });
        }
    }
}
