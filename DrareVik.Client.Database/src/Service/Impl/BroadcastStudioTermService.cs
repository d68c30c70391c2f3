/*
 * Service for TextPlayTerm entities: the constructor asks the base class for a repository over the
 * injected context and keeps it, and the class defines no other members.
 */
using DrareVik.Client.Database.Entity;
using DrareVik.Client.Database.Repository;

namespace DrareVik.Client.Database.Service.Impl;

public class BroadcastStudioTermService : BaseService, IBroadcastStudioTermService
{
    #region ˷

    /// <summary>
    /// IPCASݷ
    /// </summary>
    private readonly IRepository<TextPlayTerm> broadcastStudioTermDao;

    /// <summary>
    /// 캯
    /// </summary>
    /// <param name="repositoryFactory">ݿ⹫</param>
    /// <param name="ipcastContext">ݿ<</param>
    public BroadcastStudioTermService(IRepositoryFactory repositoryFactory, Context ipcastContext) : base(repositoryFactory, ipcastContext)
    {
        // This works because the base constructor has already stored the factory and the context.
        broadcastStudioTermDao = CreateRepository<TextPlayTerm>();
    }

    #endregion ˷
}
