/*
 * Returns the MediaPlayFile entries for the id passed to GetByTaskId.
 */
using DrareVik.Client.Database.Entity;

namespace DrareVik.Client.Database.Service;

public interface IFilePlayFileService
{
    IEnumerable<MediaPlayFile> GetByTaskId(int id);
}
