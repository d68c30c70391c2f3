/*
 * Declares storage operations on MediaPlayList entries: listing, adding, updating, deleting, and
 * saving the order of a whole collection.
 */
using DrareVik.Client.Database.Entity;

namespace DrareVik.Client.Database.Service;

public interface IFilePlayService
{
    void UpdateOrder(ICollection<MediaPlayList> filePlay);
    void Update(MediaPlayList filePlay);
    void AddFilePlay(MediaPlayList filePlay);
    void Delete(MediaPlayList filePlay);
    List<MediaPlayList> All();
}
