using Prism.Common;
using Prism.Services.Dialogs;

using DrareVik.Client.Core.Controls;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database;

using System.Windows;
using System.Windows.Controls;

namespace DrareVik.Client.Controls.Views;

/// <summary>
/// UserConfig.xaml 的交互逻辑
/// </summary>
public partial class UserConfig : UserControl
{
    /// <summary>
    /// Password change layout. Its logic lives in a view model.
    /// </summary>
    public UserConfig()
    {
        InitializeComponent();
        // Focus starts on the old password, not the account box, so the operator begins by typing
        // the current password; it can take focus only once loaded.
        Loaded += (s, e) => OldPass.Focus();
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
        // Closing the host window ends the dialog with no result.
        Window.GetWindow(this)?.Close();
    }
}
