/*
 * Acts as a Prism module: registration adds a single container entry, and initialization does
 * nothing further.
 */
using Prism.Ioc;
using Prism.Modularity;
using DrareVik.Client.Module.RealTime.ViewModels;

namespace DrareVik.Client.Module.RealTime
{
    public class RealTimeProfile : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Registered as a singleton, so every resolve returns the same instance and its state
            // persists across views.
            containerRegistry.RegisterSingleton<TaskListViewModel>();
        }
    }
}
