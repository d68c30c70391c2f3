// Stands in for the system's server (not rebuilt): live audio that clients send to terminals, and the play
// tasks the server runs itself (files, text), steered through the play-control stream.
using DrareVik.Protobuf;
using Grpc.Core;

namespace StubServer.Services;

public class RealTimeService(ServerState state) : RealTimeRpc.RealTimeRpcBase
{
    /// <summary>Takes the audio packages of the client's tasks (control messages start, pause and stop them).
    /// A task that starts while none of its terminals is known, or while another playing task holds one of
    /// them, is refused with a Fail reply; otherwise nothing is answered, offline terminals included (the client
    /// pauses a task on any reply for it).</summary>
    public override async Task AudioStream(IAsyncStreamReader<AudioPackageRequest> requestStream, IServerStreamWriter<PlayingReply> responseStream, ServerCallContext context)
    {
        var owner = new object();
        try
        {
            while (await requestStream.MoveNext())
            {
                var package = requestStream.Current;
                PlayingReply reply = null;
                lock (state.Lock)
                {
                    var task = state.AudioTasks.FirstOrDefault(t => t.Owner == owner && t.TaskId == package.TaskId);
                    if (task == null)
                        state.AudioTasks.Add(task = new AudioTask { Owner = owner, TaskId = package.TaskId });
                    task.Priority = package.Priority;
                    task.TargetType = package.TargetType;
                    task.TargetIds = package.TargetIds.ToList();
                    foreach (var data in package.Data)
                    {
                        if (!data.IsControlMessage)
                        {
                            task.Packets++;
                            task.Bytes += data.Data.Length;
                            continue;
                        }
                        switch (data.Command)
                        {
                            case PlayControlCommand.Start or PlayControlCommand.Run or PlayControlCommand.Play when !task.Playing:
                                reply = Start(task);
                                break;
                            case PlayControlCommand.Pause:
                                task.Playing = false;
                                break;
                            case PlayControlCommand.SetVolume:
                                task.Volume = data.CommandValue;
                                break;
                            case PlayControlCommand.Stop or PlayControlCommand.Close or PlayControlCommand.End:
                                task.Playing = false;
                                state.AudioTasks.Remove(task);
                                break;
                        }
                    }
                }
                if (reply != null)
                    await responseStream.WriteAsync(reply);
            }
        }
        catch (IOException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            lock (state.Lock)
                state.AudioTasks.RemoveAll(t => t.Owner == owner);
        }
    }

    private PlayingReply Start(AudioTask task)
    {
        var targets = state.Targets(task.TargetType, task.TargetIds);
        var busy = state.AudioTasks.FirstOrDefault(t => t != task && t.Playing && state.Targets(t.TargetType, t.TargetIds).Any(o => targets.Any(x => x.Id == o.Id)));
        if (targets.Count == 0 || busy != null)
            return new PlayingReply
            {
                TaskId = task.TaskId,
                Type = PlayReplyType.Fail,
                Message = targets.Count == 0 ? "None of the target terminals is known." : "The terminals are occupied by another task."
            };
        task.Playing = true;
        return null;
    }

    /// <summary>Answers first with the states of all held tasks, then with every change any client makes.
    /// Start with a RemoteTaskInfo makes a task (reply type Update); a change of a held task is sent with
    /// type Change, and a task that ends with type Error. TaskId 0 with Stop stops them all.</summary>
    public override async Task PlayControlStream(IAsyncStreamReader<RemoteTaskRequest> requestStream, IServerStreamWriter<RemoteTaskReply> responseStream, ServerCallContext context)
    {
        var channel = state.Control.Subscribe();
        var first = new RemoteTaskReply();
        lock (state.Lock)
            first.RemoteTaskStates.AddRange(state.RemoteTasks.Select(t => t.State.Clone()));
        channel.Writer.TryWrite(first);
        var token = context.CancellationToken;
        var writing = Task.Run(async () =>
        {
            try
            {
                while (await channel.Reader.WaitToReadAsync(token))
                    while (channel.Reader.TryRead(out var reply))
                        await responseStream.WriteAsync(reply);
            }
            catch (Exception)
            {
            }
        });
        try
        {
            while (await requestStream.MoveNext())
            {
                var (reply, error) = Apply(requestStream.Current);
                if (reply.RemoteTaskStates.Count == 0)
                    continue;
                if (error)
                    channel.Writer.TryWrite(reply);
                else
                    state.Control.Send(reply);
            }
        }
        catch (IOException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            state.Control.Unsubscribe(channel);
            channel.Writer.TryComplete();
            await writing;
        }
    }

    private (RemoteTaskReply, bool) Apply(RemoteTaskRequest request)
    {
        var reply = new RemoteTaskReply();
        lock (state.Lock)
        {
            var task = state.RemoteTasks.FirstOrDefault(t => t.State.TaskId == request.TaskId);
            var info = request.PlayRequestInfo ?? new PlayRequestInfo();
            if (request.TaskId == 0 && request.Command == PlayControlCommand.Stop)
            {
                foreach (var ended in state.RemoteTasks)
                    reply.RemoteTaskStates.Add(Ended(ended));
                state.RemoteTasks.Clear();
                return (reply, false);
            }
            if (task == null && request.Command == PlayControlCommand.Start && request.RemoteTaskInfo?.MediaDatas.Count > 0)
            {
                task = new RemoteTask
                {
                    Volume = info.Volume,
                    State = new RemoteTaskState
                    {
                        TaskId = state.NextId(),
                        RemoteTaskInfo = request.RemoteTaskInfo.Clone(),
                        Index = Math.Clamp(info.Index, 0, request.RemoteTaskInfo.MediaDatas.Count - 1),
                        IsPlaying = true,
                        PlayMode = info.PlayMode,
                        RemoteTaskReplyType = RemoteTaskReplyType.Update
                    }
                };
                // The client picks a file by its Index (SelectFile sends SelectedFile.Index): number them by place.
                for (int i = 0; i < task.State.RemoteTaskInfo.MediaDatas.Count; i++)
                    task.State.RemoteTaskInfo.MediaDatas[i].Index = i;
                task.State.TotalTime = Length(task.State);
                state.RemoteTasks.Add(task);
                reply.RemoteTaskStates.Add(task.State.Clone());
                return (reply, false);
            }
            if (task == null)
            {
                if (request.Command != PlayControlCommand.AntiShaking)
                    reply.RemoteTaskStates.Add(new RemoteTaskState
                    {
                        TaskId = request.TaskId,
                        IsError = true,
                        Message = $"{{\"zh-CN\":\"任务 {request.TaskId} 不存在\",\"en-US\":\"Task {request.TaskId} does not exist\"}}"
                    });
                return (reply, true);
            }
            var s = task.State;
            int count = s.RemoteTaskInfo.MediaDatas.Count;
            switch (request.Command)
            {
                case PlayControlCommand.Start or PlayControlCommand.Play or PlayControlCommand.Run:
                    s.IsPlaying = true;
                    break;
                case PlayControlCommand.Pause:
                    s.IsPlaying = false;
                    break;
                case PlayControlCommand.Stop or PlayControlCommand.Close or PlayControlCommand.End or PlayControlCommand.AntiShaking:
                    state.RemoteTasks.Remove(task);
                    reply.RemoteTaskStates.Add(Ended(task));
                    return (reply, false);
                case PlayControlCommand.SetVolume:
                    task.Volume = info.Volume;
                    break;
                case PlayControlCommand.Next or PlayControlCommand.Pass:
                    s.Index = (s.Index + 1) % count;
                    s.CurrentTime = 0;
                    break;
                case PlayControlCommand.Prev:
                    s.Index = (s.Index + count - 1) % count;
                    s.CurrentTime = 0;
                    break;
                case PlayControlCommand.SelectFile:
                    s.Index = Math.Clamp(info.Index, 0, count - 1);
                    s.CurrentTime = 0;
                    break;
                case PlayControlCommand.SelectPlayMode:
                    s.PlayMode = info.PlayMode;
                    break;
                case PlayControlCommand.SetProgress:
                    s.CurrentTime = info.CurrentTime;
                    break;
            }
            s.TotalTime = Length(s);
            var changed = s.Clone();
            changed.RemoteTaskReplyType = RemoteTaskReplyType.Change;
            reply.RemoteTaskStates.Add(changed);
            return (reply, false);
        }
    }

    private static RemoteTaskState Ended(RemoteTask task)
    {
        var ended = task.State.Clone();
        ended.IsPlaying = false;
        ended.RemoteTaskReplyType = RemoteTaskReplyType.Error;
        return ended;
    }

    /// <summary>Seconds of the playing file, from its Time ("hh:mm:ss"), or 0.</summary>
    private static double Length(RemoteTaskState s) =>
        TimeSpan.TryParse(s.RemoteTaskInfo.MediaDatas[s.Index].Time, out var time) ? time.TotalSeconds : 0;
}
