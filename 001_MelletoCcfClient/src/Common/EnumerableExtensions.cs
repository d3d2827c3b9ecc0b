using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Melleto.CcfClient.Common
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Converts an iEnumerable to an observable collection.
        /// </summary>
        /// <typeparam name="T">The type of elements to enumerate.</typeparam>
        /// <param name="collection">iEnumerable to enumerate.</param>
        /// <returns>An ObservableCollection of the enumerated type.</returns>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> collection)
        {
            var oc = new ObservableCollection<T>();
            // Items are added in enumeration order and the source is enumerated once; an empty
            // sequence gives an empty collection.
            foreach (var item in collection) oc.Add(item);
            return oc;
        }


    }
}
