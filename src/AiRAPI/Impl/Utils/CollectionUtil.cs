/*
 * Appends items one Add at a time in enumeration order, so an ObservableCollection raises one
 * change event per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AiRAPI.Impl.Utils
{
    internal static class CollectionUtil
    {
        internal static void AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
