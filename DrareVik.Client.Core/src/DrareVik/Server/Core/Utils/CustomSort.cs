using System.Collections.ObjectModel;

namespace DrareVik.Server.Core.Utils
{
    public static class CustomSortExtensions
    {
        /// <summary>
        /// Sorts the list in place, stably: by the items' own order (IComparable), or by the named property. An
        /// ObservableCollection is reordered with Move, so bound views keep their items.
        /// </summary>
        public static void CustomSort<T>(this IList<T> list, string propertyName = null)
        {
            var property = propertyName == null ? null : typeof(T).GetProperty(propertyName);
            var sorted = property == null ? list.OrderBy(x => x).ToList() : list.OrderBy(x => property.GetValue(x)).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                int current = i;
                while (!EqualityComparer<T>.Default.Equals(list[current], sorted[i]))
                    current++;
                if (current == i)
                    continue;
                if (list is ObservableCollection<T> collection)
                    collection.Move(current, i);
                else
                {
                    list.RemoveAt(current);
                    list.Insert(i, sorted[i]);
                }
            }
        }
    }
}
