extern alias server;
using System.Collections.Specialized;
using DrareVik.Client.Core.Events;
using DrareVik.Client.Module.Alarm.ViewModels;
using DrareVik.Protobuf;
using DrareVik.Server.Core.Utils;
using Prism.Events;
using Prism.Ioc;
using Prism.Services.Dialogs;
using Xunit;

namespace DrareVik.Client.Tests;

/// <summary>
/// The Alarm pages' view models as the program creates them, against the stand-in server. The trigger task page
/// (its list holds terminal tree nodes, which hold WPF values) and the dialog's save (its checks show a WPF dialog in
/// the same method) cannot run here.
/// </summary>
[Collection("Database")]   // ServiceLocator is process-wide: the classes that set it run one at a time
public class AlarmTests
{
    [Fact]
    public async Task AlarmLogIsPagedFromTheServer()
    {
        var container = ModulePrograms.Create(new AnsweringDialogs());
        var state = ServerFixture.Instance.State;
        lock (state.Lock)
            for (int i = 0; i < 5; i++)
                state.AlarmLogs.Add(new server::DrareVik.Protobuf.AlarmLogDto());

        var page = container.Resolve<AlarmConfigPageViewModel>();
        int fetched = 0;
        page.AlarmLogs.CollectionChanged += (s, e) => { if (e.Action == NotifyCollectionChangedAction.Reset) Interlocked.Increment(ref fetched); };
        async Task Page(string command, int index)
        {
            int before = fetched;
            page.PageControlCmd.Execute(command);
            await ModulePrograms.Until(() => fetched > before && page.PageIndex == index && page.AlarmLogs.Count is > 0 and <= 2);
        }

        page.PageSize = 2;
        await Page("refresh", 1);
        int last = page.TotalPages;
        Assert.True(last >= 3 && page.TotalCount >= 5);
        await Page("last", last);
        page.PageControlCmd.Execute("next");           // already on the last page: nothing is asked
        Assert.Equal(last, page.PageIndex);
        await Page("prev", last - 1);
        await Page("first", 1);
        page.PageControlCmd.Execute("prev");           // already on the first page
        Assert.Equal(1, page.PageIndex);
        await Page("next", 2);
        page.TargetIndex = 999;                        // a page past the end is jumped to as the last one
        await Page("jump", last);
        Assert.Equal(last, page.TargetIndex);
    }

    [Fact]
    public void TriggerTaskDialogKeepsItsFieldsConsistentAndTakesUploadedMedia()
    {
        var dialogs = new AnsweringDialogs();
        var container = ModulePrograms.Create(dialogs);
        int mediaChanges = 0;
        container.Resolve<IEventAggregator>().GetEvent<MediaChangeEvent>().Subscribe(() => mediaChanges++);
        var dialog = container.Resolve<TiggerTaskCreateViewModel>();

        // power-only and alarm tasks exclude each other, and neither plays media
        dialog.Alarm = true;
        Assert.False(dialog.NotPlayTask);
        dialog.OnlyControlPower = true;
        Assert.False(dialog.Alarm);
        dialog.OnlyControlPower = false;
        Assert.True(dialog.NotPlayTask);

        // the power-on time never exceeds the delay: raising it pushes the delay, lowering the delay pulls it
        dialog.DelayTime = 5;
        dialog.PowerOnTime = 8;
        Assert.Equal(8, dialog.DelayTime);
        dialog.DelayTime = 2;
        Assert.Equal(2, dialog.PowerOnTime);

        // uploaded files join the task's media and the media lists are told; a cancelled upload adds nothing
        var uploaded = new List<MediaData> { new() { Id = 71, MediaName = "siren.mp3" }, new() { Id = 72, MediaName = "exit.mp3" } };
        dialogs.Answer = (name, _) => new DialogResult(ButtonResult.OK, new DialogParameters { { "Medias", uploaded } });
        dialog.UploadFileCommand.Execute(null);
        dialogs.Answer = (name, _) => new DialogResult(ButtonResult.Cancel);
        dialog.UploadFileCommand.Execute(null);
        Assert.Equal(new[] { "UploadFileDialog", "UploadFileDialog" }, dialogs.Shown);
        Assert.Equal(new[] { "siren.mp3", "exit.mp3" }, dialog.FileList.Select(m => m.MediaName));
        Assert.Equal(1, mediaChanges);

        dialog.DeleteFileCommand.Execute(new List<object> { uploaded[0], "not a medium" });
        Assert.Equal(new[] { "exit.mp3" }, dialog.FileList.Select(m => m.MediaName));
    }

    [Fact]
    public void TriggerTasksSortByNameWithFrozenOnesLast()
    {
        ModulePrograms.Create(new AnsweringDialogs());
        var nodes = new System.Collections.ObjectModel.ObservableCollection<TriggerTaskNode>(new[] { ("b", true), ("c", false), ("a", true), ("d", false) }
            .Select(t => new TriggerTaskNode(new TriggerTaskInfo { Name = t.Item1, Freeze = t.Item2 })));
        nodes.CustomSort();
        Assert.Equal(new[] { "c", "d", "a", "b" }, nodes.Select(n => n.Name));
    }
}
