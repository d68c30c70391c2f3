/*
 * Base for the data services: it keeps the repository factory and the shared context, and hands
 * out repositories bound to that context so each service only asks for the entity type it needs.
 */
using Microsoft.EntityFrameworkCore;
using DrareVik.Client.Database.Repository;
using DrareVik.Client.Database.Repository.Impl;

namespace DrareVik.Client.Database.Service.Impl;

public class BaseService : IBaseService
{
    #region ˷

    /// <summary>
    /// Сֿ⹤
    /// </summary>
    private readonly IRepositoryFactory _repositoryFactory;

    /// <summary>
    /// ݿx
    /// </summary>
    private readonly Context _myDbContext;

    /// <summary>
    /// 캯
    /// </summary>
    /// <param name="repositoryFactory">Сֿ⹤</param>
    /// <param name="ipcastContext">ݿx</param>
    public BaseService(IRepositoryFactory repositoryFactory, Context ipcastContext)
    {
        _repositoryFactory = repositoryFactory;
        _myDbContext = ipcastContext;
    }

    #endregion ˷

    #region ʵķ

    /// <summary>
    /// <see cref="IBaseService.CreateRepository{T}"/>
    /// </summary>
    public IRepository<T> CreateRepository<T>() where T : class, new()
    {
        // Every repository created here receives the same context instance that was given to the
        // constructor.
        return _repositoryFactory.CreateRepository<T>(_myDbContext);
    }

    #endregion ʵķ
}
