using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Xml.Linq;
using DrareVik.Client.Controls;
using DrareVik.Client.Controls.ViewModels;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database;
using DrareVik.Client.GRPC;
using DrareVik.Client.Module.Alarm;
using DrareVik.Client.Module.Media;
using DrareVik.Client.Module.Media.ViewModels;
using DrareVik.Client.Module.RealTime;
using DrareVik.Client.Module.SysConfig;
using DrareVik.Client.Module.TimeTask;
using DrareVik.Client.Module.TimeTask.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Services.Dialogs;
using Xunit;

namespace DrareVik.Client.Tests;

/// <summary>
/// The program's start as App (009) sets it out, on the Prism stand-in. Without WPF these cannot run here: the modules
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
    /// modules in App's order, the service locator and the database file as App.InitializeModules sets them, then the
    /// log-in the windows and pages come after, to the stand-in server.
    /// </summary>
    private static Container Start()
    {
        var container = TestDatabase.Create();   // ServiceModule, first in the catalog, over a new database file
        container.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
        container.RegisterSingleton(typeof(IDialogService), typeof(DialogService));
        container.RegisterServices(services => services.AddMemoryCache());
        container.RegisterSingleton<MemoryDataService>();
        foreach (var module in new IModule[] { new ServiceModule(), new GrpcModule(), new TimeTaskModule(), new SysConfigProfile(),
                     new MediaProfile(), new ControlsProfile(), new RealTimeProfile(), new AlarmProfile() })
            if (module is GrpcModule or RealTimeProfile)
                module.RegisterTypes(container);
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

    /// <summary>
    /// MainWindow gives each page of its menus that sets no view model itself the one named after it (X.Views.Foo:
    /// X.ViewModels.FooViewModel, in the page's assembly); the pages that set their own use the same names.
    /// </summary>
    [Fact]
    public void EachPageOfTheMainWindowsMenusHasAViewModelNamedAfterIt()
    {
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(root.FullName, "Program.slnx"))) root = root.Parent;
        var window = XDocument.Load(Path.Combine(root.FullName, "009_IPCasAPP/src/Views/MainWindow.xaml")).Root;
        var pages = window.Descendants().Where(e => e.Parent?.Name.LocalName is "ManuTabItem" or "SubManuTabItem" && e.Name.LocalName != "TabControl")
            .Select(e =>
            {
                var clr = e.Name.NamespaceName.Split(';');   // clr-namespace:X.Views[;assembly=Name]
                return (Namespace: clr[0]["clr-namespace:".Length..], Assembly: clr.Length > 1 ? clr[1]["assembly=".Length..] : "IPCasAPP", e.Name.LocalName);
            }).ToList();
        Assert.Equal(17, pages.Count);

        var missing = pages.Where(p => !TypeNames(p.Assembly).Contains(p.Namespace.Replace(".Views", ".ViewModels") + "." + p.LocalName + "ViewModel"))
            .Select(p => p.LocalName);
        Assert.Equal(new[] { "ExaminationModeConfigPage" }, missing);   // 009's own exam-mode page is an empty page with none
    }

    /// <summary>The classes an assembly beside the tests defines, read from its metadata (loading them would need WPF).</summary>
    private static HashSet<string> TypeNames(string assembly)
    {
        using var pe = new PEReader(File.OpenRead(Path.Combine(AppContext.BaseDirectory, assembly + ".dll")));
        var metadata = pe.GetMetadataReader();
        return metadata.TypeDefinitions.Select(metadata.GetTypeDefinition)
            .Select(t => metadata.GetString(t.Namespace) + "." + metadata.GetString(t.Name)).ToHashSet();
    }
}
