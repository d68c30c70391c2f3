using Prism.Common;
using Prism.Services.Dialogs;

using DrareVik.Client.Core.Controls;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database;

using System.Windows;
using System.Windows.Controls;

namespace DrareVik.Client.Controls.Views;

/// <summary>
/// UserCheck.xaml 的交互逻辑
/// </summary>
public partial class UserCheck : UserControl
{


    /// <summary>
    /// Shows the "UserCheck" dialog and returns the result passed to its close callback. This only
    /// works because ShowDialog blocks until the dialog closes, so the callback runs before the
    /// return.
    /// </summary>
    public static IDialogResult CheckAdmin()
    {
        var dialogService = ServiceLocator.GetService<IDialogService>();
        IDialogResult? dialogResult = null;
        dialogService.ShowDialog("UserCheck", result => dialogResult = result);
        return dialogResult;
    }

    public UserCheck()
    {
        InitializeComponent();
        // Focus goes to the account box so the operator can type as soon as the dialog opens; it
        // can take focus only once loaded.
        Loaded += (s, e) => Text_UserAccount.Focus();
    }


}
