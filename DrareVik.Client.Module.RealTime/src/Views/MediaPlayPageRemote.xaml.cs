/*
 * Code-behind for the remote media play page: it takes its view model from ServiceLocator, refits
 * GridView columns the same way as the local page, and passes mouse wheel turns over menu list
 * items on as a bubbling wheel event.
 */
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Module.RealTime.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DrareVik.Client.Module.RealTime.Views;

public partial class MediaPlayPageRemote : UserControl
{
    public MediaPlayPageRemote()
    {
        InitializeComponent();
        DataContext = ServiceLocator.GetService<MediaPlayPageRemoteViewModel>();
    }

    public void AutoWidth(GridView gv)
    {
        for (int i = 0; i < gv.Columns.Count; i++)
        {
            gv.Columns[i].Width = gv.Columns[i].ActualWidth;
            gv.Columns[i].Width = double.NaN;
        }
    }
    /// <summary>
    /// 鼠标滚轮左右滚动
    /// </summary>
    private void menuListItem_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // A copy with the same delta is raised as MouseWheelEvent from the item, so the item's
        // ancestors receive the wheel turn.
        var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
        {
            RoutedEvent = MouseWheelEvent,
            Source = sender
        };
        var element = sender as FrameworkElement;
        element.RaiseEvent(eventArg);
    }
}
