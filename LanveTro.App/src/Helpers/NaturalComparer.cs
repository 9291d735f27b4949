/*
 * Orders strings naturally by splitting each into alternating runs of digits and non-digits and
 * comparing them pair by pair. The first pair that differs decides; when all shared runs tie, the
 * string with fewer runs comes first.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace LanveTro.App.Helpers
{
    /// <summary>
    /// Compares runs of digits by their value and other text by the culture, so "2" comes before "10" and
    /// "A9" before "A10". Null comes first.
    /// </summary>
    public class NaturalComparer : IComparer<string>
    {
        private static readonly Regex Runs = new Regex(@"\d+|\D+");
        private readonly CultureInfo _culture;

        public NaturalComparer(CultureInfo culture)
        {
            _culture = culture;
        }

        public int Compare(string x, string y)
        {
            // Two nulls are equal; x null and y "a" gives 0 - 1 = -1.
            if (x == null || y == null)
                return (x == null ? 0 : 1) - (y == null ? 0 : 1);

            var xRuns = Runs.Matches(x);
            var yRuns = Runs.Matches(y);
            for (var i = 0; i < xRuns.Count && i < yRuns.Count; i++)
            {
                var a = xRuns[i].Value;
                var b = yRuns[i].Value;
                // Only two digit runs compare by value; a digit run against text uses the culture
                // ignoring case, so "a" and "A" tie.
                var result = char.IsDigit(a[0]) && char.IsDigit(b[0])
                    ? CompareNumbers(a, b)
                    : string.Compare(a, b, _culture, CompareOptions.IgnoreCase);
                if (result != 0)
                    return result;
            }
            return xRuns.Count.CompareTo(yRuns.Count);
        }

        private static int CompareNumbers(string a, string b)
        {
            // Leading zeros are dropped, so "007" equals "7"; then the longer run is the bigger
            // number ("10" against "9" is 2 against 1 digits), and equal lengths compare digit by
            // digit, so long runs never need parsing.
            a = a.TrimStart('0');
            b = b.TrimStart('0');
            return a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
        }
    }
}
