// Stand-in for Prism's application start-up (Prism.DryIoc.PrismApplication), which is not served. Written from the
// program's App: ConfigureViewModelLocator, the container with the types Prism provides, RegisterTypes,
// ConfigureModuleCatalog, CreateShell, InitializeModules (each module: RegisterTypes, then OnInitialized),
// then OnInitialized shows the main window.
using System.Windows;
using System.Windows.Markup;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Services.Dialogs;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.DryIoc")]

namespace Prism.DryIoc
{
    /// <summary>
    /// Runs the start-up sequence once from OnStartup and loads every catalog module in catalog
    /// order. Unlike Prism's module manager, it honours no on-demand mode and no module
    /// dependencies.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        private readonly Container _container = new();
        private readonly IModuleCatalog _moduleCatalog = new ModuleCatalog();

        public IContainerProvider Container => _container;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ConfigureViewModelLocator();
            _container.RegisterInstance(typeof(IModuleCatalog), _moduleCatalog);
            _container.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
            _container.RegisterSingleton(typeof(IDialogService), typeof(DialogService));
            RegisterTypes(_container);
            ConfigureModuleCatalog(_moduleCatalog);
            var shell = CreateShell();
            if (shell != null)
                MainWindow = shell;
            InitializeModules();
            OnInitialized();
        }

        protected virtual void ConfigureViewModelLocator() { }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog) { }

        protected abstract Window CreateShell();

        protected virtual void InitializeModules()
        {
            foreach (var moduleType in _moduleCatalog.Modules.ToList())
            {
                var module = (IModule)_container.Resolve(moduleType);
                module.RegisterTypes(_container);
                module.OnInitialized(_container);
            }
        }

        protected virtual void OnInitialized() => MainWindow?.Show();
    }
}
