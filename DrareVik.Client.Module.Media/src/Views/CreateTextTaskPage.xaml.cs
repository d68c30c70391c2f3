/*
 * UserControl code-behind whose constructor only loads the layout defined in its XAML.
 */
using System.Windows.Controls;

namespace DrareVik.Client.Module.Media.Views;

/// <summary>
/// CreateTextTaskPage.xaml 的交互逻辑
/// </summary>
public partial class CreateTextTaskPage : UserControl
{
    public CreateTextTaskPage() => InitializeComponent();
}
