/*
 * Looks up MediaPlayTerm records by their owning MediaPlayId, using a repository built once from
 * the base service's factory and context.
 */
using System.Collections.Generic;
using DrareVik.Client.Database.Entity;
using DrareVik.Client.Database.Repository;

namespace DrareVik.Client.Database.Service.Impl;

public class FilePlayTermService : BaseService, IFilePlayTermService
{
    #region ˷

    /// <summary>
    /// IPCASݷ
    /// </summary>
    private readonly IRepository<MediaPlayTerm> filePlayTermDao;

    /// <summary>
    /// 캯
    /// </summary>
    /// <param name="repositoryFactory">ݿ⹫</param>
    /// <param name="ipcastContext">ݿ<</param>
    public FilePlayTermService(IRepositoryFactory repositoryFactory, Context ipcastContext) : base(repositoryFactory, ipcastContext)
    {
        // The repository is created once here, after the base constructor has run, and every query
        // on this service reuses it.
        filePlayTermDao = CreateRepository<MediaPlayTerm>();
    }

    #endregion ˷

    public IEnumerable<MediaPlayTerm> GetByTaskId(int id)
    {
        // The id passed in is matched against each term's MediaPlayId.
        return filePlayTermDao.Where(t => t.MediaPlayId == id);
    }
}
