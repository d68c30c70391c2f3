using CommunityToolkit.Mvvm.Messaging;
using System.Windows.Controls;

namespace DrareVik.Client.Module.RealTime.Views;

public partial class TaskList : UserControl
{
    /// <summary>
    /// Holds only layout; the task filter toggles are defined in markup.
    /// </summary>
    public TaskList()
    {
        InitializeComponent();
    }
}
