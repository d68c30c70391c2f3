/*
 * Hands out a repository for any entity class with a parameterless constructor.
 */
using DrareVik.Client.Database.Repository;

namespace DrareVik.Client.Database.Service;

public interface IBaseService
{
    IRepository<T> CreateRepository<T>() where T : class, new();
}
