/*
 * Declares the client contract for groups: saving, updating, deleting, setting volume, loading
 * groups with terminals, and receiving status updates.
 */
using DrareVik.Protobuf;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DrareVik.Client.GRPC
{
    /// <summary>
    /// 组的服务
    /// </summary>
    public interface IGroupGRPC
    {
        Task<SaveGroupReply> SaveGroupData(GroupData groupData);
        Task UpdateGroupData(GroupData groupData);
        Task DelGroupData(GroupData groupData);
        /// <summary>
        /// Results come through the callback, which receives the group list and the terminal list
        /// together, not through the returned task.
        /// </summary>
        Task GetAllGroupAndTerm(Action<List<GroupData>, List<TermInfo>> UpDateGroupAndTermDelegate);

        /// <summary>
        /// The caller's cancellation source controls the update loop.
        /// </summary>
        void StartUpdateStatus(CancellationTokenSource cts, Action<UpdateStatusReply> updateHandler);
        Task<bool> SetVolume(GroupData selGroup);
    }
}
