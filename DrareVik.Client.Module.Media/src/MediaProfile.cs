/*
 * Prism module that registers both media views as dialogs, so the dialog service can open them by
 * type name.
 */
using Prism.Ioc;
using Prism.Modularity;
using DrareVik.Client.Module.Media.Views;

namespace DrareVik.Client.Module.Media
{
    public class MediaProfile : IModule
    {
        /// <summary>
        /// Left empty because no setup is needed after registration.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {

        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterDialog<CreateTextTaskPage>();
            containerRegistry.RegisterDialog<EditMediaDialog>();
        }
    }
}
