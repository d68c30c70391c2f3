/*
 * Stores remembered login names and passwords in LocalSavedUser rows and checks them. Callers can
 * list the rows, test a name and password pair, insert or change a password, and delete by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DrareVik.Client.Database.Entity;
using DrareVik.Client.Database.Repository;

namespace DrareVik.Client.Database.Service.Impl;

public class LocalSavedUserService : BaseService, ILocalSavedUserService
{
    private readonly IRepository<LocalSavedUser> localSavedUserDao;

    public LocalSavedUserService(IRepositoryFactory repositoryFactory, Context context) : base(repositoryFactory, context) 
    {
        localSavedUserDao = CreateRepository<LocalSavedUser>();
    }

    public List<LocalSavedUser> All()
    {
        var rt = new List<LocalSavedUser>();

        // A null result from the repository becomes an empty list, so callers always receive a
        // list.
        var users = localSavedUserDao.GetAll();
        if (users == null)
        {
            return rt;
        }

        rt.AddRange(users);
        return rt;
    }

    /// <summary>
    /// Delete user with userName which under Name.
    /// </summary>
    /// <param name="userName">User name</param>
    public void Delete(string userName)
    {
        // Removes every row whose Name equals userName, so duplicate rows for one name are removed
        // together.
        localSavedUserDao.Delete(u => u.Name == userName, true);
    }

    /// <summary>
    /// Login
    /// </summary>
    /// <param name="userName">User name</param>
    /// <param name="password">User password</param>
    /// <returns>Login status</returns>
    public  bool Login(string userName, string password)
    {
        // Returns true only when some row matches both the name and the password exactly as given.
        return localSavedUserDao.Any(u => u.Name == userName && u.Password == password);
    }

    /// <summary>
    /// Save
    /// </summary>
    /// <param name="userName">User name</param>
    /// <param name="password">User password</param>
    public void SaveOrUpdate(string userName, string password)
    {
        try 
        {
            // Looks up by name only. A missing user is added, an unchanged password ends the call
            // without writing, and a different password replaces the stored one.
            var localSavedUser = localSavedUserDao.FirstOrDefault(u => u.Name == userName);
            try
            {
                if (localSavedUser == null)
                {
                    localSavedUserDao.Add(new LocalSavedUser
                    {
                        Name = userName,
                        Password = password,
                    }, true);
                }
                else
                {
                    if (localSavedUser.Password == password)
                    {
                        return;
                    }

                    localSavedUser.Password = password;
                    localSavedUserDao.Update(localSavedUser, true);
                }
            }
            catch (Exception) 
            {
                // A failure while adding or updating is rolled back here and not passed on, so the
                // caller returns normally. Only a failure in the lookup reaches the outer catch.
                localSavedUserDao.Rollback();
            }
        }
        catch
        {
            throw;
        }
    }
}
