// Stands in for the system's server, which commands the terminals over the network and is not rebuilt.
// Everything the stand-in knows, kept in memory: it starts from the "Server" section of appsettings.json
// (users, groups, terminals, the devices a scan finds, system settings) and then holds what the calls send.
using System.Threading.Channels;
using DrareVik.Protobuf;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace StubServer;

/// <summary>A live audio task of one client's audio stream.</summary>
public class AudioTask
{
    public object Owner;
    public int TaskId;
    public int Priority;
    public TargetType TargetType;
    public List<int> TargetIds = new();
    public bool Playing;
    public int Volume;
    public int Packets;
    public long Bytes;
}

/// <summary>A play task the server runs itself (files or text), steered through the play-control stream.</summary>
public class RemoteTask
{
    public RemoteTaskState State;
    public int Volume;
}

public class ServerState
{
    /// <summary>Taken around every read and change of the lists below.</summary>
    public readonly object Lock = new();
    public TimeSpan TokenLifetime;
    public bool IsTestMode;
    public int MaxUsers;
    public List<UserProp> Users;
    public Dictionary<string, (int UserId, DateTime Expiration)> Tokens = new();
    /// <summary>Kept without TermInfos: a group's members are the terminals whose Group.Id is its Id.</summary>
    public List<GroupData> Groups;
    /// <summary>The known terminals; Group holds only the group's Id.</summary>
    public List<TermInfo> Terms;
    /// <summary>Every device on the network: a scan adds those not known yet (by SNCode).</summary>
    public List<TermInfo> Network;
    public List<AlarmLogDto> AlarmLogs = new();
    public Dictionary<int, SetImageRequest> Images = new();
    public Dictionary<int, long> Firmware = new();
    public List<MediaData> Medias = new();
    /// <summary>Uploaded bytes by the medium's FilePath.</summary>
    public Dictionary<string, byte[]> Files = new();
    /// <summary>Kept with MediaList entries whose Media is unset; views fill it in.</summary>
    public List<MediaLibInfo> MediaLibs = new();
    public List<TextTask> TextTasks = new();
    public List<TimeTaskInfo> TimeTasks = new();
    public List<TriggerTaskInfo> TriggerTasks = new();
    public Dictionary<int, int> TriggerOwners = new();
    public List<SysConfig> SysConfigs;
    public List<AudioTask> AudioTasks = new();
    public List<RemoteTask> RemoteTasks = new();
    /// <summary>The clients on the status stream, and those on the play-control stream.</summary>
    public readonly Subscribers<UpdateStatusReply> Status = new();
    public readonly Subscribers<RemoteTaskReply> Control = new();
    private int lastId = 1000;

    public ServerState(IConfiguration configuration)
    {
        var section = configuration.GetSection("Server");
        TokenLifetime = TimeSpan.FromMinutes(section.GetValue("TokenMinutes", 60.0));
        IsTestMode = section.GetValue<bool>("IsTestMode");
        MaxUsers = section.GetValue("MaxUsers", 100);
        Users = section.GetSection("Users").Get<List<UserProp>>() ?? new();
        Groups = section.GetSection("Groups").Get<List<GroupData>>() ?? new();
        Terms = section.GetSection("Terminals").Get<List<TermInfo>>() ?? new();
        Network = Terms.Select(t => t.Clone()).Concat(section.GetSection("NewTerminals").Get<List<TermInfo>>() ?? new()).ToList();
        SysConfigs = section.GetSection("SysConfigs").Get<List<SysConfig>>() ?? new();
        foreach (var term in Terms.Where(t => t.IsAlarm))
            LogAlarm(term, AlarmState.Raised);
    }

    /// <summary>Adds an entry to the alarm log: the terminal's alarm raised or stopped, now; called under Lock.</summary>
    public void LogAlarm(TermInfo term, AlarmState state) =>
        AlarmLogs.Add(new AlarmLogDto { TermId = term.Id, TermName = term.Name, State = state, Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });

    public int NextId() => Interlocked.Increment(ref lastId);

    /// <summary>The user whose unexpired token the call carries ("Authorization: Bearer token"), or null.</summary>
    public UserProp Caller(ServerCallContext context)
    {
        string header = context.RequestHeaders.GetValue("authorization");
        if (header == null || !header.StartsWith("Bearer "))
            return null;
        lock (Lock)
        {
            if (!Tokens.TryGetValue(header.Substring("Bearer ".Length), out var token) || token.Expiration < DateTime.UtcNow)
                return null;
            return Users.FirstOrDefault(u => u.Id == token.UserId);
        }
    }

    /// <summary>Whether the name and password are those of an administrator (sub-admin or super-admin).</summary>
    public bool IsAdmin(string account, string password) =>
        Users.Any(u => u.Account == account && u.Password == password && u.UserType != UserType.Normal);

    public TermInfo TermView(TermInfo term)
    {
        var view = term.Clone();
        if (view.Group != null)
            view.Group = Groups.FirstOrDefault(g => g.Id == term.Group.Id)?.Clone();
        return view;
    }

    public GroupData GroupView(GroupData group)
    {
        var view = group.Clone();
        view.TermInfos.AddRange(Terms.Where(t => t.Group?.Id == group.Id).Select(TermView));
        return view;
    }

    public UserProp UserView(UserProp user)
    {
        var view = user.Clone();
        view.Groups.AddRange(Groups.Where(g => g.UserId == user.Id).Select(GroupView));
        view.TimeTasks.AddRange(TimeTasks.Where(t => t.UserId == user.Id).Select(t => t.Clone()));
        view.RingInfos.AddRange(TriggerTasks.Where(t => TriggerOwners.GetValueOrDefault(t.Id) == user.Id).Select(t => t.Clone()));
        return view;
    }

    public MediaLibInfo LibView(MediaLibInfo lib)
    {
        var view = lib.Clone();
        foreach (var entry in view.MediaList)
            entry.Media = Medias.FirstOrDefault(m => m.Id == entry.MediaId)?.Clone();
        return view;
    }

    /// <summary>The terminals an audio task reaches: all, those of the groups with the given Ids, or those at the given IdAddresses.</summary>
    public List<TermInfo> Targets(TargetType type, IEnumerable<int> ids) => type switch
    {
        TargetType.All => Terms.ToList(),
        TargetType.Group => Terms.Where(t => t.Group != null && ids.Contains(t.Group.Id)).ToList(),
        _ => Terms.Where(t => ids.Contains(t.IdAddress)).ToList(),
    };

    /// <summary>Sends a change to every client on the status stream.</summary>
    public void Push(ReplyType type, IMessage item) =>
        Status.Send(new UpdateStatusReply { Type = type, UpdateItem = Any.Pack(item) });

    /// <summary>One page (counted from 1) of the items, packed; a page past the last is the last; called under Lock.</summary>
    public static PagedListDto Page<T>(List<T> items, int pageIndex, int pageSize) where T : IMessage
    {
        int size = Math.Max(1, pageSize), pages = Math.Max(1, (items.Count + size - 1) / size), index = Math.Clamp(pageIndex, 1, pages);
        var reply = new PagedListDto
        {
            PageIndex = index,
            TotalCount = items.Count,
            TotalPages = pages
        };
        reply.Items.AddRange(items.Skip((index - 1) * size).Take(size).Select(i => Any.Pack(i)));
        return reply;
    }
}

/// <summary>The clients of one server stream, each read from its own channel.</summary>
public class Subscribers<T>
{
    private readonly List<ChannelWriter<T>> clients = new();

    /// <summary>Sends the message to every client.</summary>
    public void Send(T message)
    {
        lock (clients)
            foreach (var client in clients)
                client.TryWrite(message);
    }

    public Channel<T> Subscribe()
    {
        var channel = Channel.CreateUnbounded<T>();
        lock (clients) clients.Add(channel.Writer);
        return channel;
    }

    public void Unsubscribe(Channel<T> channel)
    {
        lock (clients) clients.Remove(channel.Writer);
    }
}
