using DrareVik.Protobuf;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace DrareVik.Client.GRPC
{
    /// <summary>
    /// 闹铃广播GRPC接口
    /// </summary>
    public interface IRingGRPC
    {
        /// <summary>
        /// 保存闹铃任务
        /// </summary>
        /// <param name="ringTask"></param>
        /// <returns></returns>
        Task<Boolean> SaveTask(TimeTaskInfo ringTask);
        /// <summary>
        /// 获取所有闹铃任务
        /// </summary>
        /// <returns></returns>
        Task<ObservableCollection<TimeTaskInfo>> GetAllTask();
        /// <summary>
        /// 更新闹铃任务
        /// </summary>
        /// <param name="ringTask"></param>
        /// <returns></returns>
        Task<Boolean> UpdateTask(TimeTaskInfo ringTask);
        /// <summary>
        /// 通过ID删除闹铃任务
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<Boolean> DeleteTaskById(int id);
        /// <summary>
        /// Pushes each status change of timed tasks to the handler.
        /// </summary>
        Task UpdateTaskStatus(Action<TimeTaskControlReply> updateStatusHandler);

    }
}
