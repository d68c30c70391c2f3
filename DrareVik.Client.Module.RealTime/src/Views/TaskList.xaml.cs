using CommunityToolkit.Mvvm.Messaging;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Module.RealTime.ViewModels;
using System.Windows.Controls;

namespace DrareVik.Client.Module.RealTime.Views;

public partial class TaskList : UserControl
{
    /// <summary>
    /// Holds only layout; the task filter toggles are defined in markup. The view model is the one
    /// shared instance RealTimeProfile registers; resolving it here, when the main window builds its
    /// pages after login, opens its control stream and subscribes it to PlayMediaEvent.
    /// </summary>
    public TaskList()
    {
        InitializeComponent();
        DataContext = ServiceLocator.GetService<TaskListViewModel>();
    }
}
