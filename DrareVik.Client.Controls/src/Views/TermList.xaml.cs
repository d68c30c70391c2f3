/*
 * A control listing groups and terms with its own TermListViewModel. The _group and _term toggles
 * expand their rows to share the free space, or shrink them to their content. Two radio buttons
 * pick term or group mode. Each one expands its matching section and collapses the other, so only
 * one is open at a time. Wheel events inside the StackPanel are raised again as bubbling
 * MouseWheel events, so scrolling over it also reaches its ancestors.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DrareVik.Client.Controls.ViewModels;
using DrareVik.Client.Core.Utils;

namespace DrareVik.Client.Controls.Views
{
    /// <summary>
    /// TermList.xaml 的交互逻辑
    /// </summary>
    public partial class TermList : UserControl
    {
        public TermList()
        {
            InitializeComponent();
            // The list keeps its own view model, whatever page hosts it.
            DataContext = ServiceLocator.GetService<TermListViewModel>();
        }
        private void StackPanel_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The copy keeps the device, timestamp and delta, but it is raised as MouseWheel from
            // the sender. The original preview event is not marked handled, so it carries on as
            // well.
            MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            eventArg.Source = sender;
            FrameworkElement orignalSource = sender as FrameworkElement;
            orignalSource?.RaiseEvent(eventArg);
        }
        /// <summary>
        /// Exposes the targetSelectBar grid to code that hosts this control.
        /// </summary>
        public Grid TargetSelectBar => this.targetSelectBar;

        private async void _group_Checked(object sender, RoutedEventArgs e)
        {
            // A star height lets the group row take the remaining space, and Auto on uncheck
            // shrinks it to its header.
            groupRegion.Height = new GridLength(1, GridUnitType.Star);
        }

        private void _group_Unchecked(object sender, RoutedEventArgs e)
        {
            groupRegion.Height = new GridLength(1, GridUnitType.Auto);
        }

        private void _term_Checked(object sender, RoutedEventArgs e)
        {
            termRegion.Height = new GridLength(1, GridUnitType.Star);
        }

        private void _term_Unchecked(object sender, RoutedEventArgs e)
        {
            termRegion.Height = new GridLength(1, GridUnitType.Auto);
        }

        private void TermModelRBTN_Checked(object sender, RoutedEventArgs e)
        {
            var rbtn = (sender as RadioButton);
            // The null checks cover the case where Checked fires while the XAML is still loading,
            // before _term and _group are assigned.
            if (rbtn.IsChecked == true && _term != null && _group != null)
            {
                _term.IsChecked = true;
                _group.IsChecked = false;
            }
        }

        private void GroupModelRBTN_Checked(object sender, RoutedEventArgs e)
        {
            var rbtn = (sender as RadioButton);
            // Mirrors TermModelRBTN_Checked: group mode opens the group section and closes the
            // term section.
            if (rbtn.IsChecked == true && _term != null && _group != null)
            {
                _group.IsChecked = true;
                _term.IsChecked = false;
            }
        }
    }
}
