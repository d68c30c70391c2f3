/*
 * Wraps one EF Core DbSet of entity type T, taken from a shared Context, and offers add, delete,
 * update, query, aggregate and transaction calls on it. Most reads go through AsNoTracking, so the
 * entities they return are not tracked by the context; TrackEntities, GetById, Sum and the paged
 * Where overloads use the tracked set instead. Each write takes an isSave flag: true calls
 * SaveChanges at once, and false leaves the change pending for a later save. That lets several
 * calls share one save, or one transaction opened with BeginTransaction and closed with Commint or
 * Rollback. Dispose disposes the Context itself.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Unicode;

namespace DrareVik.Client.Database.Repository.Impl
{
    public class Repository<T> : IRepository<T>, IDisposable where T : class
    {
        /// <summary>
        /// The context comes from the caller and may be shared with other repositories; Dispose
        /// ends it for all of them.
        /// </summary>
        private Context _dbContext;
        private readonly DbSet<T> _dbSet;
        public Repository(Context myDbContext)
        {
            _dbContext = myDbContext;
            // The DbSet is fetched once here and used by every method below.
            _dbSet = _dbContext.Set<T>();
        }


        /// <summary>
        /// 开始事务
        /// </summary>
        /// <param name="isolationLevel">数据的隔离级别</param>
        public void BeginTransaction(System.Data.IsolationLevel isolationLevel = System.Data.IsolationLevel.Unspecified)
        {
            if (_dbContext.Database.CurrentTransaction == null) //判断当前事务是否为空，不为空表示存在一个事务，开启事务会抛异常。
                _dbContext.Database.BeginTransaction(isolationLevel);
        }
        /// <summary>
        /// 提交事务
        /// </summary>
        public void Commint()
        {
            // With no open transaction this does nothing, and changes already saved stay saved. If
            // Commit throws, the transaction is rolled back and the error is passed on to the
            // caller.
            var transaction = _dbContext.Database.CurrentTransaction;
            if (transaction != null)
            {
                try
                {
                    transaction.Commit();
                }
                catch (Exception)
                {
                    transaction.Rollback(); //回滚事务
                    throw;
                }
            }
        }
        /// <summary>
        /// 回滚事务
        /// </summary>
        public void Rollback()
        {
            // Does nothing when no transaction is open; otherwise it discards every save made
            // since BeginTransaction.
            if (_dbContext.Database.CurrentTransaction != null)
                _dbContext.Database.CurrentTransaction.Rollback();
        }
        //保存数据
        public int SaveChanges()
        {
            // Saves every pending change in the shared context, not only changes to this entity
            // type, and returns the count EF reports.
            return _dbContext.SaveChanges();
        }
        public IQueryable<T> Entities
        {
            // Each read builds a new untracked query, so changes to the entities it returns are
            // only written after passing them to Update.
            get { return _dbSet.AsNoTracking(); }
        }
        public IQueryable<T> TrackEntities
        {
            // Queries the tracked set, so changes to the entities returned here are written by the
            // next SaveChanges.
            get { return _dbSet; }
        }
        //添加项目
        //1.删除使用主键删除，对删除项目不进行判断
        //3.多实体删除，进行删除之前进行筛选
        //4.批量删除
        //方法重载
        public T Add(T entity, bool isSave = true)
        {
            // Returns the same instance that was passed in; after a save, a key generated by the
            // database is filled in on it.
            _dbSet.Add(entity);
            if (isSave)
                SaveChanges();
            return entity;
        }
        public void AddRange(IEnumerable<T> entities, bool isSave = true)
        {
            _dbSet.AddRange(entities);
            if (isSave)
                SaveChanges();
        }

        public void Delete(object id, bool isSave = true)
        {
            // Find looks among the tracked entities before querying the database; when no row has
            // this id it yields null, and Remove then throws.
            _dbSet.Remove(_dbSet.Find(id));
            if (isSave)
                SaveChanges();
        }
        public void Delete(T entity, bool isSave = true)
        {
            // A detached entity is attached and marked Deleted; its row is removed on the next
            // save.
            _dbSet.Remove(entity);
            if (isSave)
                SaveChanges();
        }
        public void Delete(bool isSave = true, params T[] entities)
        {
            // A null or empty array removes nothing, but SaveChanges still runs when isSave is
            // true.
            if (entities != null && entities.Length > 0)
                _dbSet.RemoveRange(entities);
            if (isSave)
                SaveChanges();
        }
        public void Delete(Expression<Func<T, bool>> where, bool isSave = true)
        {
            // ToArray runs the query first, so the matching rows are loaded and tracked, and only
            // then marked for removal.
            var entities = _dbSet.Where(where).ToArray();
            if (entities != null && entities.Length > 0)
                _dbSet.RemoveRange(entities);
            if (isSave)
                SaveChanges();
        }

        public void Update(T entity, bool isSave = true)
        {
            try
            {
                var odEntity = _dbContext.Entry(entity);
                // Only a detached entity, such as one read through Entities, needs attaching; an
                // entity that is already tracked is saved as it stands.
                if (odEntity.State == EntityState.Detached)
                {
                    // Another instance with the same key still tracked (e.g. since its Add) would refuse this one.
                    var tracked = _dbSet.Local.FindEntryUntyped(odEntity.Metadata.FindPrimaryKey().Properties.Select(p => odEntity.Property(p.Name).CurrentValue));
                    // The key values are read from the incoming entity: with an Id of 5, a tracked
                    // instance whose Id is 5 is detached so this one can take its place.
                    if (tracked != null)
                        tracked.State = EntityState.Detached;
                    // Modified marks every column, so the whole row is written from this instance
                    // and not only the changed fields.
                    odEntity.State = EntityState.Modified;
                }
                if (isSave)
                    SaveChanges();
                // After a save the entity is left untracked, so another instance with the same
                // key can be attached later. With isSave false it stays Modified for the later SaveChanges.
                if (isSave)
                    odEntity.State = EntityState.Detached;
            }
            catch (Exception)
            {
                // The failed change is not kept for the next save, and the caller sees the error.
                _dbContext.Entry(entity).State = EntityState.Detached;
                throw;
            }
        }
        public void Update(bool isSave = true, params T[] entities)
        {
            // This overload does not look for other tracked instances with the same key, and the
            // entities stay tracked after the save.
            foreach (var entity in entities)
            {
                var odEntity = _dbContext.Entry(entity);
                if (odEntity.State == EntityState.Detached)
                {
                    odEntity.State = EntityState.Modified;
                }
            }
            if (isSave)
                SaveChanges();
        }

        /// <summary>
        /// 某个条件是否存在项目
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        public bool Any(Expression<Func<T, bool>> where)
        {
            // Runs as a single database query, so the predicate must be one EF can translate to
            // SQL.
            return _dbSet.AsNoTracking().Any(where);
        }
        public int Count()
        {
            return _dbSet.AsNoTracking().Count();
        }
        public int Count(Expression<Func<T, bool>> where)
        {
            return _dbSet.AsNoTracking().Count(@where);
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <typeparam name="TOrder"></typeparam>
        /// <param name="where"></param>
        /// <param name="order"></param>
        /// <param name="isDesc"></param>
        /// <returns></returns>
        public T FirstOrDefault(Expression<Func<T, bool>> where)
        {
            // Without an order, the row returned is whichever one the database yields first.
            return _dbSet.AsNoTracking().FirstOrDefault(where);
        }
        public T FirstOrDefault<TOrder>(Expression<Func<T, bool>> where, Expression<Func<T, TOrder>> order, bool isDesc = false)
        {
            // Sorting comes before the filter, so the first matching row in the sorted order is
            // returned; with isDesc true, that is the row with the largest order key.
            if (isDesc)
                return _dbSet.AsNoTracking().OrderByDescending(order).FirstOrDefault(where);
            else return _dbSet.AsNoTracking().OrderBy(order).FirstOrDefault(where);
        }


        /// <summary>
        /// 去重
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        public IQueryable<T> Distinct(Expression<Func<T, bool>> where)
        {
            return _dbSet.AsNoTracking().Where(where).Distinct();
        }


        /// <summary>
        /// 条件查询
        /// </summary>
        /// <typeparam name="TOrder">字段类型</typeparam>
        /// <param name="where">表达式条件</param>
        /// <param name="order">排序</param>
        /// <param name="isDesc">默认昇序</param>
        /// <returns></returns>
        public IQueryable<T> Where(Expression<Func<T, bool>> where)
        {
            // The query is returned without running, so callers can add more filters, ordering or
            // paging before it executes.
            return _dbSet.AsNoTracking().Where(where);
        }
        public IQueryable<T> Where<TOrder>(Expression<Func<T, bool>> where, Expression<Func<T, TOrder>> order, bool isDesc = false)
        {
            if (isDesc)
                return _dbSet.AsNoTracking().Where(where).OrderByDescending(order).Where(where);
            else return _dbSet.AsNoTracking().OrderBy(order).Where(where);
        }
        public IEnumerable<T> Where<TOrder>(Func<T, bool> where, Func<T, TOrder> order, int pageIndex, int pageSize, out int count, bool isDesc = false)
        {
            // These are plain Func delegates rather than expressions, so the count, filter, sort
            // and paging all run in memory over the set's rows. Pages count from 1: a pageIndex of
            // 2 with a pageSize of 10 skips 10 items and takes the next 10.
            count = _dbSet.AsNoTracking().Count(where);
            if (isDesc)
                return _dbSet.Where(where).OrderByDescending(order).Skip((pageIndex - 1) * pageSize).Take(pageSize);
            else return _dbSet.Where(where).OrderBy(order).Skip((pageIndex - 1) * pageSize).Take(pageSize);
        }

        /// <summary>
        ///分页查询
        /// </summary>
        /// <typeparam name="TOrder"></typeparam>
        /// <param name="where"></param>
        /// <param name="order"></param>
        /// <param name="pageIndex">当前页索引无偏移量</param>
        /// <param name="pageSize"></param>
        /// <param name="Count">查询总量</param>
        /// <param name="isDesc"></param>
        /// <returns></returns>
        public IQueryable<T> Where<TOrder>(Expression<Func<T, bool>> where, Expression<Func<T, TOrder>> order, int pageIndex, int pageSize, out int Count, bool isDesc = false)
        {
            // The total comes from a separate count query that runs before the page is fetched.
            // Pages count from 1: a pageIndex of 3 with a pageSize of 20 skips 40 rows.
            Count = this.Count(where);
            if (isDesc)
                return _dbSet.Where(where).OrderByDescending(order).Skip((pageIndex - 1) * pageSize).Take(pageSize);
            else return _dbSet.Where(where).OrderBy(order).Skip((pageIndex - 1) * pageSize).Take(pageSize);
        }


        /// <summary>
        /// 静态查询
        /// </summary>
        /// <returns></returns>
        public IQueryable<T> GetAll()
        {
            return _dbSet.AsNoTracking();
        }
        public IQueryable<T> GetAll<TOrder>(Expression<Func<T, TOrder>> order, bool isDesc = false)
        {
            if (isDesc)
                return _dbSet.AsNoTracking().OrderByDescending(order);
            else return _dbSet.AsNoTracking().OrderBy(order);
        }


        /// <summary>
        /// 获取实体
        /// </summary>
        /// <typeparam name="Ttype"></typeparam>
        /// <param name="id"></param>
        /// <returns></returns>
        public T GetById<Ttype>(Ttype id)
        {
            // Find returns a tracked instance, taken from the context's cache when it is already
            // loaded, or null when no row has this key.
            return _dbSet.Find(id);
        }

        /// <summary>
        /// 取最大值
        /// </summary>
        /// <typeparam name="Ttype"></typeparam>
        /// <param name="column"></param>
        /// <returns></returns>
        public Ttype Max<Ttype>(Expression<Func<T, Ttype>> column)
        {
            // Any is checked first because Max over no rows throws for a non-nullable column; an
            // empty table instead returns default, for example 0 for an int.
            if (_dbSet.AsNoTracking().Any())
            {
                return _dbSet.AsNoTracking().Max(column);
            }
            else
                return default(Ttype);
        }
        public Ttype Max<Ttype>(Expression<Func<T, Ttype>> column, Expression<Func<T, bool>> where)
        {
            // Two queries run: Any tests the filter first, then Max runs over the matching rows;
            // when nothing matches, default(Ttype) is returned.
            if (_dbSet.AsNoTracking().Any(where))
            {
                return _dbSet.AsNoTracking().Where(where).Max(column);
            }
            else
                return default(Ttype);
        }

        /// <summary>
        /// 取最小值
        /// </summary>
        /// <typeparam name="Ttype"></typeparam>
        /// <param name="column"></param>
        /// <returns></returns>
        public Ttype Min<Ttype>(Expression<Func<T, Ttype>> column)
        {
            // Follows the same pattern as Max: an empty table returns default(Ttype), for example
            // null for a string column.
            if (_dbSet.AsNoTracking().Any())
            {
                return _dbSet.AsNoTracking().Min(column);
            }
            else
                return default(Ttype);
        }

        public Ttype Min<Ttype>(Expression<Func<T, Ttype>> column, Expression<Func<T, bool>> where)
        {
            if (_dbSet.AsNoTracking().Any(where))
            {
                return _dbSet.AsNoTracking().Where(where).Min(column);
            }
            else
                return default(Ttype);
        }

        public Ttype Sum<Ttype>(Expression<Func<T, Ttype>> selector, Expression<Func<T, bool>> where) where Ttype : new()
        {
            // The result starts as a boxed int 0. Each test below compares Ttype with one numeric
            // type and, on a match, casts the selector to that exact expression type so EF's typed
            // Sum overload can run. For example, with Ttype int the selector becomes
            // Expression<Func<T, int>> and the boxed int result is unboxed at the end.
            Object result = 0;
            if (typeof(Ttype) == typeof(Nullable<decimal>))
            {
                result = _dbSet.Where(where).Sum(selector as Expression<Func<T, Nullable<decimal>>>);
            }

            if (typeof(Ttype) == typeof(decimal))
            {
                result = _dbSet.Where(where).Sum(selector as Expression<Func<T, decimal>>);
            }

            if (typeof(Ttype) == typeof(Nullable<double>))
            {
                result = _dbSet.Where(where).Sum(selector as Expression<Func<T, Nullable<double>>>);
            }

            if (typeof(Ttype) == typeof(double))
            {
                result = _dbSet.Where(where).Sum(selector as Expression<Func<T, double>>);
            }
            if (typeof(Ttype) == typeof(Nullable<float>))
            {
                result = _dbSet.Where(where).Sum(selector as Expression<Func<T, Nullable<float>>>);
            }
            if (typeof(Ttype) == typeof(float))
            {
                result = _dbSet.Where(where).Sum(selector as Expression<Func<T, float>>);
            }
            if (typeof(Ttype) == typeof(Nullable<int>))
            {
                result = _dbSet.Where(where).Sum(selector as Expression<Func<T, Nullable<int>>>);
            }

            if (typeof(Ttype) == typeof(int))
            {
                result = _dbSet.Where(where).Sum(selector as Expression<Func<T, int>>);
            }
            if (typeof(Ttype) == typeof(Nullable<long>))
            {
                result = _dbSet.Where(where).Sum(selector as Expression<Func<T, Nullable<long>>>);
            }
            if (typeof(Ttype) == typeof(long))
            {
                result = _dbSet.Where(where).Sum(selector as Expression<Func<T, long>>);
            }

            return (Ttype)result;
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Disposing here ends the context for every repository and caller that shares it.
            _dbContext.Dispose();
        }

        public string connectString()
        {
            // Returns the connection string of the database connection that underlies the context.
            return _dbContext.Database.GetDbConnection().ConnectionString;
        }
    }
}
