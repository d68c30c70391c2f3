/*
 * Maintains media playlists and their files. It numbers playlists and files by position, replaces
 * a stored playlist's name and file set inside a transaction, appends new playlists to the end of
 * the order, deletes by id, and loads everything sorted. Both repositories come from the base
 * factory, so they share the one ClientContext, which is also exposed through IpcasContext.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.EntityFrameworkCore;

using DrareVik.Client.Database.Entity;
using DrareVik.Client.Database.Impl;
using DrareVik.Client.Database.Repository;

using System.Data;

namespace DrareVik.Client.Database.Service.Impl;

public class FilePlayService : BaseService, IFilePlayService
{
    private readonly IRepository<MediaPlayList> filePlayDao;
    private readonly IRepository<MediaPlayFile> filePlayFileDao;

    /// <summary>
    /// 캯
    /// </summary>
    /// <param name="repositoryFactory">ݿ⹫</param>
    /// <param name="ipcasContext">ݿ<</param>
    public FilePlayService(IRepositoryFactory repositoryFactory, ClientContext ipcasContext) : base(repositoryFactory, ipcasContext)
    {
        filePlayDao = CreateRepository<MediaPlayList>();
        filePlayFileDao = CreateRepository<MediaPlayFile>();
        IpcasContext = ipcasContext;
    }

    public ClientContext IpcasContext { get; }

    /// <summary>
    /// Update playlist order.
    /// </summary>
    /// <param name="filePlay">Play list collection.</param>
    public void UpdateOrder(ICollection<MediaPlayList> filePlay)
    {
        // Numbers playlists by position from zero, so a collection of three gets Order 0, 1 and 2,
        // and each playlist is written as soon as it is numbered.
        var order = 0;

        foreach (var play in filePlay)
        {
            play.Order = order++;
            filePlayDao.Update(play, true);
        }
    }

    public void Update(MediaPlayList filePlay)
    {
        if (filePlay == null) return;

        // File order comes from each file's position in Files before anything is saved, so the
        // first file gets 0.
        var order = 0;
        foreach (var file in filePlay.Files)
        {
            file.Order = order++;
        }

        filePlayDao.BeginTransaction(IsolationLevel.ReadCommitted);
        try
        {
            // Loads the stored playlist with its files through the tracking set, so the name and
            // file changes made to it are picked up by SaveChanges.
            var old = filePlayDao.TrackEntities.Include(p => p.Files).FirstOrDefault(p => p.Id == filePlay.Id);
            old.Name = filePlay.Name;
            old.Files = filePlay.Files;
            filePlayDao.SaveChanges();
            filePlayDao.Commint();
        }
        catch
        {
            filePlayDao.Rollback();
            throw;
        }
    }

    public void AddFilePlay(MediaPlayList filePlay)
    {
        if (filePlay == null) return;

        var order = 0;
        foreach (var file in filePlay.Files)
        {
            file.Order = order++;
        }

        filePlayDao.BeginTransaction(IsolationLevel.ReadCommitted);

        try
        {
            // Places the new playlist after the existing ones by count, so with three playlists
            // stored the new one gets Order 4.
            filePlay.Order = filePlayDao.Entities.Count() + 1;
            filePlayDao.Add(filePlay, true);
        }
        catch
        {
            filePlayDao.Rollback();
            throw;
        }

        filePlayFileDao.Commint();
    }

    /// <summary>
    /// Delete play list.
    /// </summary>
    /// <param name="filePlay">Play list.</param>
    public void Delete(MediaPlayList filePlay)
    {
        filePlayDao.Delete(F => F.Id == filePlay.Id, true);
    }

    /// <summary>
    /// Query all data of play list.
    /// </summary>
    /// <returns>Play list collection.</returns>
    public List<MediaPlayList> All()
    {
        // Returns both the playlists and the files inside each playlist sorted by Order.
        return filePlayDao.Entities.Include(play => play.Files.OrderBy(f => f.Order)).OrderBy(p => p.Order).ToList();
    }
}
