/*
 * Shows the same kind of list entry as MenuListItem, but bound to a MediaLibNodeRemote, with an
 * optional play button and file drop handling. Passing playBtn as false collapses _PlayBtn, so it
 * takes no layout space. The wheel handler forwards scrolling the same way, raising a copied
 * MouseWheelEvent from the sender.
 */
using Microsoft.Win32.SafeHandles;
using DrareVik.Client.Core.BindableObject;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DrareVik.Client.Core.Controls
{
    /// <summary>
    /// MenuListItemRemote.xaml 的交互逻辑
    /// </summary>
    public partial class MenuListItemRemote : UserControl
    {
        public MenuListItemRemote(MediaLibNodeRemote menuListNode, bool playBtn = true)
        {
            InitializeComponent();
            this.DataContext = menuListNode;
            MenuListNode = menuListNode;
            if (!playBtn)
            {
                _PlayBtn.Visibility = Visibility.Collapsed;
            }
        }

        public void ShowList()
        {
            CheckToShowFileList.IsChecked = true;
        }
        public void HideList()
        {
            CheckToShowFileList.IsChecked = false;
        }

        public MediaLibNodeRemote MenuListNode { get; }

        private void menuListItem_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            //冒泡滚轮事件
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = MouseWheelEvent,
                Source = sender,
            };
            var element = sender as FrameworkElement;
            element.RaiseEvent(eventArg);
        }

        private void menuListItem_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops get the Copy effect, and any other data gets None.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Copy;
            else
                e.Effects = DragDropEffects.None;
            
        }

        private void menuListItem_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // Reads the first dropped path. Missing file data or an empty list throws, and the
                // exception message is shown in a message box.
                var name = ((string[])e.Data.GetData(DataFormats.FileDrop)).GetValue(0).ToString();

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
