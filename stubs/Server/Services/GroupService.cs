// Stands in for the system's server (not rebuilt): groups of terminals, and the status stream that pushes
// every change of groups and terminals to the connected clients.
using DrareVik.Protobuf;
using Grpc.Core;

namespace StubServer.Services;

public class GroupService(ServerState state) : GroupRpc.GroupRpcBase
{
    /// <summary>Sets the volume of the group and of its terminals.</summary>
    public override Task<SuccessReply> SetVolume(GroupData request, ServerCallContext context)
    {
        lock (state.Lock)
        {
            var group = state.Groups.FirstOrDefault(g => g.Id == request.Id);
            if (group == null)
                return Task.FromResult(new SuccessReply());
            group.Volume = request.Volume;
            foreach (var term in state.Terms.Where(t => t.Group?.Id == group.Id))
            {
                term.Volume = request.Volume;
                state.Push(ReplyType.SetVolume, state.TermView(term));
            }
            state.Push(ReplyType.GroupChange, state.GroupView(group));
            return Task.FromResult(new SuccessReply { IsSuccess = true });
        }
    }

    /// <summary>Pushes each change until the client cancels, and every 3 s the ids of the online terminals
    /// (the client counts a terminal online for 10 s after each beat).</summary>
    public override async Task UpdateStatusStream(GetRequest request, IServerStreamWriter<UpdateStatusReply> responseStream, ServerCallContext context)
    {
        var channel = state.Status.Subscribe();
        var token = context.CancellationToken;
        try
        {
            while (!token.IsCancellationRequested)
            {
                var online = new UpdateStatusReply { Type = ReplyType.TermOnline };
                lock (state.Lock)
                    online.UpdateId.AddRange(state.Terms.Where(t => t.OnlineStatus == OnlineStatus.Online).Select(t => t.Id));
                await responseStream.WriteAsync(online);
                using var wait = CancellationTokenSource.CreateLinkedTokenSource(token);
                wait.CancelAfter(TimeSpan.FromSeconds(3));
                try
                {
                    while (await channel.Reader.WaitToReadAsync(wait.Token))
                        while (channel.Reader.TryRead(out var reply))
                            await responseStream.WriteAsync(reply);
                }
                catch (OperationCanceledException) when (!token.IsCancellationRequested)
                {
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            state.Status.Unsubscribe(channel);
        }
    }

    /// <summary>The client shows a normal user only the terminals whose UserId is theirs: to a normal caller, UserId
    /// says whether the terminal is assigned to them (TermConfig), their Id or 0.</summary>
    public override Task<GetGroupsAndTermsReply> GetAllGroupAndTerm(GetRequest request, ServerCallContext context)
    {
        var reply = new GetGroupsAndTermsReply();
        var caller = state.Caller(context);
        lock (state.Lock)
        {
            reply.Groups.AddRange(state.Groups.Select(state.GroupView));
            reply.Terms.AddRange(state.Terms.Select(state.TermView));
            if (caller?.UserType == UserType.Normal)
                foreach (var term in reply.Terms)
                    term.UserId = caller.Terms.Any(t => t.TermId == term.Id) ? caller.Id : 0;
        }
        return Task.FromResult(reply);
    }

    /// <summary>Stores a new group; its TermInfos become its members.</summary>
    public override Task<SaveGroupReply> SaveGroupData(GroupData request, ServerCallContext context)
    {
        lock (state.Lock)
        {
            var group = request.Clone();
            group.Id = state.NextId();
            group.TermInfos.Clear();
            state.Groups.Add(group);
            var moved = SetMembers(group, request.TermInfos.Select(t => t.Id).ToList());
            state.Push(ReplyType.NewGroup, state.GroupView(group));
            PushMoved(moved);
        }
        return Task.FromResult(new SaveGroupReply());
    }

    public override Task<SuccessReply> UpdateGroupData(GroupData request, ServerCallContext context)
    {
        lock (state.Lock)
        {
            var group = state.Groups.FirstOrDefault(g => g.Id == request.Id);
            if (group == null)
                return Task.FromResult(new SuccessReply());
            group.Name = request.Name;
            group.Channel = request.Channel;
            var moved = SetMembers(group, request.TermInfos.Select(t => t.Id).ToList());
            state.Push(ReplyType.GroupChange, state.GroupView(group));
            PushMoved(moved);
            return Task.FromResult(new SuccessReply { IsSuccess = true });
        }
    }

    public override Task<SuccessReply> DelGroupData(GroupData request, ServerCallContext context)
    {
        lock (state.Lock)
        {
            var group = state.Groups.FirstOrDefault(g => g.Id == request.Id);
            if (group == null)
                return Task.FromResult(new SuccessReply());
            var view = state.GroupView(group);
            var moved = SetMembers(group, new List<int>());
            state.Groups.Remove(group);
            state.Push(ReplyType.DeleteGroup, view);
            PushMoved(moved);
            return Task.FromResult(new SuccessReply { IsSuccess = true });
        }
    }

    /// <summary>Makes exactly the given terminals members of the group; returns those that moved.</summary>
    private List<TermInfo> SetMembers(GroupData group, List<int> termIds)
    {
        var moved = new List<TermInfo>();
        foreach (var term in state.Terms)
        {
            bool member = termIds.Contains(term.Id);
            if (member == (term.Group?.Id == group.Id))
                continue;
            term.Group = member ? new GroupData { Id = group.Id } : null;
            moved.Add(term);
        }
        return moved;
    }

    private void PushMoved(List<TermInfo> moved)
    {
        foreach (var term in moved)
            state.Push(ReplyType.TermChange, state.TermView(term));
    }
}
