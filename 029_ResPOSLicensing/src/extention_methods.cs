/*
 * Yields each element of a sequence. An exception from MoveNext or Current is passed to onError,
 * if one is given, and is otherwise ignored; enumeration then continues.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ResPOS.Licensing
{
    static partial class extention_methods
    {
        public static IEnumerable<T> SkipErrors<T>(this IEnumerable<T> src,Action<Exception> onError=null)
        {
            var en = src.GetEnumerator();
            while (true)
            {
                T elem;
                try
                {
                    if (!en.MoveNext()) break;
                    elem = en.Current;
                }
                catch (Exception e)
                {
                    if (onError != null) onError(e);
                    continue;
                }
                // The yield sits outside the try because C# does not allow yield return inside a
                // try that has a catch clause.
                yield return elem;
            }
        }
    }
}
