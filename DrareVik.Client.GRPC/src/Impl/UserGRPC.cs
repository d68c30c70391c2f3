/*
 * Wraps the user RPC client in async calls that mostly turn remote failures into neutral results.
 * The constructor resolves the login service, subscribes CreateClient to its login event and
 * builds the first client, so `client` is replaced on each login and each method uses whichever
 * client is current when it starts. Every client is built on a channel from the base class's
 * CreateChannel, wrapped with the injected interceptor, so all calls pass through it.
 */
using Google.Protobuf;
using Grpc.Core;
using Grpc.Core.Interceptors;
using Grpc.Net.Client;
using Prism.Ioc;
using DrareVik.Protobuf;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DrareVik.Client.GRPC.Impl
{
    /// <summary>
    /// Wraps the user gRPC client; failures map to empty lists or false rather than exceptions.
    /// </summary>
    public class UserGRPC : BaseGRPC, IUserGRPC
    {

        /// <summary>
        /// Reassigned by CreateClient on each login; a call that has already read it keeps the
        /// client it captured.
        /// </summary>
        private UserRpc.UserRpcClient client;
        private ILoginInfoService loginInfoService;
        private readonly Interceptor interceptor;
        public UserGRPC(IContainerProvider containerProvider,Interceptor interceptor)
        {
            loginInfoService = containerProvider.Resolve<ILoginInfoService>();
            // Rebuilds the client after each login so later calls use the new channel.
            loginInfoService.LoginDelegate+= CreateClient;
            this.interceptor = interceptor;
            CreateClient();
        }
        /// <summary>
        /// Parameterless so it can be attached to LoginDelegate; each call makes a new channel.
        /// </summary>
        private void CreateClient()
        {
            var channel = CreateChannel();
            client = new UserRpc.UserRpcClient(channel.Intercept(interceptor));
        }

        public async Task<List<UserProp>> All()
        {
            try
            {
                var reply = await client.AllUserAsync(new GetRequest());
                // Copies the repeated field into a detached list.
                return reply.Users.ToList();
            }
            catch { return new List<UserProp>(); }
        }

        /// <summary>
        /// On success the server's reply is returned as is; on any exception a new reply is built
        /// with only IsSuccess set to false, so its other fields hold protobuf defaults.
        /// </summary>
        public async Task<AddUserReply> AddUser(UserProp userProp)
        {
            try
            {
                var request = new AddUserRequest();
                request.User = userProp;
                return await client.AddUserAsync(request);
            }
            catch { return new AddUserReply { IsSuccess = false }; }

        }

        public async Task<bool> DeleteUser(DeleteUsersRequest request)
        {
            // A null request is rejected locally without calling the server.
            if (request == null) return false;
            try
            {
                var response = await client.DeleteUsersAsync(request);
                return response.IsSuccess;
            }
            catch { return false; }
        }

        /// <summary>
        /// Any exception gives false, so callers cannot tell a server rejection from a failed call.
        /// </summary>
        public async Task<bool> EditPassword(EditPassRequest request)
        {
            try
            {
                var reply = await client.EditPassAsync(request);
                return reply.IsSuccess;
            }
            catch { return false; }
        }

        public async Task<bool> TermConfig(TermConifgRequset termConifgRequset)
        {
            try
            {
                var term=await client.TermConfigAsync(termConifgRequset);
                return term.IsSuccess;
            }
            catch { return false;}
        }
        /// <summary>
        /// Only RpcException is caught; other exceptions still reach the caller.
        /// </summary>
        public async Task<bool> AdminCheck(string userAccount, string userPassword)
        {
            try
            {
                var res = await client.AdminCheckAsync(new CheckRequest() { AdminName = userAccount, AdminPass = userPassword });
                return res.IsSuccess;
            }
            catch (RpcException)
            {
                // A failed call and a refused check both come back as false.
                return false;
            }
        }
    }
}
