// Stands in for the system's server (not rebuilt): trigger (alarm) tasks.
using DrareVik.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace StubServer.Services;

public class TaskService(ServerState state) : TaskRpc.TaskRpcBase
{
    /// <summary>Stores a new task (Id 0, owned by the caller) or replaces a stored one; a name is needed.
    /// Data holds the saved task.</summary>
    public override Task<ResultDto> InsertTask(TriggerTaskInfo request, ServerCallContext context)
    {
        var caller = state.Caller(context);
        lock (state.Lock)
        {
            int index = state.TriggerTasks.FindIndex(t => t.Id == request.Id);
            if (string.IsNullOrEmpty(request.Name) || request.Id != 0 && index < 0)
                return Task.FromResult(new ResultDto());
            var task = request.Clone();
            if (task.Id == 0)
            {
                task.Id = state.NextId();
                state.TriggerOwners[task.Id] = caller.Id;
                state.TriggerTasks.Add(task);
            }
            else
                state.TriggerTasks[index] = task;
            foreach (var item in task.TaskTerms) item.TaskId = task.Id;
            foreach (var item in task.TaskGroups) item.TaskId = task.Id;
            // The client sends each medium by MediaId and reads it back as Media (list, edit dialog).
            foreach (var item in task.TaskMedias) { item.TaskId = task.Id; item.Media = state.Medias.FirstOrDefault(m => m.Id == item.MediaId)?.Clone(); }
            return Task.FromResult(new ResultDto { Succeeded = true, Data = Any.Pack(task) });
        }
    }

    /// <summary>One page (counted from 1); items are packed TriggerTaskInfo.</summary>
    public override Task<PagedListDto> GetTaskPages(PageRequest request, ServerCallContext context)
    {
        lock (state.Lock)
            return Task.FromResult(ServerState.Page(state.TriggerTasks, request.PageIndex, request.PageSize));
    }

    public override Task<ResultDto> DeleteTask(TriggerTaskInfo request, ServerCallContext context)
    {
        lock (state.Lock)
        {
            bool removed = state.TriggerTasks.RemoveAll(t => t.Id == request.Id) > 0;
            state.TriggerOwners.Remove(request.Id);
            return Task.FromResult(new ResultDto { Succeeded = removed });
        }
    }
}
