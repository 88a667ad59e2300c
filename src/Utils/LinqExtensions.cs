/*
 * Small LINQ-style helpers: membership tests written as item.IsIn(...), plus eager iteration with
 * or without a running index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonResource.Utils
{
    public static class LinqExtensions
    {
        /// <summary>
        /// Allows inline lists, e.g. x.IsIn(1, 2, 3).
        /// </summary>
        public static bool IsIn<T>(this T item, params T[] list) => list.Contains(item);

        public static bool IsIn<T>(this T item, IEnumerable<T> list) => list.Contains(item);

        public static void ForEach<T>(this IEnumerable<T> list, Action<T> action)
        {
            foreach (var item in list)
                action(item);
        }

        /// <summary>
        /// The index starts at 0 and increases by one for each item in enumeration order.
        /// </summary>
        public static void For<T>(this IEnumerable<T> list, Action<int, T> action)
        {
            int i = 0;
            foreach (var item in list)
                action(i++, item);
        }
    }
}
