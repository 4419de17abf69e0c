// Stand-in for UniLinq (Unity's LINQ): the query methods the game calls, forwarded to System.Linq.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UniLinq
{
    public static class Enumerable
    {
        public static IEnumerable<T> Where<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return System.Linq.Enumerable.Where(source, predicate);
        }

        public static IEnumerable<TResult> Select<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector)
        {
            return System.Linq.Enumerable.Select(source, selector);
        }

        public static T First<T>(this IEnumerable<T> source)
        {
            return System.Linq.Enumerable.First(source);
        }

        public static T FirstOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return System.Linq.Enumerable.FirstOrDefault(source, predicate);
        }

        public static T LastOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return System.Linq.Enumerable.LastOrDefault(source, predicate);
        }

        public static int Count<T>(this IEnumerable<T> source)
        {
            return System.Linq.Enumerable.Count(source);
        }

        public static T ElementAt<T>(this IEnumerable<T> source, int index)
        {
            return System.Linq.Enumerable.ElementAt(source, index);
        }

        public static IEnumerable<T> TakeWhile<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return System.Linq.Enumerable.TakeWhile(source, predicate);
        }

        public static IEnumerable<T> Reverse<T>(this IEnumerable<T> source)
        {
            return System.Linq.Enumerable.Reverse(source);
        }

        public static List<T> ToList<T>(this IEnumerable<T> source)
        {
            return System.Linq.Enumerable.ToList(source);
        }

        public static IOrderedEnumerable<T> OrderBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            return System.Linq.Enumerable.OrderBy(source, keySelector);
        }

        public static int Max<T>(this IEnumerable<T> source, Func<T, int> selector)
        {
            return System.Linq.Enumerable.Max(source, selector);
        }

        public static int Min<T>(this IEnumerable<T> source, Func<T, int> selector)
        {
            return System.Linq.Enumerable.Min(source, selector);
        }
    }
}
