/*
 * Code-behind for the alarm config page. It binds to a located AlarmConfigPageViewModel, runs its
 * Loaded command when the page loads, and re-raises stack panel wheel scrolling as a new event
 * whose source is that panel.
 */
using System.Windows;
using System.Windows.Input;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Module.Alarm.ViewModels;

namespace DrareVik.Client.Module.Alarm.Views;

/// <summary>
/// AlarmConfigPage.xaml 的交互逻辑
/// </summary>
public partial class AlarmConfigPage
{
	public AlarmConfigPage()
	{
		InitializeComponent();
		DataContext = ServiceLocator.GetService<AlarmConfigPageViewModel>();
		// The as-cast with ?. means a missing or mismatched view model skips the command instead
		// of throwing.
		Loaded += (s, e) => (DataContext as AlarmConfigPageViewModel)?.Loaded.Execute();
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
