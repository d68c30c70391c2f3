/*
 * Bootstraps the Prism application on DryIoc. OnStartup lets only the first process continue into
 * Prism's startup; a later launch wakes the running instance and exits. The container gets a
 * memory cache and one shared MemoryDataService, and the catalog lists the feature modules. After
 * the modules are initialized, InitializeModules loads language resources, enables HTTP/2,
 * publishes the container to ServiceLocator, makes the resolved Login window the main window and
 * creates the local database if its file is missing.
 */
#pragma warning disable CS0436 // Type conflicts with imported type
using IPCasAPP.Common;
using IPCasAPP.Views;
using Microsoft.Extensions.DependencyInjection;
using Prism.DryIoc;
using Prism.Ioc;
using DrareVik.Client.Controls;
using DrareVik.Client.GRPC;
using DrareVik.Client.Module.Alarm;
using DrareVik.Client.Module.Media;
using DrareVik.Client.Module.RealTime;
using DrareVik.Client.Module.SysConfig;
using DrareVik.Client.Module.TimeTask;
using DrareVik.Client.Core;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.Utils;
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using DrareVik.Client.Database;
using Microsoft.EntityFrameworkCore;
using Prism.Modularity;

namespace IPCasAPP
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Win32 calls behind ActivateOtherWindow, which finds a top-level window by caption,
        /// brings it forward and restores it from minimized.
        /// </summary>
        [DllImport("user32", EntryPoint = "FindWindow", CharSet = CharSet.Unicode)]
        private extern static IntPtr FindWindow(string cls, string win);

        [DllImport("user32", EntryPoint = "SetForegroundWindow")]
        private extern static IntPtr SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32", EntryPoint = "IsIconic")]
        private extern static bool IsIconic(IntPtr hWnd);

        [DllImport("user32", EntryPoint = "OpenIcon")]
        private extern static bool OpenIcon(IntPtr hWnd);

        public static string Version
        {
            get
            {
                Version v = Assembly.GetExecutingAssembly().GetName().Version;
                return $"V{v.Major}.{v.Minor}.{v.Build}";
            }
        }

        /// <summary>
        /// A second launch hands its arguments to the first instance, which restores and focuses
        /// its current main window; if LaunchOrReturn returns false this process shuts down without
        /// starting.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // The callback runs in the first process when another launch arrives. MainWindow is
            // whichever window is current at that moment: Login before sign-in, or the main window
            // after LoginOK swaps it in.
            var isFirstInstance = SingleInstanceHelper.ApplicationActivator.LaunchOrReturn(otherInstance =>
            {
                MainWindow.Show();
                MainWindow.WindowState = WindowState.Normal;
                MainWindow.Activate();
                MainWindow.Focus();

            }, e.Args);

            if (isFirstInstance == false)
            {
                Shutdown();
                return;
            }

            base.OnStartup(e);
        }

        private static void ActivateOtherWindow()
        {
            // A null class name matches any window class, so the match depends only on the
            // TitleMain caption; nothing happens if no window has it.
            var other = FindWindow(null, Current.FindResource("TitleMain") as string);
            if (other != IntPtr.Zero)
            {
                SetForegroundWindow(other);
                if (IsIconic(other)) OpenIcon(other);
            }
        }

        protected override void ConfigureViewModelLocator()
        {
            base.ConfigureViewModelLocator();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterServices(AddServiceCollections);

            // One MemoryDataService instance is shared by every class that resolves it.
            containerRegistry.RegisterSingleton<MemoryDataService>();
        }

        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            moduleCatalog.AddModule<ServiceModule>();
            moduleCatalog.AddModule<GrpcModule>();
            moduleCatalog.AddModule<TimeTaskModule>();
            moduleCatalog.AddModule<SysConfigProfile>();
            moduleCatalog.AddModule<MediaProfile>();
            moduleCatalog.AddModule<ControlsProfile>();
            moduleCatalog.AddModule<RealTimeProfile>();
            moduleCatalog.AddModule<AlarmProfile>();

            base.ConfigureModuleCatalog(moduleCatalog);
        }

        void AddServiceCollections(IServiceCollection services)
        {
            services.AddMemoryCache();
        }

        protected override void InitializeModules()
        {
            // Base initialization runs first so that types registered by the modules can be
            // resolved below, for Login and Context.
            base.InitializeModules();
            XamlLanguageConfigHelper.Init("Language", @"Language/{0}.xaml");
            //启用http2的 handle
            AppContext.SetSwitch("System.Net.Http.SocketsHttpHandler.Http2UnencryptedSupport", true);
            // These switches are read when a sockets handler is created, so they must be set
            // before any HTTP client is built.
            AppContext.SetSwitch("System.Net.Http.SocketsHttpHandler.Http2Support", true);
            // The container must be published here because the Context resolution below goes
            // through ServiceLocator.Services.
            ServiceLocator.SetServices(Container);
            var login = Container.Resolve<Login>();
            Current.MainWindow = login;

            DirectoryInfo databaseDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "Database");
            if (!databaseDir.Exists)
            {
                databaseDir.Create();
            }
            // Only the file's presence is checked: when it exists, EnsureCreated is skipped and
            // the schema is left as it is.
            FileInfo databaseFile = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "Database/Client-Database.db");
            if (!databaseFile.Exists)
            {
                Context context = ServiceLocator.Services.Resolve<Context>();
                context.Database.EnsureCreated();
            }
        }

        protected override Window CreateShell()
        {
            // No shell window is created; Login, set as main window in InitializeModules, takes
            // that role.
            return null;
        }
    }
}
