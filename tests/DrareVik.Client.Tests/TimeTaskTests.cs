using DrareVik.Client.Core.Events;
using DrareVik.Client.GRPC;
using DrareVik.Client.Module.TimeTask.ViewModels;
using DrareVik.Protobuf;
using Prism.Events;
using Prism.Ioc;
using Prism.Services.Dialogs;
using Xunit;

namespace DrareVik.Client.Tests;

/// <summary>
/// The TimeTask pages' view models as the program creates them, against the stand-in server. Cannot run here: what
/// builds text from the WPF resources (a row's status text, so a refresh that updates rows in place and keeps the
/// selection; the schedule summary; the time dialog's open and confirm) and the editor's load, checks and save, which
/// read the terminal tree (its nodes hold WPF values).
/// </summary>
[Collection("Database")]   // ServiceLocator is process-wide: the classes that set it run one at a time
public class TimeTaskTests
{
    /// <summary>
    /// TimeTaskData as TimeTaskModule registers it (one shared instance); its other registration,
    /// RegisterDialog&lt;TimeSettingDialog&gt;, loads a WPF control.
    /// </summary>
    private static Container Program(AnsweringDialogs dialogs)
    {
        var container = ModulePrograms.Create(dialogs);
        container.RegisterSingleton<TimeTaskData>();
        return container;
    }

    [Fact]
    public async Task TaskListShowsTheUsersTasksFrozenLastAndDropsDeletedOnes()
    {
        var container = Program(new AnsweringDialogs());
        Assert.True(await container.Resolve<ILoginInfoService>().Login(ServerFixture.User, ServerFixture.UserPassword));
        var ring = container.Resolve<IRingGRPC>();
        var name = ServerFixture.Unique("tt-list");
        Assert.True(await ring.SaveTask(new TimeTaskInfo { Name = name + "-a", Freeze = true }));
        Assert.True(await ring.SaveTask(new TimeTaskInfo { Name = name + "-b" }));

        var page = container.Resolve<TaskPageViewModel>();
        Assert.Same(container.Resolve<TimeTaskData>(), page.TaskData);   // the list, the editor and the rows share it
        // the page's load asks for every task's status; UpdateStatusHandler merges the reply on the UI thread
        await ring.UpdateTaskStatus(page.TaskData.MergeStatus);
        Assert.Equal(new[] { name + "-b", name + "-a" }, page.TaskData.TimeTaskNodes.Select(n => n.Name));

        // a row's delete, once confirmed, deletes on the server and refreshes: the rows go
        foreach (var node in page.TaskData.TimeTaskNodes.ToList())
            Assert.True(await ring.DeleteTaskById(node.TimeTask.Id));
        await ring.UpdateTaskStatus(page.TaskData.MergeStatus);
        Assert.Empty(page.TaskData.TimeTaskNodes);
    }

    [Fact]
    public void EditorTakesUploadedMediaAndHandsTheTimeDialogTheTaskItself()
    {
        var dialogs = new AnsweringDialogs();
        var container = Program(dialogs);
        int mediaChanges = 0;
        container.Resolve<IEventAggregator>().GetEvent<MediaChangeEvent>().Subscribe(() => mediaChanges++);
        var editor = container.Resolve<TaskCreateViewModel>();
        editor.RingTask = new TimeTaskInfo();            // as Loaded starts a new task

        var media = new MediaData { Id = 81, MediaName = "bell.mp3" };
        dialogs.Answer = (dialog, _) => new DialogResult(ButtonResult.OK, new DialogParameters { { "Medias", new List<MediaData> { media } } });
        editor.UploadFileCommand.Execute(null);
        Assert.Equal(new[] { "bell.mp3" }, editor.FileList.Select(m => m.MediaName));
        Assert.Equal(1, mediaChanges);

        // the time dialog edits the task in place (its OK also rebuilds the summary from WPF resources)
        dialogs.Answer = (dialog, parameters) =>
        {
            Assert.Same(editor.RingTask, parameters.GetValue<TimeTaskInfo>("TimeTask"));
            parameters.GetValue<TimeTaskInfo>("TimeTask").StartTime = "08:00:00";
            return new DialogResult(ButtonResult.Cancel);
        };
        editor.TimeConfCommand.Execute(null);
        Assert.Equal(new[] { "UploadFileDialog", "TimeSettingDialog" }, dialogs.Shown);
        Assert.Equal("08:00:00", editor.RingTask.StartTime);
    }

    [Fact]
    public void ScheduleDialogCarriesTimesAndRepeatsByWeekDays()
    {
        var dialog = Program(new AnsweringDialogs()).Resolve<TimeSettingDialogViewModel>();
        (dialog.ActiveHour, dialog.ActiveMinute, dialog.ActiveSecond) = (23, 59, 59);
        dialog.ActiveSecondAddCmd.Execute();             // past midnight
        Assert.Equal((0, 0, 0), (dialog.ActiveHour, dialog.ActiveMinute, dialog.ActiveSecond));
        dialog.DurationSecondSubCmd.Execute();           // below nothing: the longest duration
        Assert.Equal((23, 59, 59), (dialog.DurationHour, dialog.DurationMinute, dialog.DurationSecond));

        dialog.IsRepeated = true;
        dialog.SelAll = true;
        Assert.True(dialog.Monday && dialog.Wednesday && dialog.Sunday);
        dialog.NotContinue = true;
        dialog.IsRepeated = false;                       // no repeat: no day, no end date
        Assert.False(dialog.Monday || dialog.Sunday || dialog.SelAll || dialog.NotContinue);
    }

    [Fact]
    public async Task RingPageListsTheServersTasks()
    {
        var container = Program(new AnsweringDialogs());
        var name = ServerFixture.Unique("tt-ring");
        Assert.True(await container.Resolve<IRingGRPC>().SaveTask(new TimeTaskInfo { Name = name }));

        var page = container.Resolve<RingPageViewModel>();
        await ModulePrograms.Until(() => page.TaskList.Any(t => t.Name == name));
    }
}
