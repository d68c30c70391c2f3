/*
 * Wraps the ring RPC service for timed tasks: deleting, listing, saving and updating tasks, and
 * reading their run status. It follows the same pattern as the other services: the client goes
 * through the interceptor and is rebuilt after each successful login. Failures return false or an
 * empty collection. UpdateTaskStatus filters statuses by the logged-in user before passing them
 * on.
 */
using System.Collections.ObjectModel;

using Prism.Ioc;
using Grpc.Net.Client;
using Grpc.Core.Interceptors;

using Google.Protobuf.WellKnownTypes;
using DrareVik.Protobuf;
using static DrareVik.Protobuf.RingRpc;

namespace DrareVik.Client.GRPC.Impl
{
    public class RingGRPC : BaseGRPC, IRingGRPC
    {
        private RingRpcClient client;
        ILoginInfoService loginInfoService;
        private readonly Interceptor interceptor;

        public RingGRPC(IContainerProvider containerProvider, Interceptor interceptor)
        {
            loginInfoService = containerProvider.Resolve<ILoginInfoService>();
            loginInfoService.LoginDelegate += CreateClient;
            this.interceptor = interceptor;
            CreateClient();
        }

        /// <summary>
        /// 创建客户端
        /// </summary>
        public void CreateClient()
        {
            var channel = CreateChannel();

            client = new RingRpcClient(channel.Intercept(interceptor));
        }

        /// <summary>
        /// 根据Id删除任务
        /// </summary>
        /// <param name="id">任务id</param>
        /// <returns></returns>
        public async Task<bool> DeleteTaskById(int id)
        {
            try
            {
                var saveReply = await client.DeleteTaskByIdAsync(new DeleteTaskByIdRequest() { Id = id });

                // Returns the server's IsOK flag, or false when the call throws.
                return saveReply.IsOK;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 获取所有任务
        /// </summary>
        /// <returns></returns>
        public async Task<ObservableCollection<TimeTaskInfo>> GetAllTask()
        {
            // The collection is created before the call, so a failure returns it empty instead of
            // null.
            var tasks = new ObservableCollection<TimeTaskInfo>();

            try
            {
                var getAllTaskReply = await client.GetAllTaskAsync(new GetRequest());

                foreach (var item in getAllTaskReply.Tasks)
                {
                    tasks.Add(item);
                }

                return tasks;
            }
            catch
            {
                return tasks;
            }
        }

        /// <summary>
        /// 保存任务
        /// </summary>
        /// <param name="ringTask"></param>
        /// <returns></returns>
        public async Task<bool> SaveTask(TimeTaskInfo ringTask)
        {
            try
            {
                // Sends the task message as the request itself. A failed call and a rejection by
                // the server both give false.
                var saveReply = await client.SaveTaskAsync(ringTask);

                return saveReply.IsOK;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 更新任务
        /// </summary>
        /// <param name="ringTask"></param>
        /// <returns></returns>
        public async Task<bool> UpdateTask(TimeTaskInfo ringTask)
        {
            try
            {
                var saveReply = await client.UpdateTaskAsync(ringTask);

                return saveReply.IsOK;
            }
            catch
            {
                return false;
            }
        }
        public async Task UpdateTaskStatus(Action<TimeTaskControlReply> updateStatusHandler)
        {
            try
            {
                var reply = await client.GetAllTaskStatusAsync(new GetRequest());

                // Users who are not administrators keep only the statuses of their own tasks.
                // Because RemoveAt shifts the later items down, i is moved back so no item is
                // skipped. For example, with owners [5, 7, 5] and user 5, the entry at index 1 is
                // removed, i returns to 0, and the next check reads the former index 2 at index 1.
                for (int i = 0; i < reply.Status.Count; i++)
                {
                    if (!loginInfoService.IsAdmin)
                    {
                        if (reply.Status[i].TimeTask.UserId != loginInfoService.User.Id)
                        {
                            reply.Status.RemoveAt(i);
                            i--;
                        }
                    }
                }
                // The handler gets the same reply object after it has been filtered in place. On a
                // failed call the handler is not invoked at all.
                updateStatusHandler?.Invoke(reply);
            }
            catch 
            {
            }
        }
    }
}
