/*
 * Declares a member-less service interface.
 */
namespace DrareVik.Client.Database.Service;

public interface IBroadcastStudioTermService
{
}
