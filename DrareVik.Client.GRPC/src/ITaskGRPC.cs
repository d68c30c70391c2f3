/*
 * Declares the client contract for trigger tasks: deleting one, inserting one and returning the
 * result, and fetching pages filtered by an optional key.
 */
using DrareVik.Protobuf;
using System.Threading.Tasks;

namespace DrareVik.Client.GRPC
{
    /// <summary>
    /// 计划任务
    /// </summary>
    public interface ITaskGRPC
    {
        Task<bool> DeleteAsync(TriggerTaskInfo triggerTask);
        Task<PagedListDto> GetTaskPageAsync(int pageIndex, int pageSize,string key="");
        Task<TriggerTaskInfo> InsertTriggerTaskAsync(TriggerTaskInfo triggerTaskInfo);
    }
}
