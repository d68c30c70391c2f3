// Stand-in for the AddRange extension that Prism.Wpf brings to collections; Prism is not served.
namespace System.Collections.ObjectModel
{
    public static class CollectionExtensions
    {
        public static Collection<T> AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            ArgumentNullException.ThrowIfNull(collection);
            ArgumentNullException.ThrowIfNull(items);
            foreach (var item in items)
                collection.Add(item);
            return collection;
        }
    }
}
