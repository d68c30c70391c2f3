// Stand-in for Prism's modules (Prism.Modularity), which are not served. Written from the program's callers.
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void OnInitialized(IContainerProvider containerProvider);

        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public interface IModuleCatalog
    {
        IEnumerable<Type> Modules { get; }

        IModuleCatalog AddModule(Type moduleType);
    }

    /// <summary>The modules in the order they were added; they are initialized in that order.</summary>
    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> _modules = new();

        public IEnumerable<Type> Modules => _modules;

        public IModuleCatalog AddModule(Type moduleType)
        {
            _modules.Add(moduleType);
            return this;
        }
    }

    public static class ModuleCatalogExtensions
    {
        public static IModuleCatalog AddModule<T>(this IModuleCatalog catalog)
            where T : IModule => catalog.AddModule(typeof(T));
    }
}
