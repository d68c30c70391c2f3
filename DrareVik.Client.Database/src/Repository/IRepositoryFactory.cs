/*
 * Creates a repository of one entity class over a given Context.
 */
namespace DrareVik.Client.Database.Repository
{
    public interface IRepositoryFactory
    {
        IRepository<T> CreateRepository<T>(Context myDbContext) where T : class;
    }
}
