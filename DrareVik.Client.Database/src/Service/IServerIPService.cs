/*
 * Lists and updates ServerIP entries, and checks whether an address is present.
 */
using DrareVik.Client.Database.Entity;

namespace DrareVik.Client.Database.Service;

public interface IServerIPService
{
    bool Any(string ipAddress);
    List<ServerIP> GetAll();
    ServerIP Update(ServerIP serverIP);
}
