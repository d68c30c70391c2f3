using Prism.Ioc;
using Prism.Modularity;
using DrareVik.Client.Module.Alarm.ViewModels;
using DrareVik.Client.Module.Alarm.Views;
namespace DrareVik.Client.Module.Alarm;

public partial class AlarmProfile : IModule
{
	/// <summary>
	/// Called after all modules are registered; this module does no further setup at that point.
	/// </summary>
	public void OnInitialized(IContainerProvider containerProvider)
	{
    }

	/// <summary>
	/// One AlarmDatas is shared by every page and node; the trigger task dialog is registered
	/// under the name its callers show it by, nameof(TiggerTaskCreate).
	/// </summary>
	public void RegisterTypes(IContainerRegistry containerRegistry)
	{
		containerRegistry.RegisterSingleton<AlarmDatas>();
		containerRegistry.RegisterDialog<TiggerTaskCreate>();
	}
}
