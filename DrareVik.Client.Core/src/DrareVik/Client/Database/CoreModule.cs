/*
 * Prism module whose registration and initialization are both empty, so loading it adds nothing to
 * the container.
 */
using Prism.Ioc;
using Prism.Modularity;
namespace DrareVik.Client.Database
{
    public class CoreModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {

        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {

        }
    }
}
