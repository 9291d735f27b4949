using System;
using System.Collections.Generic;

namespace LanveTro.App.Helpers
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Escapes the text as one URL path segment, so "a/b c" gives "a%2Fb%20c".
        /// </summary>
        public static string PathEncode(this string segment)
        {
            return segment == null ? null : Uri.EscapeDataString(segment);
        }

        /// <summary>
        /// Sorts the list in place by the key, compared with the given comparer.
        /// </summary>
        public static void Sort<T>(this List<T> list, Func<T, string> keySelector, IComparer<string> comparer)
        {
            list.Sort((x, y) => comparer.Compare(keySelector(x), keySelector(y)));
        }
    }
}
