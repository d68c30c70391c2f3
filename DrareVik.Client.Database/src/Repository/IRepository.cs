/*
 * Declares generic data access for one entity class: transaction control, saving, query roots,
 * writes in several overloads, counting, lookups, ordered and paged queries, and aggregates. Every
 * writing method takes an isSave flag that defaults to true.
 */
using System.Linq.Expressions;

namespace DrareVik.Client.Database.Repository
{
    /// <summary>
    /// Generic repository over one entity set; implemented by <see cref="Impl.Repository{T}"/>.
    /// </summary>
    public interface IRepository<T> where T : class
    {
        void BeginTransaction(System.Data.IsolationLevel isolationLevel = System.Data.IsolationLevel.Unspecified);
        void Commint();
        void Rollback();
        int SaveChanges();
        IQueryable<T> Entities { get; }
        IQueryable<T> TrackEntities { get; }
        T Add(T entity, bool isSave = true);
        void AddRange(IEnumerable<T> entities, bool isSave = true);
        void Delete(object id, bool isSave = true);
        void Delete(T entity, bool isSave = true);
        /// <summary>
        /// Because params comes after the optional isSave, a caller passing entities positionally
        /// must pass the flag first.
        /// </summary>
        void Delete(bool isSave = true, params T[] entities);
        void Delete(Expression<Func<T, bool>> where, bool isSave = true);
        void Update(T entity, bool isSave = true);
        /// <summary>
        /// The same ordering applies here: isSave must be given before the entities unless the
        /// argument is named.
        /// </summary>
        void Update(bool isSave = true, params T[] entities);
        bool Any(Expression<Func<T, bool>> where);
        int Count();
        int Count(Expression<Func<T, bool>> where);
        T FirstOrDefault(Expression<Func<T, bool>> where);
        T FirstOrDefault<TOrder>(Expression<Func<T, bool>> where, Expression<Func<T, TOrder>> order, bool isDesc = false);
        IQueryable<T> Distinct(Expression<Func<T, bool>> where);
        IQueryable<T> Where(Expression<Func<T, bool>> where);
        IQueryable<T> Where<TOrder>(Expression<Func<T, bool>> where, Expression<Func<T, TOrder>> order, bool isDesc = false);
        /// <summary>
        /// Takes plain delegates rather than expression trees and so returns IEnumerable, unlike
        /// the overload below, which returns IQueryable. The total count comes back through the out
        /// parameter beside the page.
        /// </summary>
        IEnumerable<T> Where<TOrder>(Func<T, bool> where, Func<T, TOrder> order, int pageIndex, int pageSize, out int count, bool isDesc = false);
        IQueryable<T> Where<TOrder>(Expression<Func<T, bool>> where, Expression<Func<T, TOrder>> order, int pageIndex, int pageSize, out int Count, bool isDesc = false);
        IQueryable<T> GetAll();
        IQueryable<T> GetAll<TOrder>(Expression<Func<T, TOrder>> order, bool isDesc = false);
        T GetById<Ttype>(Ttype id);
        Ttype Max<Ttype>(Expression<Func<T, Ttype>> column);
        Ttype Max<Ttype>(Expression<Func<T, Ttype>> column, Expression<Func<T, bool>> where);
        Ttype Min<Ttype>(Expression<Func<T, Ttype>> column);
        Ttype Min<Ttype>(Expression<Func<T, Ttype>> column, Expression<Func<T, bool>> where);
        /// <summary>
        /// Unlike Max and Min, Sum has no overload without a filter, and it requires Ttype to have
        /// a parameterless constructor.
        /// </summary>
        Ttype Sum<Ttype>(Expression<Func<T, Ttype>> selector, Expression<Func<T, bool>> where) where Ttype : new();
        string connectString();
    }
}
