using Prism.Common;
using Prism.Services.Dialogs;

using DrareVik.Client.Core.Controls;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database;

using System.Windows;
using System.Windows.Controls;

namespace DrareVik.Client.Controls.Views;

/// <summary>
/// UserConfigNew.xaml 的交互逻辑
/// </summary>
public partial class UserConfigNew : UserControl
{
    /// <summary>
    /// 是否放弃弹窗
    /// </summary>
    public bool IsCancel { get; set; }

    /// <summary>
    /// Account and new password entry. The caller reads IsCancel to tell whether the operator
    /// abandoned the dialog.
    /// </summary>
    public UserConfigNew()
    {
        InitializeComponent();
        Loaded += (s, e) => Text_UserAccount.Focus();
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
        // Closing the host window ends the dialog with no result.
        Window.GetWindow(this)?.Close();
    }

    /// <summary>
    /// Wired only to the Confirm button, so sender is always a Button. Moving focus onto it makes
    /// the text boxes lose focus. That is the moment a TextBox Text binding with the default
    /// trigger writes its value to the source.
    /// </summary>
    private void Confirm_Click(object sender, RoutedEventArgs e)
    {
        Button? button = sender as Button;
        button!.Focus();
    }


}
