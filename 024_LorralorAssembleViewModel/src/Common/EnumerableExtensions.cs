namespace Lorralor.Assemble.ViewModel.Common
{
    using System;
    using System.Collections.Generic;

    public static class EnumerableExtensions
    {
        /// <summary>
        /// The first item of each key, in the order of source.
        /// </summary>
        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            foreach (var item in source)
            {
                if (seen.Add(keySelector(item)))
                    yield return item;
            }
        }

        /// <summary>
        /// Compares two dotted version numbers part by part ("5.10" is above "5.9"); a missing
        /// part counts as 0.
        /// </summary>
        public static int CompareVersionNumbers(this string version, string other)
        {
            string[] a = (version ?? string.Empty).Split('.');
            string[] b = (other ?? string.Empty).Split('.');
            for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                int x, y;
                int.TryParse(i < a.Length ? a[i] : "0", out x);
                int.TryParse(i < b.Length ? b[i] : "0", out y);
                if (x != y)
                    return x.CompareTo(y);
            }
            return 0;
        }

        /// <summary>
        /// The single-bit members of a flags enum that are set in value.
        /// </summary>
        public static IEnumerable<Enum> GetIndividualFlags(this Enum value)
        {
            foreach (Enum flag in Enum.GetValues(value.GetType()))
            {
                ulong bits = Convert.ToUInt64(flag);
                if (bits != 0 && (bits & (bits - 1)) == 0 && value.HasFlag(flag))
                    yield return flag;
            }
        }
    }
}
