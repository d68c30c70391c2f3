using System.Runtime.CompilerServices;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Client.Module.Alarm.ViewModels;
using DrareVik.Client.Module.RealTime;
using DrareVik.Client.Module.RealTime.ViewModels;
using DrareVik.Protobuf;
using Prism.Events;
using Prism.Ioc;
using Prism.Services.Dialogs;
using Xunit;

namespace DrareVik.Client.Tests;

/// <summary>
/// The RealTime pages' view models as the program creates them, against the stand-in server. Most of this module
/// cannot run here: every page that plays (live broadcast, local play lists, the running-task list) holds WPF values
/// (Visibility, tree nodes, play task nodes), and each start path asks a WPF dialog in the same method; what runs
/// without WPF is the remote libraries and the text tasks, listed and reloaded.
/// </summary>
[Collection("Database")]   // ServiceLocator is process-wide: the classes that set it run one at a time
public class RealTimeTests
{
    [Fact]
    public async Task RemotePlayListsTheServersLibrariesAndReloadsThemAfterAnUpload()
    {
        var dialogs = new AnsweringDialogs();
        var container = ModulePrograms.Create(dialogs);
        var media = container.Resolve<IMediaGRPC>();
        var name = ServerFixture.Unique("rt-lib");
        await media.AddMediaLib(new MediaLibInfo { Name = name });

        var page = container.Resolve<MediaPlayPageRemoteViewModel>();
        await ModulePrograms.Until(() => page.MediaLibs.Any(l => l.Name == name));

        // the upload dialog stores its files on the server and answers OK with them: the libraries are read again
        dialogs.Answer = (dialog, _) =>
        {
            media.AddMediaLib(new MediaLibInfo { Name = name + "-up" }).Wait();
            return new DialogResult(ButtonResult.OK, new DialogParameters { { "Medias", new List<MediaData>() } });
        };
        page.UploadCommand.Execute(null);
        Assert.Equal("UploadFileDialog", dialogs.Shown.Single());
        await ModulePrograms.Until(() => page.MediaLibs.Any(l => l.Name == name + "-up"));
    }

    [Fact]
    public async Task TextTasksAreListedAndReloadedAfterOneIsCreated()
    {
        var dialogs = new AnsweringDialogs();
        var container = ModulePrograms.Create(dialogs);
        var media = container.Resolve<IMediaGRPC>();
        var name = ServerFixture.Unique("rt-text");
        await media.TextControlAsync(new TextRequest { Request = "insert", TextTask = new TextTask { Name = name, Text = "Fire drill at ten." } });

        var page = container.Resolve<TextTaskPageViewModel>();
        await ModulePrograms.Until(() => page.TextTasks.Any(t => t.Name == name && t.Text == "Fire drill at ten."));

        // the CreateTextTaskPage dialog inserts the task and answers OK: the list is read again
        dialogs.Answer = (dialog, _) =>
        {
            media.TextControlAsync(new TextRequest { Request = "insert", TextTask = new TextTask { Name = name + "-new", Text = "Lunch." } }).Wait();
            return new DialogResult(ButtonResult.OK);
        };
        page.CreateCommand.Execute(null);
        Assert.Equal("CreateTextTaskPage", dialogs.Shown.Single());
        await ModulePrograms.Until(() => page.TextTasks.Any(t => t.Name == name + "-new"));
    }
}

/// <summary>The dialogs as their windows answer: the names shown are kept, and each gets the answer set.</summary>
internal class AnsweringDialogs : IDialogService
{
    public readonly List<string> Shown = new();
    public Func<string, IDialogParameters, IDialogResult> Answer = (name, parameters) => new DialogResult(ButtonResult.Cancel);

    public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
    {
        Shown.Add(name);
        callback?.Invoke(Answer(name, parameters));
    }
}

/// <summary>The container the RealTime and Alarm modules see in the program, logged in to the stand-in server.</summary>
internal static class ModulePrograms
{
    public static Container Create(IDialogService dialogs)
    {
        var container = ServerFixture.Instance.NewContainer();   // GrpcModule, which App's catalog registers first
        container.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
        container.RegisterInstance(typeof(IDialogService), dialogs);
        // App registers MemoryDataService; its constructor builds the terminal tree, whose nodes hold WPF values,
        // so the one here is made without it (no tree, no target mode).
        container.RegisterInstance(typeof(MemoryDataService), RuntimeHelpers.GetUninitializedObject(typeof(MemoryDataService)));
        new RealTimeProfile().RegisterTypes(container);
        // as AlarmProfile registers it; its other registration, RegisterDialog<TiggerTaskCreate>, loads a WPF control
        container.RegisterSingleton<AlarmDatas>();
        Assert.True(container.Resolve<ILoginInfoService>().Login(ServerFixture.SubAdmin, ServerFixture.SubAdminPassword).Result);
        ServiceLocator.SetServices(container);
        return container;
    }

    /// <summary>Waits for what the view models' async loads do on the thread pool (in the program, the UI thread).</summary>
    public static async Task Until(Func<bool> done)
    {
        for (var end = DateTime.Now.AddSeconds(10); !Safe(done); await Task.Delay(20))
            Assert.True(DateTime.Now < end, "timed out");
    }

    /// <summary>A list read while a load is still filling it is read again.</summary>
    private static bool Safe(Func<bool> done)
    {
        try { return done(); }
        catch (InvalidOperationException) { return false; }
    }
}
