/*
 * Declares operations on locally saved users keyed by user name: list, delete, check a login, and
 * save or update.
 */
using DrareVik.Client.Database.Entity;

namespace DrareVik.Client.Database.Service;

public interface ILocalSavedUserService
{
    List<LocalSavedUser> All();
    void Delete(string userName);
    bool Login(string userName, string password);
    void SaveOrUpdate(string userName, string password);
}
