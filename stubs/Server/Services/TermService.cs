// Stands in for the system's server (not rebuilt): the terminals (IP speakers) it knows, the scan that finds
// devices on the network, firmware updates, intercom links, volume, images and alarms.
using DrareVik.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace StubServer.Services;

public class TermService(ServerState state) : TermRpc.TermRpcBase
{
    /// <summary>Replaces the stored terminal; a Group with an unknown Id (the client's empty placeholder) means no group.
    /// An alarm it sets is logged as raised.</summary>
    public override Task<SuccessReply> UpdateTermInfo(TermInfo request, ServerCallContext context)
    {
        lock (state.Lock)
        {
            int index = state.Terms.FindIndex(t => t.Id == request.Id);
            if (index < 0)
                return Task.FromResult(new SuccessReply());
            var term = request.Clone();
            term.Group = state.Groups.Any(g => g.Id == request.Group?.Id) ? new GroupData { Id = request.Group.Id } : null;
            if (term.IsAlarm && !state.Terms[index].IsAlarm)
                state.LogAlarm(term, AlarmState.Raised);
            state.Terms[index] = term;
            state.Push(ReplyType.TermChange, state.TermView(term));
            return Task.FromResult(new SuccessReply { IsSuccess = true });
        }
    }

    public override Task<SuccessReply> DelTermInfo(TermInfo request, ServerCallContext context)
    {
        lock (state.Lock)
        {
            var term = state.Terms.FirstOrDefault(t => t.Id == request.Id);
            if (term == null)
                return Task.FromResult(new SuccessReply());
            var view = state.TermView(term);
            state.Terms.Remove(term);
            foreach (var user in state.Users)
                foreach (var item in user.Terms.Where(t => t.TermId == term.Id).ToList())
                    user.Terms.Remove(item);
            state.Push(ReplyType.DeleteTerm, view);
            return Task.FromResult(new SuccessReply { IsSuccess = true });
        }
    }

    /// <summary>Adds the devices of the network not known yet, one reply each, then a reply with IsEnd.</summary>
    public override async Task ScanStream(GetRequest request, IServerStreamWriter<ScanReply> responseStream, ServerCallContext context)
    {
        int found = 0;
        lock (state.Lock)
        {
            foreach (var device in state.Network.Where(d => !state.Terms.Any(t => t.SNCode == d.SNCode)).ToList())
            {
                var term = device.Clone();
                term.Id = state.NextId();
                term.Group = null;
                term.OnlineStatus = OnlineStatus.Online;
                term.OnlineTime = Timestamp.FromDateTime(DateTime.UtcNow);
                state.Terms.Add(term);
                state.Push(ReplyType.NewTerm, state.TermView(term));
                found++;
            }
        }
        for (int i = 0; i < found; i++)
            await responseStream.WriteAsync(new ScanReply());
        await responseStream.WriteAsync(new ScanReply { IsEnd = true });
    }

    /// <summary>Sends the image to each known target terminal in 64 KiB steps, replying with the bytes sent so far.</summary>
    public override async Task UpdateSoftwave(UpdateSoftwaveRequest request, IServerStreamWriter<UpdateSoftwaveReply> responseStream, ServerCallContext context)
    {
        List<int> targets;
        lock (state.Lock)
            targets = state.Terms.Where(t => request.TermInfos.Any(r => r.Id == t.Id)).Select(t => t.Id).ToList();
        long total = (long)request.Data.Length * targets.Count, current = 0;
        foreach (int id in targets)
        {
            for (int offset = 0; offset < request.Data.Length; offset += 65536)
            {
                current += Math.Min(65536, request.Data.Length - offset);
                await responseStream.WriteAsync(new UpdateSoftwaveReply { Current = current, Total = total });
            }
            lock (state.Lock)
                state.Firmware[id] = request.Data.Length;
        }
        await responseStream.WriteAsync(new UpdateSoftwaveReply { IsEnd = true, Current = current, Total = total });
    }

    /// <summary>Replaces the intercom links of the source terminal.</summary>
    public override Task<SuccessReply> SetIntercom(SetIntercomInfoRequest request, ServerCallContext context) =>
        ChangeTerm(request.SourceId, ReplyType.SetIntercom, term =>
        {
            term.Intercom.Clear();
            term.Intercom.AddRange(request.IntercomInfos);
        });

    /// <summary>One page (counted from 1) of the alarm log: the alarms the terminals raised, and those stopped.</summary>
    public override Task<PagedListDto> GetLog(GetLogRequest request, ServerCallContext context)
    {
        lock (state.Lock)
            return Task.FromResult(ServerState.Page(state.AlarmLogs, request.PageIndex, request.PageSize));
    }

    /// <summary>Ends the terminal's alarm, logged as stopped if it had one.</summary>
    public override Task<SuccessReply> StopAlarm(AlarmRequest request, ServerCallContext context) =>
        ChangeTerm(request.TermInfo?.Id, ReplyType.TermAlarm, term =>
        {
            if (term.IsAlarm)
                state.LogAlarm(term, AlarmState.Stopped);
            term.IsAlarm = false;
        });

    public override Task<SuccessReply> SetVolume(TermInfo request, ServerCallContext context) =>
        ChangeTerm(request.Id, ReplyType.SetVolume, term => term.Volume = request.Volume);

    /// <summary>Changes the terminal with the Id and pushes it to the clients; fails if there is none.</summary>
    private Task<SuccessReply> ChangeTerm(int? id, ReplyType type, Action<TermInfo> change)
    {
        lock (state.Lock)
        {
            var term = state.Terms.FirstOrDefault(t => t.Id == id);
            if (term == null)
                return Task.FromResult(new SuccessReply());
            change(term);
            state.Push(type, state.TermView(term));
            return Task.FromResult(new SuccessReply { IsSuccess = true });
        }
    }

    /// <summary>Keeps the image for the display terminal at the IdAddress.</summary>
    public override Task<SuccessReply> SetImage(SetImageRequest request, ServerCallContext context)
    {
        lock (state.Lock)
        {
            bool known = state.Terms.Any(t => t.IdAddress == request.IdAddress);
            if (known)
                state.Images[request.IdAddress] = request;
            return Task.FromResult(new SuccessReply { IsSuccess = known });
        }
    }
}
