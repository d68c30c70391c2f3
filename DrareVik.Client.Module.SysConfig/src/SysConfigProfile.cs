/*
 * Prism module that registers IntercomConfig as a dialog with the container; its initialization
 * hook does nothing.
 */
using Prism.Ioc;
using Prism.Modularity;
using DrareVik.Client.Module.SysConfig.Views;

namespace DrareVik.Client.Module.SysConfig
{
    public class SysConfigProfile : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
         
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterDialog<IntercomConfig>();
        }
    }
}
