/*
 * Gives the zero-based index of the first element equal by object.Equals, or -1 if none; searching
 * 7 in 3,7,7 gives 1.
 */
using System.Collections.Generic;

namespace AiRAPI.Impl.Utils
{
    internal static class EnumerableUtil
    {
        internal static int IndexOf<T>(this IEnumerable<T> enumerable, T obj)
        {
            int i = 0;
            foreach (T t in enumerable)
            {
                if (Equals(t, obj))
                    return i;

                i++;
            }

            return -1;
        }
    }
}
