/*
 * Backs the main window. Services come from ServiceLocator, and each [ObservableProperty] field
 * becomes a change-notifying property the view binds to. The data service's Alarm event drives a
 * red and blue blink of AlarmColor. The Loaded command fetches the terminal RPC service, the user
 * name and the debugger state and starts the clock. The other commands log out, hide or show the
 * main window, and shut down; logout and shutdown run only after a confirm dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using IPCasAPP.Views;
using Prism.Commands;
using Prism.Ioc;
using Prism.Services.Dialogs;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Command;
using System.Collections.ObjectModel;
using static DrareVik.Client.Core.BaseControl.ConfirmDialog;

namespace IPCasAPP.ViewModels;

public partial class MainWindowViewModel : ObservableObject
{
    /// <summary>
    /// The CommunityToolkit generator turns this field into a public DataService property with
    /// change notification, as it does for the other marked fields, for example WindowHeight and
    /// PageHeght.
    /// </summary>
    [ObservableProperty]
    private MemoryDataService dataService;

    public string Version => App.Version;
    private ITermGRPC termRpcService;
    private ISysConfGRPC configService;
    /// <summary>
    /// One source per blink run; while it is null or cancelled, no blink is running.
    /// </summary>
    private CancellationTokenSource alarmCts;
    private readonly ILoginInfoService logininfoservice;
    public bool? IsAdmin => logininfoservice?.IsAdmin; 
    public ObservableCollection<GroupOrTermTreeNode> TermTreeNodes => DataService.TreeNodes;
    #region Xaml绑定属性
    [ObservableProperty]
    private int windowHeight = 720;
    [ObservableProperty]
    private int windowWidth = 1024;
    [ObservableProperty]
    private int pageHeght;
    [ObservableProperty]
    private int pageWidth;
    [ObservableProperty]
    private string time;
    [ObservableProperty]
    private string date; 
    [ObservableProperty]
    private string alarmColor = "black";
    [ObservableProperty]
    private string currentUser; 
    #endregion
    
    public MainWindowViewModel(IContainerProvider containerProvider)
    {
        DataService = ServiceLocator.GetService<MemoryDataService>();
        logininfoservice = ServiceLocator.GetService<ILoginInfoService>();
        DataService.Alarm += Alarm;
        configService = ServiceLocator.GetService<ISysConfGRPC>(); 
    }

    public void Alarm(bool isAlarm)
    {
        // A true call starts a run only when none is active, so repeated alarms do not stack
        // loops; a false call while idle does nothing.
        if (isAlarm && (alarmCts == null || alarmCts.IsCancellationRequested))
        {
            var cts = alarmCts = new CancellationTokenSource();
            var color = new[] { "blue", "red" };
            // The loop runs off the UI thread and alternates blue and red every 400 ms until its own
            // token is cancelled; i starts at 0 and is bumped first, so red shows first. The colour is
            // written under the token's lock, so a cancel cannot fall between the check and the write.
            Task.Run(() =>
            {
                int i = 0;
                while (!cts.IsCancellationRequested)
                {
                    i = (i + 1) % color.Length;
                    lock (cts) if (!cts.IsCancellationRequested) AlarmColor = color[i];
                    Task.Delay(400).Wait();
                }
            });
        }
        else if (!isAlarm && alarmCts != null && !alarmCts.IsCancellationRequested)
        {
            // Because the reset to black happens inside the same lock the loop writes under, no
            // late blue or red write can land after it.
            lock (alarmCts)
            {
                alarmCts.Cancel();
                AlarmColor = "black";
            }
        }
    }
    /// <summary>
    /// 窗体加载完成事件命令
    /// </summary>
    private DelegateCommand loaded;

    private bool hide = false;

    /// <summary>
    /// 窗体加载完成事件命令
    /// </summary>
    public DelegateCommand Loaded =>
        loaded ?? (loaded = new DelegateCommand(ExecuteLoaded));

    void ExecuteLoaded()
    {
        // Read on load rather than in the constructor; logininfoservice.User is expected to be set
        // by now, since its Name is read directly.
        termRpcService = ServiceLocator.GetService<ITermGRPC>(); 
        CurrentUser = logininfoservice.User.Name;
        IsDebugEnv = System.Diagnostics.Debugger.IsAttached;
        // The clock on the main window, ticking each second.
        var clock = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        // DispatcherTimer ticks on the UI thread; the first tick comes one second after Start, so
        // Date and Time stay unset until then.
        clock.Tick += (s, e) =>
        {
            Date = DateTime.Now.ToString("yyyy-MM-dd");
            Time = DateTime.Now.ToString("HH:mm:ss");
        };
        clock.Start();
    }
    /// <summary>
    ///  窗体关闭事件命令
    /// </summary>
    private DelegateCommand unloaded;

    /// <summary>
    ///  窗体关闭事件命令
    /// </summary>
    public DelegateCommand Unloaded =>
        unloaded ?? (unloaded = new DelegateCommand(ExecuteUnloaded));

    void ExecuteUnloaded()
    { 
    }

    private DelegateCommand _logoutCommand;
    public DelegateCommand LogoutCommand =>
     _logoutCommand ?? (_logoutCommand = new DelegateCommand(ExecuteLogoutCommand));

    void ExecuteLogoutCommand()
    { 
        var dr = ConfirmDialog.Confirm(DialogType.LogOut);
        if (dr != true) return;
        DataService.Logout();
    }

    private DelegateCommand _windowCmd;
    public DelegateCommand WindowCmd =>
        _windowCmd ?? (_windowCmd = new DelegateCommand(ExecuteWindowCmd));

    void ExecuteWindowCmd()
    {
        // hide starts false, so the first call hides the main window and the next shows it again;
        // the flag follows only this command's calls.
        if (hide)
        {
            Application.Current.MainWindow.Show();
            hide = !hide;
        }
        else
        {
            Application.Current.MainWindow.Hide();
            hide = !hide;
        }
    }

    private DelegateCommand _exitSystem;
    public DelegateCommand ExitSystem =>
        _exitSystem ?? (_exitSystem = new DelegateCommand(ExecuteExitSystem));

    void ExecuteExitSystem()
    {
        var result = ConfirmDialog.Confirm(DialogType.Exit);
        if (result == true)
        {
            Application.Current.Shutdown();
        }
    }

    [ObservableProperty]
    private bool isDebugEnv = false;
}
