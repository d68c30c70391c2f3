/*
 * Keeps the list of known servers. It checks whether an address is stored, lists all entries, and
 * inserts or refreshes one entry keyed by its address.
 */
using System.Collections.Generic;
using System.Linq;
using DrareVik.Client.Database.Entity;
using DrareVik.Client.Database.Repository;
using DrareVik.Client.Database;

namespace DrareVik.Client.Database.Service.Impl;

public class ServerIPService : BaseService, IServerIPService
{
    #region ˷

    /// <summary>
    /// IPCASݷ
    /// </summary>
    private readonly IRepository<ServerIP> serverIPDao;

    /// <summary>
    /// 캯
    /// </summary>
    /// <param name="repositoryFactory">ݿ⹫</param>
    /// <param name="context">ݿ<</param>
    public ServerIPService(IRepositoryFactory repositoryFactory, Context context)  : base(repositoryFactory, context)
    {
        serverIPDao = CreateRepository<ServerIP>();
    }

    #endregion ˷

    #region ʵķ

    /// <summary>
    /// ѯǷ
    /// </summary>
    public bool Any(string ipAddress)
    {
        return serverIPDao.Any(s => s.IpAddress.Equals(ipAddress));
    }

    /// <summary>
    /// ѯ
    /// </summary>
    /// <returns>ί</returns>
    public List<ServerIP> GetAll()
    {
        try
        {
            return serverIPDao.GetAll().ToList();
        }
        catch
        {
            // Any failure while reading is caught and returned to the caller as an empty list.
            return new List<ServerIP>();
        }
    }

    public ServerIP Update(ServerIP serverIP)
    {
        if (serverIP == null) return null;
        try
        {
            // Matching is by IpAddress, so assigning that field below keeps the same value. Port
            // and online_time are the fields that actually change, and an address that is not
            // found is added as a new row.
            var ip = serverIPDao.TrackEntities.FirstOrDefault(ip => ip.IpAddress == serverIP.IpAddress);
            if (ip != null)
            {
                ip.IpAddress = serverIP.IpAddress;
                ip.Port = serverIP.Port;
                ip.online_time = serverIP.online_time;
                serverIPDao.SaveChanges();
            }
            else ip = serverIPDao.Add(serverIP , true);
            // Returns the tracked entity when one existed, otherwise whatever the repository's Add
            // returned.
            return ip;
        }
        catch
        {
            throw;
        }
    }

    #endregion ʵķ
}
