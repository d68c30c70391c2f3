/*
 * Shows one menu list entry bound to a MenuListNode. The constructor sets that node as both the
 * DataContext and the read-only MenuListNode property. ShowList and HideList toggle the
 * CheckToShowFileList check box.
 */
using DrareVik.Client.Core.BindableObject;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DrareVik.Client.Core.Controls
{
    /// <summary>
    /// MenuListItem.xaml 的交互逻辑
    /// </summary>
    public partial class MenuListItem : UserControl
    {
        public MenuListItem(MenuListNode menuListNode)
        {
            InitializeComponent();
            this.DataContext = menuListNode;
            MenuListNode = menuListNode;
        }

        public void ShowList()
        {
            CheckToShowFileList.IsChecked = true;
        }
        public void HideList()
        {
            CheckToShowFileList.IsChecked = false;
        }

        public MenuListNode MenuListNode { get; }

        private void menuListItem_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            //冒泡滚轮事件
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = MouseWheelEvent,
                Source = sender,
            };
            // A new MouseWheelEvent with the same device, time and delta is raised from the sender
            // itself, so it starts at this item and travels up through its ancestors.
            var element = sender as FrameworkElement;
            element.RaiseEvent(eventArg);
        }
    }
}
