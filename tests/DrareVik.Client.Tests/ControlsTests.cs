using DrareVik.Client.Controls.ViewModels;
using DrareVik.Client.GRPC;
using DrareVik.Client.Core.ControlInterFace;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database.Entity;
using DrareVik.Client.Database.Service;
using DrareVik.Protobuf;
using Prism.Ioc;
using Prism.Services.Dialogs;
using Xunit;

namespace DrareVik.Client.Tests;

/// <summary>
/// The shared dialogs of DrareVik.Client.Controls, driven through their view models as their windows drive them.
/// </summary>
[Collection("Database")]
public class ControlsTests
{
    /// <summary>The play-list window as the view model sees it: its selection, the library picker and its close.</summary>
    private class PlayListWindow : IFilePlayNew
    {
        public bool IsCreate { get; set; }
        public MediaPlayList FilePlayTask { get; set; }
        public bool? DialogResult { get; set; }
        public List<MediaPlayFile> Selected = new();
        public List<MediaPlayFile> Library = new();
        public List<string> Tips = new();
        public bool Closed;

        public List<MediaPlayFile> GetSelectedFiles() => Selected.ToList();
        public void SetSelectFiles(List<MediaPlayFile> lists) => Selected = lists;
        public List<MediaPlayFile> SelectMedias() => Library;
        public void NoTaskName() => Tips.Add("TaskNameTipTx");
        public void NoSelectedFileOrTerm() => Tips.Add("NoTermTipTx");
        public void Close() => Closed = true;
    }

    private static MediaPlayFile File(string name) => new() { FileName = name, FilePath = "/media/" + name, TotalTime = TimeSpan.FromSeconds(30) };

    [Fact]
    public void PlayListIsCreatedAndEditedInTheDatabase()
    {
        var container = TestDatabase.Create();
        ServiceLocator.SetServices(container);

        // create: add three files from the library, move the last one up, delete the first
        var window = new PlayListWindow { IsCreate = true, Library = { File("a.mp3"), File("b.mp3"), File("c.mp3") } };
        var vm = new FilePlayNewViewModel();
        vm.LoadedCommand.Execute(window);
        vm.AddAudioCmd.Execute(window);
        window.Selected = new() { vm.FileList[2] };
        vm.MoveUpCmd.Execute(window);
        Assert.Equal(new[] { "a.mp3", "c.mp3", "b.mp3" }, vm.FileList.Select(f => f.FileName));
        window.Selected = new() { vm.FileList[0] };
        vm.DeleteCmd.Execute(window);

        vm.ConfirmCmd.Execute(window);                       // no name: told so, nothing saved
        Assert.Equal(new[] { "TaskNameTipTx" }, window.Tips);
        Assert.Empty(container.Resolve<IFilePlayService>().All());

        vm.TaskName = "Morning";
        vm.ConfirmCmd.Execute(window);
        Assert.True(window.DialogResult);
        Assert.True(window.Closed);
        var saved = Assert.Single(container.Resolve<IFilePlayService>().All());
        Assert.Equal("Morning", saved.Name);
        Assert.Equal(new[] { "c.mp3", "b.mp3" }, saved.Files.OrderBy(f => f.Order).Select(f => f.FileName));

        // edit: the saved list opens with its files; reorder, rename and save
        window = new PlayListWindow { IsCreate = false, FilePlayTask = saved };
        vm = new FilePlayNewViewModel();
        vm.LoadedCommand.Execute(window);
        Assert.Equal("Morning", vm.TaskName);
        window.Selected = new() { vm.FileList[0] };
        vm.MoveDownCmd.Execute(window);
        vm.TaskName = "Evening";
        vm.ConfirmCmd.Execute(window);
        saved = Assert.Single(container.Resolve<IFilePlayService>().All());
        Assert.Equal("Evening", saved.Name);
        Assert.Equal(new[] { "b.mp3", "c.mp3" }, saved.Files.OrderBy(f => f.Order).Select(f => f.FileName));

        // every file deleted: told so, not saved
        window = new PlayListWindow { IsCreate = true };
        vm = new FilePlayNewViewModel { TaskName = "Empty" };
        vm.LoadedCommand.Execute(window);
        vm.ConfirmCmd.Execute(window);
        Assert.Equal(new[] { "NoTermTipTx" }, window.Tips);
        Assert.Single(container.Resolve<IFilePlayService>().All());
    }
    [Fact]
    public void EqBandsOfATerminalCycle()
    {
        // the terminal dialog builds one node per EQ name from the terminal's bands, in frequency order
        var bands = new List<EQ>
        {
            new() { Name = EQName.Eq2, Frequency = Frequency.Hz125, Value = 3 },
            new() { Name = EQName.Eq2, Frequency = Frequency.Hz250, Value = 20, Current = true, BandWidth = BandWidth.Wide },
            new() { Name = EQName.Eq2, Frequency = Frequency.Hz500, Value = 8 },
        };
        var node = new EQNode(bands, EQName.Eq2);
        Assert.Equal("Eq2", node.EqName);
        Assert.Equal((Frequency.Hz250, 20), (node.Frequency, node.Value));

        node.FreqCommand.Execute(null);
        node.FreqCommand.Execute(null);                  // past the last band it wraps to the first
        Assert.Equal(Frequency.Hz125, node.Frequency);
        Assert.Equal(new[] { true, false, false }, bands.Select(b => b.Current));

        node.Value = 15;                                  // edits land in the terminal's band itself
        node.BwCommand.Execute(null);
        Assert.Equal((15, BandWidth.Narrow), (bands[0].Value, bands[0].BandWidth));
        node.BwCommand.Execute(null);
        node.BwCommand.Execute(null);
        Assert.Equal(BandWidth.Normal, bands[0].BandWidth);
    }
    /// <summary>The program's registrations, logged in to the stand-in server as the sub-admin, as ServiceLocator's.</summary>
    private static IContainerProvider Connected()
    {
        var container = ServerFixture.Instance.Container;
        ServiceLocator.SetServices(container);
        return container;
    }

    /// <summary>Opens a dialog's view model as the dialog service does; the returned function gives the close result.</summary>
    private static Func<IDialogResult> Open(IDialogAware vm, IDialogParameters parameters = null)
    {
        IDialogResult result = null;
        vm.RequestClose += r => result = r;
        vm.OnDialogOpened(parameters ?? new DialogParameters());
        return () => result;
    }

    [Fact]
    public async Task AdminCheckGivesBackTheCheckedNameAndPassword()
    {
        var vm = Connected().Resolve<UserCheckViewModel>();
        var result = Open(vm);
        vm.AdminName = ServerFixture.SubAdmin;
        Assert.False(vm.AdminCheckCommand.CanExecute(null));   // both fields are needed
        vm.Password = ServerFixture.SubAdminPassword;

        await vm.AdminCheckCommand.ExecuteAsync(null);
        Assert.Equal(ButtonResult.Yes, result().Result);
        Assert.Equal(ServerFixture.SubAdmin, result().Parameters.GetValue<string>("AdminName"));
        Assert.Equal(ServerFixture.SubAdminPassword, result().Parameters.GetValue<string>("Password"));
    }

    [Fact]
    public async Task NewUserIsAddedOnTheServer()
    {
        var container = Connected();
        var vm = container.Resolve<UserConfigNewViewModel>();
        var result = Open(vm);
        var account = ServerFixture.Unique("guard");
        vm.UserAccount = account;
        vm.UserPassword = "guard123";
        Assert.False(vm.ConfirmCommand.CanExecute(null));     // the name is needed too
        vm.UserName = "Night guard";

        await vm.ConfirmCommand.ExecuteAsync(null);
        Assert.Equal(ButtonResult.OK, result().Result);
        var added = Assert.Single(await container.Resolve<IUserGRPC>().All(), u => u.Account == account);
        Assert.Equal("Night guard", added.Name);
    }
}
