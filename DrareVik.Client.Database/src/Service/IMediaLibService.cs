/*
 * Declares lookups and changes for MediaLib entries: all of them, by id, by name, and one found
 * from a library name and a user id.
 */
using DrareVik.Client.Database.Entity;

namespace DrareVik.Client.Database.Service;

public interface IMediaLibService
{
    List<MediaLib> GetAll();
    MediaLib Add(MediaLib item);
    void Update(MediaLib mediaLib);
    void Delete(MediaLib mediaLib);
    MediaLib GetById(int id);
    MediaLib GetByName(string name);
    MediaLib GetCapturedDirectory(string libName, int userId);
}
