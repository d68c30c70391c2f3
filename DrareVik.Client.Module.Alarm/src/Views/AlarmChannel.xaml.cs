/*
 * Code-behind for the alarm channel view. It binds to a located AlarmChannelViewModel, runs that
 * model's Loaded command when the view loads, and re-raises wheel scrolling from a stack panel as
 * a fresh MouseWheel event.
 */
using System.Windows;
using System.Windows.Input;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Module.Alarm.ViewModels;

namespace DrareVik.Client.Module.Alarm.Views;

/// <summary>
/// AlarmChannel.xaml 的交互逻辑
/// </summary>
public partial class AlarmChannel
{
	public AlarmChannel()
	{
		InitializeComponent();
		DataContext = ServiceLocator.GetService<AlarmChannelViewModel>();
		Loaded += (s, e) => (DataContext as AlarmChannelViewModel)?.Loaded.Execute();
	}

	private void StackPanel_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
	{
		var e2 = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
		{
			RoutedEvent = MouseWheelEvent,
			Source = sender
		};
		// The copy is built before this check, so a sender that is not a FrameworkElement just
		// drops it.
		if (sender is not FrameworkElement s)
		{
			return;
		}
		s.RaiseEvent(e2);
	}
}
