using DrareVik.Client.Controls.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DrareVik.Client.Module.SysConfig.Views
{
    /// <summary>
    /// IntercomConfig.xaml 的交互逻辑
    /// </summary>
    public partial class IntercomConfig : UserControl
    {
        public IntercomConfig()
        {
            InitializeComponent();
            // Hides the list's target select bar for as long as this dialog is shown.
            sourceList.TargetSelectBar.Visibility = Visibility.Hidden;
        }

        private void IntercomConfig_Unloaded(object sender, RoutedEventArgs e)
        {
            // Shows the bar again when the dialog unloads, since the list control may be used
            // elsewhere.
            sourceList.TargetSelectBar.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Marks the wheel handled, so an inner list does not scroll, and raises a new MouseWheel
        /// event on the sender, which bubbles from there up to an outer scroll host.
        /// </summary>
        private void StackPanel_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            eventArg.Source = sender;
            (sender as FrameworkElement).RaiseEvent(eventArg);
        }
    }
}
