/*
 * Keeps the signed-in session for the client: the user record, the bearer token with its expiry
 * time, the test-mode flag and whether the user counts as an administrator. GetToken is the path
 * for authenticated calls. It reuses the stored token until it expires, otherwise it logs in again
 * with the stored account and password, and then adds an Authorization header. Login builds a new
 * client, stores what the server returns and then invokes LoginDelegate. The other gRPC services
 * subscribe to that delegate to rebuild their own clients.
 */
using System.Diagnostics;
using Grpc.Core;
using DrareVik.Protobuf;

namespace DrareVik.Client.GRPC.Impl
{
    public class LoginInfoService : BaseGRPC, ILoginInfoService
    {
        UserRpc.UserRpcClient client;
        UserProp _user;
        bool isTestMode = false;
        string _token;
        DateTime _expiration;
        public LoginInfoService()
        {

        }
        private void CreateClient()
        {
            client = new UserRpc.UserRpcClient(CreateChannel());
        }
        public UserProp User { get => _user; private set => _user = value; }
        public bool IsTestMode { get => isTestMode; set { isTestMode = value; } }
        public bool IsAdmin { get; set; }

        public Action LoginDelegate { get; set; }

        /// <summary>
        /// A token is needed when none is stored or its expiry has passed. The expiry comes from a
        /// protobuf Timestamp, which converts to UTC, so it is compared with UtcNow.
        /// </summary>
        public bool NeedToken() => string.IsNullOrEmpty(_token) || _expiration < DateTime.UtcNow;
        public void TokenReset()
        {
            _token = null;
            _expiration = DateTime.UtcNow;
        }

        /// <summary>
        /// The refresh logs in again with User.Account and User.Password from the last successful
        /// login. If no login has happened yet, User is null, the exception is caught, the result
        /// is false and no header is added.
        /// </summary>
        public async Task<bool> GetToken(Metadata md)
        {
            bool res = false;
            bool needToken = NeedToken();
            if (needToken)
            {
                try
                {
                    res = await Login(User.Account, User.Password);
                }
                catch
                {
                    res = false;
                }
            }
            else
            {
                res = true;
            }
            // The header is added only on success, so a failed refresh sends the call without
            // authorization. The md argument must not be null.
            if (res)
                md.Add("Authorization", "Bearer " + _token);
            return res;
        }
        public async Task<bool> Login(string Account, string Password)
        {
            try
            {
                // A new client on a new channel is built on every login, not just once in the
                // constructor.
                CreateClient();
                var reply = await client.LoginAsync(new LoginRequest() { UserName = Account, Password = Password });
                if (reply.IsSuccess)
                {
                    _token = reply.Token;
                    _expiration = reply.Expiration.ToDateTime();
                    User = reply.User;
                    isTestMode = reply.IsTestMode;
                    // Both System and Admin users get IsAdmin. An Admin is accepted only when
                    // CheckSuperAdmin returns true or a debugger is attached. Otherwise Login
                    // returns false and LoginDelegate is not invoked.
                    if (User.UserType == UserType.System || User.UserType == UserType.Admin)
                    {
                        if (User.UserType == UserType.Admin)
                        {
                            
                            var dongleService = new IPCAS.Server.Core.Service.DongleService();
                               
                            bool authority =dongleService.CheckSuperAdmin()||Debugger.IsAttached; 
                            if (!authority)
                            {
                                return false;
                            }
                        }
                         IsAdmin = true;
                    }
                    else
                        IsAdmin = false;
                    //触发登录后的事件,一般是结合真正通道创建对应的Client,完成通道及客户端的复位
                    LoginDelegate?.Invoke();
                }

                return reply.IsSuccess;
            }
            catch (RpcException re)
            {
                throw re;
            }
        }

    }

}
