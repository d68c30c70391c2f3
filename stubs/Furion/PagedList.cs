// Stand-in for Furion's paging (Furion.DatabaseAccessor.PagedList<T> and ToPagedList), which is not served.
// Written from the program's callers: one 1-based page of a query, with the page index, total count and page count.
namespace Furion.DatabaseAccessor
{
    public class PagedList<T>
    {
        public int PageIndex { get; set; }

        public int TotalCount { get; set; }

        public int TotalPages { get; set; }

        public IEnumerable<T> Items { get; set; }
    }

    public static class PagedQueryableExtensions
    {
        public static PagedList<T> ToPagedList<T>(this IQueryable<T> source, int pageIndex, int pageSize)
        {
            var totalCount = source.Count();
            return new PagedList<T>
            {
                PageIndex = pageIndex,
                TotalCount = totalCount,
                TotalPages = (int)Math.Ceiling(totalCount / (double)pageSize),
                Items = source.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList()
            };
        }
    }
}
