/*
 * Service for TextPlay entities: the constructor asks the base class for a repository over the
 * injected context and keeps it, and the class defines no other members.
 */
using DrareVik.Client.Database.Entity;
using DrareVik.Client.Database.Repository;

namespace DrareVik.Client.Database.Service.Impl;

public class BroadcastStudioService : BaseService, IBroadcastStudioService
{
    #region ˷

    /// <summary>
    /// IPCASݷ
    /// </summary>
    private readonly IRepository<TextPlay> broadcastStudioDao;

    /// <summary>
    /// 캯
    /// </summary>
    /// <param name="repositoryFactory">ݿ⹫</param>
    /// <param name="ipcastContext">ݿ<</param>
    public BroadcastStudioService(IRepositoryFactory repositoryFactory, Context ipcastContext) : base(repositoryFactory, ipcastContext)
    {
        // This works because the base constructor has already stored the factory and the context.
        broadcastStudioDao = CreateRepository<TextPlay>();
    }

    #endregion ˷
}
