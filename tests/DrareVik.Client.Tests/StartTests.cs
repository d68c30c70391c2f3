using DrareVik.Client.Controls.ViewModels;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database;
using DrareVik.Client.GRPC;
using DrareVik.Client.Module.Media.ViewModels;
using DrareVik.Client.Module.RealTime;
using DrareVik.Client.Module.SysConfig;
using DrareVik.Client.Module.TimeTask.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Prism.Events;
using Prism.Ioc;
using Prism.Services.Dialogs;
using Xunit;

namespace DrareVik.Client.Tests;

/// <summary>
/// The program's start as App (IPCasAPP) sets it out, on the Prism stand-in. Without WPF these cannot run here: the modules
/// whose RegisterTypes names its dialog views (TimeTask, SysConfig, Media, Controls, Alarm: RegisterDialog&lt;View&gt;
/// loads the view, a UserControl), and the view models holding WPF values or MemoryDataService, whose tree nodes hold
/// them: LoginViewModel, MainWindowViewModel, the RealTime pages, TaskPage, the Alarm pages and dialog, TermPage,
/// GroupConfPage, UserConfPage, LinkConfigPage, IntercomConfig, AlarmLogDialog, TaskCreate, and the Controls dialogs
/// UserTermConfig, UserConfig, TermSelectDialog, GroupConfDialog, TermConfDialog, UploadFileDialog.
/// </summary>
[Collection("Database")]
public class StartTests
{
    /// <summary>
    /// What Prism's start-up and App.RegisterTypes register (App is a WPF Application, so this repeats it), the catalog's
    /// modules that run here (above) in App's order, the service locator and the database file as App.InitializeModules sets them, then the
    /// log-in the windows and pages come after, to the stand-in server.
    /// </summary>
    private static Container Start()
    {
        var container = TestDatabase.Create();   // ServiceModule, first in the catalog, over a new database file
        container.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
        container.RegisterSingleton(typeof(IDialogService), typeof(DialogService));
        container.RegisterServices(services => services.AddMemoryCache());
        // App registers MemoryDataService as a singleton; its constructor builds the terminal tree, whose nodes hold WPF
        // values, so the one here is made without it, as in ModulePrograms: the Media page's first load, which the test
        // waits for, builds its library nodes through it whenever the shared server holds a library.
        container.RegisterInstance(typeof(MemoryDataService), System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(MemoryDataService)));
        new GrpcModule().RegisterTypes(container);
        new RealTimeProfile().RegisterTypes(container);
        ServiceLocator.SetServices(container);

        BaseGRPC.SetIP("127.0.0.1");
        BaseGRPC.SetPort(ServerFixture.Instance.Port.ToString());
        Assert.True(container.Resolve<ILoginInfoService>().Login(ServerFixture.SubAdmin, ServerFixture.SubAdminPassword).GetAwaiter().GetResult());
        return container;
    }

    [Fact]
    public void TheProgramsRegistrationsResolveThePageAndDialogViewModels()
    {
        var container = Start();
        Type[] pages = [typeof(LocalMediaPageViewModel), typeof(ProgramPageViewModel), typeof(RingPageViewModel),
            typeof(SysConfigProfile).Assembly.GetType("DrareVik.Client.Module.SysConfig.ViewModels.SysConfigPageViewModel")];
        Type[] dialogs = [typeof(UserCheckViewModel), typeof(UserConfigNewViewModel), typeof(UpDateTermDialogViewModel),
            typeof(UploadProgressViewModel), typeof(CreateTextTaskPageViewModel), typeof(EditMediaDialogViewModel), typeof(TimeSettingDialogViewModel)];
        foreach (var type in pages.Concat(dialogs))
            Assert.IsType(type, container.Resolve(type));
        Assert.All(dialogs, type => Assert.True(typeof(IDialogAware).IsAssignableFrom(type)));
    }
}
