/*
 * Registers this assembly's dialogs with Prism when the module loads. RegisterTypes names
 * DialogWindow as the window that hosts every dialog and adds each dialog view under its class
 * name. OnInitialized does nothing.
 */
using Prism.Ioc;
using Prism.Modularity;
using DrareVik.Client.Controls.BaseControl;
using DrareVik.Client.Controls.Views;

namespace DrareVik.Client.Controls
{
    public class ControlsProfile : IModule
    {
        /// <summary>
        /// Left empty because everything this module provides is registered in RegisterTypes, which
        /// Prism calls before this method.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {

        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Every dialog is opened through the dialog service by its class name, and hosted in
            // this assembly's DialogWindow.
            containerRegistry.RegisterDialogWindow<DialogWindow>();
            // The name callers pass is the bare class name, for example "UserCheck", not the
            // namespace-qualified one.
            containerRegistry.RegisterDialog<UserCheck>();
            containerRegistry.RegisterDialog<UserConfigNew>();
            containerRegistry.RegisterDialog<UserTermConfig>();
            containerRegistry.RegisterDialog<UserConfig>();
            containerRegistry.RegisterDialog<TermSelectDialog>();
            containerRegistry.RegisterDialog<GroupConfDialog>();
            containerRegistry.RegisterDialog<TermConfDialog>();
            containerRegistry.RegisterDialog<UpDateTermDialog>();
            containerRegistry.RegisterDialog<UploadFileDialog>();
            containerRegistry.RegisterDialog<UploadProgress>();
        }
    }
}
