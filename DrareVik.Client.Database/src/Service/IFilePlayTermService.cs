/*
 * Returns the MediaPlayTerm entries for the id passed to GetByTaskId.
 */
using DrareVik.Client.Database.Entity;

namespace DrareVik.Client.Database.Service;

public interface IFilePlayTermService
{
    IEnumerable<MediaPlayTerm> GetByTaskId(int id);
}
