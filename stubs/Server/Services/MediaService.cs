// Stands in for the system's server (not rebuilt): media files, media libraries (play lists) and text tasks.
using DrareVik.Protobuf;
using Grpc.Core;

namespace StubServer.Services;

public class MediaService(ServerState state) : MediaRpc.MediaRpcBase
{
    public override Task<Drives> GetDriveInfo(GetRequest request, ServerCallContext context) => Task.FromResult(new Drives());

    /// <summary>Removes the media, their places in the libraries (the places left are numbered again), and bytes no other medium uses.</summary>
    public override Task<SuccessReply> Delete(DeleteMediaRequest request, ServerCallContext context)
    {
        lock (state.Lock)
        {
            var ids = request.Medias.Select(m => m.Id).ToList();
            int removed = state.Medias.RemoveAll(m => ids.Contains(m.Id));
            foreach (var lib in state.MediaLibs)
                foreach (var entry in lib.MediaList.Where(e => ids.Contains(e.MediaId)).ToList())
                    lib.MediaList.Remove(entry);
            foreach (var lib in state.MediaLibs)
                for (int i = 0; i < lib.MediaList.Count; i++)
                    lib.MediaList[i].Index = i;
            foreach (var path in state.Files.Keys.Where(p => !state.Medias.Any(m => m.FilePath == p)).ToList())
                state.Files.Remove(path);
            return Task.FromResult(new SuccessReply { IsSuccess = removed > 0 });
        }
    }

    public override Task<GetMediaLibReply> GetAllMediaLib(GetRequest request, ServerCallContext context)
    {
        var reply = new GetMediaLibReply();
        lock (state.Lock)
            reply.MediaLibs.AddRange(state.MediaLibs.Select(state.LibView));
        return Task.FromResult(reply);
    }

    /// <summary>Refuses an empty or existing name.</summary>
    public override Task<SuccessReply> AddMediaLib(MediaLibInfo request, ServerCallContext context)
    {
        lock (state.Lock)
        {
            if (string.IsNullOrEmpty(request.Name) || state.MediaLibs.Any(l => l.Name == request.Name))
                return Task.FromResult(new SuccessReply());
            var lib = new MediaLibInfo { Id = state.NextId(), Name = request.Name, Describe = request.Describe };
            state.MediaLibs.Add(lib);
            SetList(lib, request);
            return Task.FromResult(new SuccessReply { IsSuccess = true });
        }
    }

    public override Task<SuccessReply> EditMediaLib(MediaLibInfo request, ServerCallContext context)
    {
        lock (state.Lock)
        {
            var lib = state.MediaLibs.FirstOrDefault(l => l.Id == request.Id);
            if (lib == null)
                return Task.FromResult(new SuccessReply());
            lib.Name = request.Name;
            lib.Describe = request.Describe;
            return Task.FromResult(new SuccessReply { IsSuccess = true });
        }
    }

    public override Task<SuccessReply> DeleteMediaLib(MediaLibInfo request, ServerCallContext context)
    {
        lock (state.Lock)
            return Task.FromResult(new SuccessReply { IsSuccess = state.MediaLibs.RemoveAll(l => l.Id == request.Id) > 0 });
    }

    public override Task<SuccessReply> EditMedia(MediaData request, ServerCallContext context)
    {
        lock (state.Lock)
        {
            int index = state.Medias.FindIndex(m => m.Id == request.Id);
            if (index < 0)
                return Task.FromResult(new SuccessReply());
            var media = request.Clone();
            media.FilePath = state.Medias[index].FilePath;
            state.Medias[index] = media;
            return Task.FromResult(new SuccessReply { IsSuccess = true });
        }
    }

    public override Task<GetAllMediaReply> GetAllMedia(GetRequest request, ServerCallContext context)
    {
        var reply = new GetAllMediaReply();
        lock (state.Lock)
            reply.Items.AddRange(state.Medias.Select(m => m.Clone()));
        return Task.FromResult(reply);
    }

    public override Task<SuccessReply> SaveMediaList(MediaLibInfo request, ServerCallContext context)
    {
        lock (state.Lock)
        {
            var lib = state.MediaLibs.FirstOrDefault(l => l.Id == request.Id);
            if (lib == null)
                return Task.FromResult(new SuccessReply());
            SetList(lib, request);
            return Task.FromResult(new SuccessReply { IsSuccess = true });
        }
    }

    /// <summary>Replaces the library's list with the given known media, in Index order; each Index becomes the entry's
    /// place, which the client sends as the file to start a remote task at.</summary>
    private void SetList(MediaLibInfo lib, MediaLibInfo given)
    {
        lib.MediaList.Clear();
        foreach (var entry in given.MediaList.Where(e => state.Medias.Any(m => m.Id == e.MediaId)).OrderBy(e => e.Index))
            lib.MediaList.Add(new MediaLibMediaDto { Id = entry.Id != 0 ? entry.Id : state.NextId(), MediaLibId = lib.Id, MediaId = entry.MediaId, Index = lib.MediaList.Count });
    }

    /// <summary>Request "get", "insert", "update" or "delete"; tasks are known by Path (the client sets it to the first
    /// name, and a rename keeps it), or by Name when they have none. Inserting, or an update that
    /// changes the speech, renders the text to a medium (Tag "text"); deleting removes the medium as Delete does.</summary>
    public override Task<TextReply> TextControl(TextRequest request, ServerCallContext context)
    {
        var reply = new TextReply();
        lock (state.Lock)
        {
            var task = request.TextTask;
            var stored = state.TextTasks.FirstOrDefault(t => string.IsNullOrEmpty(task?.Path) ? t.Name == task?.Name : t.Path == task.Path);
            switch (request.Request)
            {
                case "get":
                    reply.TextTasks.AddRange(state.TextTasks.Select(t => t.Clone()));
                    reply.IsSuccess = true;
                    break;
                case "insert" when task != null && !string.IsNullOrEmpty(task.Name) && stored == null:
                    stored = task.Clone();
                    state.TextTasks.Add(stored);
                    Render(stored);
                    reply.IsSuccess = true;
                    break;
                case "update" when stored != null:
                    var media = stored.TextMedia;
                    state.TextTasks[state.TextTasks.IndexOf(stored)] = stored = task.Clone();
                    stored.TextMedia = media;
                    if (request.IsUpdateMedia || media == null)
                        Render(stored);
                    reply.IsSuccess = true;
                    break;
                case "delete" when stored != null:
                    state.TextTasks.Remove(stored);
                    Delete(new DeleteMediaRequest { Medias = { new MediaData { Id = stored.TextMedia?.MediaId ?? 0 } } }, context);
                    reply.IsSuccess = true;
                    break;
                default:
                    reply.Message = $"Text task request '{request.Request}' for '{task?.Name}' refused.";
                    break;
            }
        }
        return Task.FromResult(reply);
    }

    /// <summary>A medium made anew keeps the old one's Id, so that the libraries holding it still do.</summary>
    private void Render(TextTask task)
    {
        int id = task.TextMedia?.MediaId ?? 0;
        state.Medias.RemoveAll(m => m.Id == id);
        var media = new MediaData { Id = id != 0 ? id : state.NextId(), MediaName = task.Name, FilePath = task.Name + ".wav", Type = "wav", Tag = "text" };
        state.Medias.Add(media);
        task.TextMedia = new MediaLibMediaDto { MediaId = media.Id, Media = media.Clone() };
    }
}
