using Prism.Ioc;
using Prism.Modularity;
using DrareVik.Client.Module.TimeTask.Models;
using DrareVik.Client.Module.TimeTask.ViewModels;
using DrareVik.Client.Module.TimeTask.Views;

namespace DrareVik.Client.Module.TimeTask
{
    /// <summary>
    /// 定时开关机模块
    /// </summary>
    public class TimeTaskModule : IModule
    {
        /// <summary>
        /// 当模块加载成功后执行初始化操作
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        /// <summary>
        /// The task list, the task editor and each task row share one TimeTaskData, so the task chosen
        /// for editing is the one the editor opens; the time dialog is opened by its class name.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<TimeTaskData>();
            containerRegistry.RegisterDialog<TimeSettingDialog>();
        }
    }
}
