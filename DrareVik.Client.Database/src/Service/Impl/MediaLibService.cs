/*
 * Gives create, read, update and delete access to MediaLib rows, plus lookups by id, by name, and
 * by name together with a user id.
 */
using System.Collections.Generic;
using DrareVik.Client.Database.Entity;
using DrareVik.Client.Database.Repository;

namespace DrareVik.Client.Database.Service.Impl;

public class MediaLibService : BaseService, IMediaLibService
{
    #region ˷

    /// <summary>
    /// IPCASݷ
    /// </summary>
    private readonly IRepository<MediaLib> mediaLibDao;

    /// <summary>
    /// 캯
    /// </summary>
    /// <param name="repositoryFactory">ݿ⹫</param>
    /// <param name="ipcastContext">ݿ<</param>
    public MediaLibService(IRepositoryFactory repositoryFactory, Context ipcastContext) : base(repositoryFactory, ipcastContext)
    {
        mediaLibDao = CreateRepository<MediaLib>();
    }

    #endregion ˷

    public List<MediaLib> GetAll()
    {
        var all = mediaLibDao.GetAll();
        var rt = new List<MediaLib>();
        // Copies the query result into a new list so the caller gets a materialized collection.
        rt.AddRange(all);
        return rt;
    }

    public MediaLib Add(MediaLib item)
    {
        return mediaLibDao.Add(item, true);
    }

    public void Update(MediaLib mediaLib)
    {
        mediaLibDao.Update(mediaLib, true);
    }

    public void Delete(MediaLib mediaLib)
    {
        // Only the Id of the argument is used to choose the rows to remove.
        mediaLibDao.Delete(m => m.Id == mediaLib.Id, true);
    }

    public MediaLib GetById(int id)
    {
        return mediaLibDao.GetById(id);
    }

    public MediaLib GetByName(string name)
    {
        // Returns the first library with that name, or null when none matches.
        return mediaLibDao.FirstOrDefault(m => m.Name == name);
    }

    //ɼĿ¼
    public MediaLib GetCapturedDirectory(string libName, int userId)
    {
        // Both the name and the owning user id must match, otherwise the result is null.
        return mediaLibDao.FirstOrDefault(l => l.Name == libName && l.UserId == userId);
    }
}
