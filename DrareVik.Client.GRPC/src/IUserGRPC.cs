/*
 * Declares the client contract for users: listing, adding, deleting, changing passwords, setting
 * terminal configuration and checking admin credentials.
 */
using DrareVik.Protobuf;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DrareVik.Client.GRPC
{
    /// <summary>
    /// 用户服务
    /// </summary>
    public interface IUserGRPC
    {
        Task<List<UserProp>> All();
        Task<AddUserReply> AddUser(UserProp userProp);
        Task<bool> DeleteUser(DeleteUsersRequest request);
        Task<bool> EditPassword(EditPassRequest request);
        Task<bool> TermConfig(TermConifgRequset termConifgRequset);
        /// <summary>
        /// Takes raw account and password and returns only a yes or no result.
        /// </summary>
        Task<bool> AdminCheck(string userAccount, string userPassword);
    }
}
