/*
 * Joins the items of a sequence into one string, placing the given separator between each item's
 * text.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace System.Linq
{
    public static class EnumerableExtensions
    {
        public static String ToString<T>(this IEnumerable<T> source, string seperator)
        {
            return String.Join<T>(seperator, source);
        }
    }
}
