/*
 * Wraps the task RPC service for trigger tasks: inserting, paged listing and deleting. As in the
 * other services, the client goes through the interceptor and is rebuilt after each successful
 * login. Failures are turned into null or false for the caller.
 */
using Prism.Ioc;
using Grpc.Core.Interceptors;
using DrareVik.Protobuf;
using static DrareVik.Protobuf.TaskRpc;

namespace DrareVik.Client.GRPC.Impl
{
    public class TaskGRPC : BaseGRPC, ITaskGRPC
    { 
      private readonly Interceptor interceptor;
        ILoginInfoService loginInfoService;


        TaskRpcClient client;


        public TaskGRPC(IContainerProvider containerProvider, Interceptor interceptor)
        { 
            loginInfoService = containerProvider.Resolve<ILoginInfoService>();
            loginInfoService.LoginDelegate += CreateClient;
            this.interceptor = interceptor;
            CreateClient();
        }
        public void CreateClient()
        {
            var channel = CreateChannel();

            client = new TaskRpcClient(channel.Intercept(interceptor));
        }
        public async Task<TriggerTaskInfo> InsertTriggerTaskAsync(TriggerTaskInfo triggerTaskInfo)
        {
            try
            {
                var rep = await client.InsertTaskAsync(triggerTaskInfo);
                // On success, returns the task the server packed into the Data field, not the
                // argument. A rejected insert, an RPC failure, or Data that does not unpack as
                // TriggerTaskInfo all give null.
                if(rep.Succeeded)
                {
                    return rep.Data.Unpack<TriggerTaskInfo>();
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        public async Task<PagedListDto> GetTaskPageAsync(int pageIndex,int pageSize,string key="")
        {
            try
            {
                // Returns the server's paged reply unchanged, or null if the call fails.
                return await client.GetTaskPagesAsync(new PageRequest()
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize
                });
            }
            catch
            {
                return null;
            }
        }

        public async Task<bool> DeleteAsync(TriggerTaskInfo triggerTask)
        {
            try
            {  
             // Returns the server's Succeeded flag, or false when the call throws.
             var resp=   await client.DeleteTaskAsync(triggerTask);
                return resp.Succeeded;
            }
            catch
            {
                return false;
            }
        }
    }


   
}
