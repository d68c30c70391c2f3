/*
 * Declares the client's login state: login by name and password, the current user, admin and
 * test-mode flags, token fetching and reset.
 */
using Grpc.Core;
using DrareVik.Protobuf;
using System;
using System.Threading.Tasks;
namespace DrareVik.Client.GRPC
{
    /// <summary>
    /// 登录信息服务，退出
    /// </summary>
    public interface ILoginInfoService
    {
        /// <summary>
        /// TermGRPC appends its CreateClient to this action, so whoever invokes it makes that
        /// client rebuild itself on a new channel.
        /// </summary>
        public Action LoginDelegate { get; set; }
        bool IsTestMode { get; }
        UserProp User { get; }
        /// <summary>
        /// 获取当前客户端状态
        /// </summary>
        /// <returns></returns>
        Task<bool> GetToken(Metadata md);
        /// <summary>
        /// 用户身份
        /// </summary>
        bool IsAdmin { get; }
        Task<bool> Login(string userName, string password);

        void TokenReset();
    }
}
