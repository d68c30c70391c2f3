/*
 * Code-behind for the alarm task page. It binds to a located AlarmTaskPageViewModel, runs its
 * LoadedCommand when the page loads, and re-raises stack panel wheel scrolling from the panel
 * itself.
 */
using System.Windows;
using System.Windows.Input;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Module.Alarm.ViewModels;

namespace DrareVik.Client.Module.Alarm.Views;

/// <summary>
/// AlarmTaskPage.xaml 的交互逻辑
/// </summary>
public partial class AlarmTaskPage
{
	public AlarmTaskPage()
	{
		InitializeComponent();
		DataContext = ServiceLocator.GetService<AlarmTaskPageViewModel>();
		// Unlike the other pages' parameterless Loaded, this command runs with a null parameter.
		Loaded += (s, e) => (DataContext as AlarmTaskPageViewModel)?.LoadedCommand.Execute(null);
	}

	private void StackPanel_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
	{
		var e2 = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
		{
			RoutedEvent = MouseWheelEvent,
			Source = sender
		};
		if (sender is not FrameworkElement s)
		{
			return;
		}
		s.RaiseEvent(e2);
	}
}
