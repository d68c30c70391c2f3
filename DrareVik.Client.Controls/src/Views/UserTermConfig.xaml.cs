using Prism.Common;

using DrareVik.Client.GRPC;

using System.Windows;
using System.Windows.Controls;


namespace DrareVik.Client.Controls.Views;

/// <summary>
/// UserTermConfig.xaml 的交互逻辑
/// </summary>
public partial class UserTermConfig : UserControl
{
    /// <summary>
    /// Layout shell pairing an account box with a list of terminals.
    /// </summary>
    public UserTermConfig()
    {
        InitializeComponent();
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
        // Closing the host window ends the dialog with no result.
        Window.GetWindow(this)?.Close();
    }
}
