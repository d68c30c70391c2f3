/*
 * Builds the item's XAML content and binds it to the given PlayTaskNode.
 */
using DrareVik.Client.Core.BindableObject;

namespace DrareVik.Client.Core.Controls;

public partial class TaskListItemControl
{
    public TaskListItemControl(PlayTaskNode playTaskNode)
    {
        InitializeComponent();
        DataContext = playTaskNode;
    }
}
