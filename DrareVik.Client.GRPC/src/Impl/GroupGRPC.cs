/*
 * Wraps the group service calls and turns any failure into a neutral outcome: false, null, or a
 * callback that is not invoked. The client is built at construction and again on each
 * LoginDelegate event. StartUpdateStatus keeps a status stream open on a background task,
 * reconnecting after errors and renewing the token after five failures since the last renewal.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using Grpc.Core.Interceptors;
using Prism.Ioc;

using DrareVik.Protobuf;

namespace DrareVik.Client.GRPC.Impl;

public class GroupGRPC : BaseGRPC, IGroupGRPC
{
    private GroupRpc.GroupRpcClient client;

    private ILoginInfoService loginInfoService;

    private readonly Interceptor interceptor;

    public GroupGRPC(IContainerProvider containerProvider, Interceptor interceptor)
    {
        loginInfoService = containerProvider.Resolve<ILoginInfoService>();
        loginInfoService.LoginDelegate += CreateClient;
        this.interceptor = interceptor;
        CreateClient();
    }

    public void CreateClient()
    {
        var channel = CreateChannel();
        client = new GroupRpc.GroupRpcClient(channel.Intercept(interceptor));
    }

    public async Task<bool> SetVolume(GroupData groupData)
    {
        try
        {
            SuccessReply reply = await client.SetVolumeAsync(groupData);
            return reply.IsSuccess;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns at once; the loop ends on cancellation or on a failed renewal and then calls
    /// updateHandler with null, so handlers must accept null as the end signal.
    /// </summary>
    public void StartUpdateStatus(CancellationTokenSource cts, Action<UpdateStatusReply> updateHandler)
    {
        Task.Run(async delegate
        {
            int exCount = 0;
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    // When the server ends a stream normally, the inner loop exits and a new
                    // stream opens at once, without the 5000 ms pause used after errors.
                    var streamCall = client.UpdateStatusStream(new GetRequest(), cancellationToken: cts.Token);
                    var stream = streamCall.ResponseStream;
                    while (stream != null && !cts.IsCancellationRequested && await stream.MoveNext())
                    {
                        updateHandler?.Invoke(stream.Current);
                    }
                }
                catch
                {
                    if (cts.IsCancellationRequested)
                    {
                        break;
                    }
                    // Only a renewal resets the count, not a stream that worked, so five errors
                    // spread over any length of time trigger a renewal.
                    exCount++;
                    if (exCount >= 5)
                    {
                        loginInfoService.TokenReset();
                        Metadata md = new Metadata();
                        bool success = await loginInfoService.GetToken(md);
                        // A failed renewal ends the loop for good; a successful one clears the
                        // count and is followed by the usual pause.
                        if (!success)
                        {
                            break;
                        }
                        exCount = 0;
                    }
                    await Task.Delay(5000);
                }
            }
            updateHandler?.Invoke(null);
        });
    }

    /// <summary>
    /// Copies the repeated reply fields into new lists for the callback; on any error the callback
    /// is not called.
    /// </summary>
    public async Task GetAllGroupAndTerm(Action<List<GroupData>, List<TermInfo>> UpDateGroupAndTermDelegate)
    {
        try
        {
            GetGroupsAndTermsReply reply = await client.GetAllGroupAndTermAsync(new GetRequest());
            List<GroupData> Groups = new List<GroupData>();
            Groups.AddRange(reply.Groups);
            List<TermInfo> Terms = new List<TermInfo>();
            Terms.AddRange(reply.Terms);
            UpDateGroupAndTermDelegate?.Invoke(Groups, Terms);
        }
        catch
        {
        }
    }

    public async Task<SaveGroupReply> SaveGroupData(GroupData groupData)
    {
        // Set on the caller's object before the call, so the object stays changed even when the
        // call fails and null is returned.
        groupData.UserId = loginInfoService.User.Id;
        try
        {
            return await client.SaveGroupDataAsync(groupData);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Errors are swallowed here and in DelGroupData, so these calls give the caller no sign of
    /// success or failure.
    /// </summary>
    public async Task UpdateGroupData(GroupData groupData)
    {
        try
        {
            await client.UpdateGroupDataAsync(groupData);
        }
        catch
        {
        }
    }

    public async Task DelGroupData(GroupData groupData)
    {
        try
        {
            await client.DelGroupDataAsync(groupData);
        }
        catch
        {
        }
    }
}
