using System;
using System.Globalization;

namespace Lorralor.Assemble.Model.Common
{
    /// <summary>
    /// Format providers of the runtime: UniCode formats numbers the same on every controller,
    /// whatever its culture.
    /// </summary>
    public static class Converters
    {
        public static readonly IFormatProvider UniCode = CultureInfo.InvariantCulture;
    }
}
