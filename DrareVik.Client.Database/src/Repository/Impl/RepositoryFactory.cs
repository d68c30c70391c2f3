/*
 * Builds a new Repository for entity type T over the given Context on each call.
 */
using Microsoft.EntityFrameworkCore;

namespace DrareVik.Client.Database.Repository.Impl
{
    public class RepositoryFactory : IRepositoryFactory
    {
        public IRepository<T> CreateRepository<T>(Context myDbContext) where T : class
        {
            return new Repository<T>(myDbContext);
        }

    }
}
