/*
 * Declares storage operations on Text entities, with GetAll returning a query rather than a list.
 */
using DrareVik.Client.Database.Entity;

namespace DrareVik.Client.Database.Service;

public interface ITextService
{
    Text Add(Text text);
    bool Delete(Text text);
    IQueryable<Text> GetAll();
    void Save(Text text);
    void SaveChange(Text text);
}
