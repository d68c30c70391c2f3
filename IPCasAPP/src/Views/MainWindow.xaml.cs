/*
 * Hosts the application's main shell window. The constructor inserts the menu bar, recolours the
 * toolbar and main menu whenever the menu bar reports a theme, registers the window as the
 * application's main window and wires its view model's Loaded and Unloaded commands. It tracks the
 * last non-minimised window state so that restoring from the tray icon returns to it. A logout
 * raised by MemoryDataService sets isLogout and shuts the application down, and the Closed handler
 * then starts the executable again.
 */
using IPCasAPP.Controls;
using IPCasAPP.ViewModels;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Text.RegularExpressions;
using Prism.Ioc;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.Controls;

namespace IPCasAPP.Views {
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window {
        private MemoryDataService memoryDataService;
        /// <summary>
        /// Last non-minimised state; it is updated on every size change and used when restoring.
        /// </summary>
        private WindowState state;
        private bool hide=false; //隐藏后激活标记
        /// <summary>
        /// Set only by LogoutHandler; it decides whether closing the window relaunches the program.
        /// </summary>
        private bool isLogout = false;
        public MainWindow(IContainerProvider containerProvider) {
            InitializeComponent();
            SetLogo();
            MenuBar menuBar = containerProvider.Resolve<MenuBar>();
            // The handler is attached before InitTheme runs, so any colours InitTheme reports are
            // applied to the bars.
            menuBar.OnColorSelect += ColorChangedHandler;
            //初始化顶栏颜色
            menuBar.InitTheme();
            _menu.Children.Add(menuBar);
            Application.Current.MainWindow = this;
            memoryDataService = ServiceLocator.GetService<MemoryDataService>();
            // Logout is raised by the shared MemoryDataService, so this window reacts to logouts
            // started anywhere.
            memoryDataService.LogOutDelegate += LogoutHandler;
            this.SizeChanged += mainWindow_SizeChanged;
            // The window's view model and the events its commands answer.
            var viewModel = containerProvider.Resolve<MainWindowViewModel>();
            DataContext = viewModel;
            Loaded += (s, e) => viewModel.Loaded.Execute();
            Unloaded += (s, e) => viewModel.Unloaded.Execute();
        }

        //切换顶栏颜色
        private void ColorChangedHandler(Color MainMenuColor, Color ToolBarColor) {
            _ToolBar.Background = new SolidColorBrush(ToolBarColor);
            _MainNemu.Background = new SolidColorBrush(MainMenuColor);
        }

        /// <summary>
        /// 左上角LOGO
        /// </summary>
        private void SetLogo() {
            _logo.Children.Clear();
            _logo.Children.Add(GetBanner("Logo", null));
        }

        public void SetBanner(string LogoKey, string TextKey) {
            _banner.Children.Clear();
            _banner.Children.Add(GetBanner(LogoKey, TextKey));
        }

        /// <summary>
        /// Static, so a banner can be built without a window. A missing or failing LogoKey lookup
        /// leaves the banner without an image. The image path is the resource text appended to the
        /// application base directory; for example, a value of img/logo.png becomes BaseDirectory
        /// followed by img/logo.png.
        /// </summary>
        public static Banner GetBanner(string LogoKey, string TextKey) {
            Banner banner = new Banner();

            ResourceDictionary resource = Application.Current.Resources;

            if (LogoKey != null) {
                string imagePath = null;
                try {
                    imagePath = resource[LogoKey].ToString();
                } catch {

                }
                if (imagePath != null) {
                    banner.Image = AppDomain.CurrentDomain.BaseDirectory + imagePath;
                }
            }

            if (TextKey != null) {
                string text = resource[TextKey].ToString();
                if (text != null) {
                    banner.Text = text;
                }
            }

            return banner;
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        private void LogoutHandler() {
            isLogout = true;
            try {
                // Shutdown is marshalled to the UI thread, and any exception raised while shutting
                // down is ignored.
                Application.Current?.Dispatcher.Invoke(() => {
                    Application.Current.Shutdown();
                });
            } catch {
            }
        }


        /// <summary>
        /// 关闭按钮
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) {
            //退出确认
            bool? isExit = ConfirmDialog.Confirm(ConfirmDialog.DialogType.Exit);
            if (isExit == true) {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// 退出确认
        /// </summary>
        /// <returns></returns>
        public bool IsExit() {
            // Only a true result counts, so a dialog closed with null keeps the window open. The
            // tray icon is disposed before the exit is reported.
            bool isExit = ConfirmDialog.Confirm(ConfirmDialog.DialogType.Exit) == true;
            if (isExit)
                NotifyIcon.Dispose();
            return isExit;
        }

        /// <summary>
        /// 最大化按钮
        /// </summary>
        private void BtnMax_Click(object sender, RoutedEventArgs e) {
            if (WindowState == WindowState.Normal) {
                WindowState = WindowState.Maximized;
            }
            else if (WindowState == WindowState.Maximized) {
                WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// 最小化按钮
        /// </summary>
        private void BtnMin_Click(object sender, RoutedEventArgs e) {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 任务栏恢复
        /// </summary>
        private void NotifyIconContextContent_Click(object sender, RoutedEventArgs e) {
            // Restores to the state saved by mainWindow_SizeChanged rather than always to Normal.
            if (this.WindowState == WindowState.Minimized) {
                WindowState = state;
            }
            else {
                //置顶（防止隐藏过程中弹出的窗口不得焦点）
                if (hide) {
                    mainWindow.Show();
                    WindowState = state;
                    hide = !hide;
                }
            }
            // Setting Topmost on and then off brings the window to the front without leaving it
            // always on top.
            this.Topmost = true;
            this.Topmost = false;
        }

        /// <summary>
        /// 窗口大小发生改变
        /// </summary>
        private void mainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Minimised is never stored, so a restore cannot return to minimised.
            if (WindowState != WindowState.Minimized)
            {
                state = WindowState;
            }
            if (WindowState == WindowState.Maximized)
            {
                // Maximised content is inset by 8 on every side; other states use no margin.
                _mainContent.Margin = new Thickness(8);
            }
            else
            {
                _mainContent.Margin = new Thickness(0);
            }
        }

        /// <summary>
        /// 退出系统
        /// </summary>
        private void ExitSystem_Click(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// 关闭前事件
        /// </summary>
        private void mainWindow_Closing(object sender, CancelEventArgs e) {
            NotifyIcon.Dispose();
        }
        /// <summary>
        /// 窗口关闭事件
        /// </summary>
        private void mainWindow_Closed(object sender, EventArgs e) {
            NotifyIcon.Dispose();
            var exeName = Application.ResourceAssembly.Location;
            // The running assembly's path with .dll replaced by .exe is started only after a
            // logout, for example App.dll becomes App.exe, so the program starts afresh. A normal
            // close does not relaunch.
            string newName = Regex.Replace(exeName, ".dll", ".exe");
            if (isLogout)
            {
                Process.Start(newName);
            }
        }
    }
}
