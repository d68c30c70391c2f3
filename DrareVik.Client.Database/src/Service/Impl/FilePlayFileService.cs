/*
 * Reads MediaPlayFile rows through a repository bound to the injected context and offers a lookup
 * of the files that belong to one media play.
 */
using System.Collections.Generic;
using DrareVik.Client.Database.Entity;
using DrareVik.Client.Database.Repository;

namespace DrareVik.Client.Database.Service.Impl;

public class FilePlayFileService : BaseService, IFilePlayFileService
{
    #region ˷

    /// <summary>
    /// IPCASݷ
    /// </summary>
    private readonly IRepository<MediaPlayFile> filePlayFileDao;

    /// <summary>
    /// 캯
    /// </summary>
    /// <param name="repositoryFactory">ݿ⹫</param>
    /// <param name="ipcastContext">ݿ<</param>
    public FilePlayFileService(IRepositoryFactory repositoryFactory, Context ipcastContext) : base(repositoryFactory, ipcastContext)
    {
        filePlayFileDao = CreateRepository<MediaPlayFile>();
    }

    #endregion ˷

    public IEnumerable<MediaPlayFile> GetByTaskId(int id)
    {
        // Returns every file whose MediaPlayId equals the given id, so a media play with no files
        // yields no items.
        return filePlayFileDao.Where(t => t.MediaPlayId == id);
    }
}
