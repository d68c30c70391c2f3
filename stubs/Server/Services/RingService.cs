// Stands in for the system's server (not rebuilt): timed (scheduled bell) tasks and their run status.
using DrareVik.Protobuf;
using Grpc.Core;

namespace StubServer.Services;

public class RingService(ServerState state) : RingRpc.RingRpcBase
{
    public override Task<SaveReply> DeleteTaskById(DeleteTaskByIdRequest request, ServerCallContext context)
    {
        lock (state.Lock)
            return Task.FromResult(new SaveReply { IsOK = state.TimeTasks.RemoveAll(t => t.Id == request.Id) > 0 });
    }

    public override Task<GetAllTaskReply> GetAllTask(GetRequest request, ServerCallContext context)
    {
        var reply = new GetAllTaskReply();
        lock (state.Lock)
            reply.Tasks.AddRange(state.TimeTasks.Select(View));
        return Task.FromResult(reply);
    }

    /// <summary>Stores a new task (a name is needed); without a UserId it belongs to the caller.</summary>
    public override Task<SaveReply> SaveTask(TimeTaskInfo request, ServerCallContext context)
    {
        var caller = state.Caller(context);
        lock (state.Lock)
        {
            if (string.IsNullOrEmpty(request.Name))
                return Task.FromResult(new SaveReply());
            var task = Stored(request, state.NextId());
            if (task.UserId == 0)
                task.UserId = caller.Id;
            state.TimeTasks.Add(task);
            return Task.FromResult(new SaveReply { IsOK = true });
        }
    }

    public override Task<SaveReply> UpdateTask(TimeTaskInfo request, ServerCallContext context)
    {
        lock (state.Lock)
        {
            int index = state.TimeTasks.FindIndex(t => t.Id == request.Id);
            if (index < 0 || string.IsNullOrEmpty(request.Name))
                return Task.FromResult(new SaveReply());
            var task = Stored(request, request.Id);
            if (task.UserId == 0)
                task.UserId = state.TimeTasks[index].UserId;
            state.TimeTasks[index] = task;
            return Task.FromResult(new SaveReply { IsOK = true });
        }
    }

    /// <summary>Each task's status now: Running inside its time window on a day it repeats, Ended after its stop date
    /// (or frozen), else Waiting. As the client sets a task: without week days it runs on its start date only; with
    /// them, the stop date counts only when NotContinue is set.</summary>
    public override Task<TimeTaskControlReply> GetAllTaskStatus(GetRequest request, ServerCallContext context)
    {
        var now = DateTime.Now;
        var reply = new TimeTaskControlReply();
        lock (state.Lock)
            foreach (var task in state.TimeTasks)
                reply.Status.Add(new TimeTaskStatus { TimeTask = View(task), RunStatus = Status(task, now) });
        return Task.FromResult(reply);
    }

    private static RunStatus Status(TimeTaskInfo task, DateTime now)
    {
        bool ended = task.Freeze || (task.RepeadWeekDays == 0 ? DateTime.TryParse(task.StartDate, out var stop)
            : task.NotContinue && DateTime.TryParse(task.StopDate, out stop)) && stop.Date < now.Date;
        if (ended)
            return RunStatus.Ended;
        bool started = !DateTime.TryParse(task.StartDate, out var start) || start.Date <= now.Date;
        // Monday 0x01 ... Sunday 0x40; no day set means every day.
        int day = 1 << (((int)now.DayOfWeek + 6) % 7);
        bool today = task.RepeadWeekDays == 0 || (task.RepeadWeekDays & day) != 0;
        bool inWindow = TimeSpan.TryParse(task.StartTime, out var at) && now.TimeOfDay >= at && now.TimeOfDay < at + TimeSpan.FromSeconds(task.StopTime);
        return started && today && inWindow ? RunStatus.Running : RunStatus.Waiting;
    }

    private static TimeTaskInfo Stored(TimeTaskInfo given, int id)
    {
        var task = given.Clone();
        task.Id = id;
        foreach (var item in task.TaskTerms) item.TaskId = id;
        foreach (var item in task.TaskGroups) item.TaskId = id;
        foreach (var item in task.TaskMedias) { item.TaskId = id; item.Media = null; }
        return task;
    }

    private TimeTaskInfo View(TimeTaskInfo task)
    {
        var view = task.Clone();
        foreach (var item in view.TaskMedias)
            item.Media = state.Medias.FirstOrDefault(m => m.Id == item.MediaId)?.Clone();
        return view;
    }
}
