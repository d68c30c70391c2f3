/*
 * Manages Text rows. Adding stamps the creation and update times, deleting reports success as a
 * bool, Save copies the editable fields onto the stored row, and SaveChange flushes whatever is
 * already pending on the repository.
 */
using System;
using System.Linq;
using DrareVik.Client.Database.Entity;
using DrareVik.Client.Database.Repository;

namespace DrareVik.Client.Database.Service.Impl;

public class TextService : BaseService, ITextService
{
    #region ˷

    /// <summary>
    /// IPCASݷ
    /// </summary>
    private IRepository<Text> textDao;

    /// <summary>
    ///  ݿ
    /// </summary>
    private readonly Context context;

    /// <summary>
    /// 캯
    /// </summary>
    /// <param name="repositoryFactory">ݿ⹫</param>
    public TextService(IRepositoryFactory repositoryFactory, Context context) : base(repositoryFactory, context)
    {
        textDao = CreateRepository<Text>();
        this.context = context;
    }

    #endregion ˷

    #region TextServiceʵʷ

    /// <param name="text">ݶ</param>
    /// <returns>Ӻת</returns>
    public Text Add(Text text)
    {
        try
        {
            // The two times come from separate DateTime.Now calls, so they can differ by a tick or
            // more.
            text.CreateTime = DateTime.Now;
            text.UpdateTime = DateTime.Now;
            return textDao.Add(text, true);
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// ɾ
    /// </summary>
    /// <param name="text">Ҫɾݶ</param>
    /// <returns>Ƿɹɾ</returns>
    public bool Delete(Text text)
    {
        try
        {
            textDao.Delete(text, true);
            return true;
        }
        catch
        {
            // Any exception during the delete is reported as false rather than thrown.
            return false;
        }
    }

    /// <summary>
    /// ȡݿϢ
    /// </summary>
    /// <returns>ݿϢ</returns>
    public IQueryable<Text> GetAll()
    {
        return textDao.GetAll();
    }

    /// <summary>
    /// Save()
    /// </summary>
    /// <param name="text">ݶ</param>
    public void Save(Text text)
    {
        // Uses the tracking set so the edits below are written by SaveChanges. When no row has
        // this Id, nothing happens.
        var current = textDao.TrackEntities.FirstOrDefault(t => t.Id == text.Id);
        if (current != null)
        {
            current.TextPart = text.TextPart;
            current.Rate = text.Rate;
            current.Voice = text.Voice;
            // CreateTime keeps its stored value, and only UpdateTime is refreshed.
            current.UpdateTime = DateTime.Now;
            textDao.SaveChanges();
        }
    }

    /// <summary>
    /// , ĩ
    /// </summary>
    /// <param name="text">ݶ</param>
    public void SaveChange(Text text)
    {
        // The argument is not read; this only saves changes already made to tracked entities.
        textDao.SaveChanges();
    }

    #endregion TextServiceʵʷ
}
