extern alias server;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Events;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database.Entity;
using DrareVik.Client.Database.Service;
using DrareVik.Client.GRPC;
using DrareVik.Client.Module.Media.ViewModels;
using DrareVik.Protobuf;
using Prism.Events;
using Prism.Ioc;
using Prism.Services.Dialogs;
using Xunit;

namespace DrareVik.Client.Tests;

/// <summary>
/// The Media pages' view models as the program creates them, against the stand-in server and the database. The
/// library dialogs (new/edit library, edit its list, local library and file dialogs) and every confirmation are WPF
/// windows: their paths are left to be read; what the pages do around them runs here.
/// </summary>
[Collection("Database")]   // ServiceLocator is process-wide: the classes that set it run one at a time
public class MediaTests
{
    [Fact]
    public void LocalMediaPageShowsTheDatabasesLibrariesAsFolderTrees()
    {
        var root = Directory.CreateTempSubdirectory("media-").FullName;
        Directory.CreateDirectory(Path.Combine(root, "songs"));
        File.WriteAllText(Path.Combine(root, "songs", "b.mp3"), "b");
        File.WriteAllText(Path.Combine(root, "a.mp3"), "a");
        try
        {
            var container = TestDatabase.Create();
            container.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
            ServiceLocator.SetServices(container);
            container.Resolve<IMediaLibService>().Add(new MediaLib { Name = "Music", Path = root, UserId = 2 });

            var page = container.Resolve<LocalMediaPageViewModel>();
            var lib = page.MediaLibs.Single(l => l.Id == 3);   // after the two default libraries
            Assert.Equal("Music", lib.Name);
            // folders first, then files, each folder with its own tree
            Assert.Equal(new[] { "songs", "a.mp3" }, lib.FolderTreeItems.Select(i => i.Name));
            Assert.Equal("b.mp3", Assert.Single(lib.FolderTreeItems[0].Children).Name);
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public async Task ProgramPageRenamesDeletesAndUploadsMediaOfTheServersLibraries()
    {
        var dialogs = new AnsweringDialogs();
        var container = ModulePrograms.Create(dialogs);
        var name = ServerFixture.Unique("pg");
        var state = ServerFixture.Instance.State;
        int a, b;
        lock (state.Lock)
        {
            (a, b) = (state.NextId(), state.NextId());
            state.Medias.Add(new server::DrareVik.Protobuf.MediaData { Id = a, MediaName = "a.mp3" });
            state.Medias.Add(new server::DrareVik.Protobuf.MediaData { Id = b, MediaName = "b.mp3" });
        }
        await container.Resolve<IMediaGRPC>().AddMediaLib(new MediaLibInfo
        {
            Name = name,
            MediaList = { new MediaLibMediaDto { MediaId = a, Index = 0 }, new MediaLibMediaDto { MediaId = b, Index = 1 } }
        });
        var page = container.Resolve<ProgramPageViewModel>();
        MediaLibNodeRemote Lib() => page.MediaLibs.FirstOrDefault(l => l.Name == name);
        await ModulePrograms.Until(() => Lib()?.Medias.Count == 2);

        // rename: a row opens "EditMediaDialog", whose view model answers with the name typed
        dialogs.Answer = (dialog, parameters) =>
        {
            var edit = container.Resolve<EditMediaDialogViewModel>();
            IDialogResult result = null;
            edit.RequestClose += r => result = r;
            edit.MediaName = parameters.GetValue<string>("MediaName") + " (new)";
            edit.SaveCommand.Execute(null);
            return result;
        };
        var before = Lib();
        Lib().Medias[0].EditCommand.Execute(null);
        // the row renames itself before the server call and the page reloads after it: wait for the reload (a new
        // node), or it overlaps the delete's reload and a stale copy of the library can stay listed first
        await ModulePrograms.Until(() => Lib() is { } lib && lib != before && lib.Medias.Count == 2 && lib.Medias[0].MediaName == "a.mp3 (new)");

        // delete: a row's delete, once confirmed, sends EditMediaEvent("delete"): gone from the server and the page
        container.Resolve<IEventAggregator>().GetEvent<EditMediaEvent>().Publish(new("delete", new[] { Lib().Medias[1].MediaListItem }));
        await ModulePrograms.Until(() => { lock (state.Lock) return !state.Medias.Any(m => m.Id == b); });
        await ModulePrograms.Until(() => Lib()?.Medias.Select(m => m.MediaName).SequenceEqual(new[] { "a.mp3 (new)" }) == true);

        // upload: "UploadFileDialog" stores the files and answers OK with them: the libraries are read again
        dialogs.Answer = (dialog, _) =>
        {
            container.Resolve<IMediaGRPC>().AddMediaLib(new MediaLibInfo { Name = name + "-up" }).Wait();
            return new DialogResult(ButtonResult.OK, new DialogParameters { { "Medias", new List<MediaData>() } });
        };
        page.UploadCommand.Execute(null);
        await ModulePrograms.Until(() => page.MediaLibs.Any(l => l.Name == name + "-up"));
        Assert.Equal(new[] { "EditMediaDialog", "UploadFileDialog" }, dialogs.Shown);

        // on the UI thread, as in the program: two changes pushed during the page's first load list each library once
        using var ui = new UiThread();
        var events = container.Resolve<IEventAggregator>().GetEvent<MediaChangeEvent>();
        var second = await ui.Run(() => { var p = container.Resolve<ProgramPageViewModel>(); events.Publish(); events.Publish(); return p; });
        await Task.Delay(500);
        Assert.Equal(1, await ui.Run(() => second.MediaLibs.Count(l => l.Name == name)));
    }

    /// <summary>One thread that runs what is posted to it, as the program's UI thread runs the view models' awaits.</summary>
    private sealed class UiThread : SynchronizationContext, IDisposable
    {
        private readonly System.Collections.Concurrent.BlockingCollection<Action> queue = new();

        public UiThread() => new Thread(() => { SetSynchronizationContext(this); foreach (var action in queue.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public Task<T> Run<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>();
            queue.Add(() => done.SetResult(func()));
            return done.Task;
        }

        public void Dispose() => queue.CompleteAdding();
    }

    [Fact]
    public async Task TextTaskIsSavedWithTextAndAVoiceAnEditedOneKeepingItsOwn()
    {
        var container = ModulePrograms.Create(new AnsweringDialogs());
        var name = ServerFixture.Unique("tts");
        // opening the dialog lists this machine's voices (System.Speech, Windows only) and reads WPF resources
        var dialog = container.Resolve<CreateTextTaskPageViewModel>();
        bool closed = false;
        dialog.RequestClose += r => closed = true;

        dialog.Name = name;
        await dialog.SaveCommand.ExecuteAsync(null);     // no text
        dialog.Text = "Fire drill at ten.";
        await dialog.SaveCommand.ExecuteAsync(null);     // no voice
        Assert.False(closed);
        var tasks = await container.Resolve<IMediaGRPC>().TextControlAsync(new TextRequest { Request = "get" });
        Assert.DoesNotContain(tasks.TextTasks, t => t.Name == name);

        // an edited task whose voice is not installed here is saved with its stored voice
        var media = container.Resolve<IMediaGRPC>();
        await media.TextControlAsync(new TextRequest { Request = "insert", TextTask = new TextTask { Name = name, Path = name, Text = "Drill", Voice = "Absent Voice", SampleRate = 22050 } });
        // what OnDialogOpened does for an edit, less the voices it cannot list here
        typeof(CreateTextTaskPageViewModel).GetField("mediaGRPC", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(dialog, media);
        dialog.TextTask = (await media.TextControlAsync(new TextRequest { Request = "get" })).TextTasks.Single(t => t.Name == name);
        dialog.Name = name + " renamed";
        await dialog.SaveCommand.ExecuteAsync(null);
        Assert.True(closed);
        var saved = (await media.TextControlAsync(new TextRequest { Request = "get" })).TextTasks.Single(t => t.Path == name);
        Assert.Equal((name + " renamed", "Absent Voice"), (saved.Name, saved.Voice));
    }
}
