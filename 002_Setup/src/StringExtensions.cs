/*
 * String helpers for registry values and product names that tolerate a null receiver, returning
 * false, -1 or an empty array instead of throwing. Equality ignores case ordinally, while searches
 * ignore case using the invariant culture.
 */
using System;

namespace Setup
{
    public static class StringExtensions
    {
        public static int WordCount(this String str)
        {
            if (str == null)
                return -1;

            return str.SplitRemoveEmptyEntries(' ').Length;

        }
        public static bool IgnoreCaseEquals(this String str, String strToCompare)
        {
            if (str == null)
                return false;
            return str.Equals(strToCompare, StringComparison.OrdinalIgnoreCase);
        }
        public static int IgnoreCaseIndexOf(this String str, String strToSearch)
        {
            if (str == null)
                return -1;

            return str.IndexOf(strToSearch, StringComparison.InvariantCultureIgnoreCase);
        }
        /// <summary>
        /// Returning an empty array for null lets callers test Length without a null check.
        /// </summary>
        public static string[] SplitRemoveEmptyEntries(this String str, params char[] separators)
        {
            if (str == null)
                return new string[] { };

            return str.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// True only when every term occurs somewhere in str, in any order; an empty array gives
        /// true. Every term is checked, even after one has failed.
        /// </summary>
        public static bool IgnoreCaseContains(this String str, String[] strToSearch)
        {
            if (str == null)
                return false;
            bool result = true;
            foreach (var item in strToSearch)
            {
                if (str.IgnoreCaseIndexOf(item) < 0)
                    result = false;
            }

            return result;
        }
        public static bool IgnoreCaseContains(this String str, String strToSearch)
        {
            if (str == null)
                return false;
            if (str.IgnoreCaseIndexOf(strToSearch) >= 0)
                return true;

            return false;
        }
    }
}
