/*
 * Asks an administrator for a name and password and verifies them through the user service. The
 * check command is enabled only while both fields hold non-whitespace text, because a change to
 * either field re-queries haveInput. On success the dialog closes with Yes and passes both
 * credentials back to the caller. On rejection it shows a failure notice first and then closes
 * with No.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using Prism.Services.Dialogs;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace DrareVik.Client.Controls.ViewModels
{
    public partial class UserCheckViewModel : ObservableObject, IDialogAware
    {
        private IUserGRPC userGRPC;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(AdminCheckCommand))]
        private string adminName;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(AdminCheckCommand))]
        private string password;

        public UserCheckViewModel()
        {
            userGRPC = ServiceLocator.GetService<IUserGRPC>();
        }

        public event Action<IDialogResult> RequestClose;

        /// <summary>
        /// Serves as the command's CanExecute; for example, a name of "  " makes it false even when
        /// a password is set.
        /// </summary>
        private bool haveInput => !string.IsNullOrWhiteSpace(AdminName) && !string.IsNullOrWhiteSpace(Password);

        /// <summary>
        /// 对话框标题
        /// </summary>
        public string Title
        {
            get
            {
                return Application.Current.FindResource("AdminCheckTx")?.ToString();
            }
        }

        /// <summary>
        /// 提示对话框确定按钮方法
        /// </summary>
        [RelayCommand(CanExecute = nameof(haveInput))]
        private async Task AdminCheck()
        {
            // The dialog stays open until the service answers, and that answer alone decides
            // whether it closes as Yes or No.
            var accepted = await userGRPC.AdminCheck(this.AdminName, this.Password);
            if (accepted)
            {
                RequestClose?.Invoke(new DialogResult(ButtonResult.Yes, new DialogParameters
                {
                    {"AdminName", AdminName },
                    {"Password",Password }
                }));
            }
            else
            {
                // The notice is raised before the dialog is asked to close.
                CheckFail();
                RequestClose?.Invoke(new DialogResult(ButtonResult.No));
            }

        }

        /// <summary>
        /// Tells the operator the check failed; kept apart so that the check itself needs no window.
        /// </summary>
        private static void CheckFail()
        {
            ConfirmDialog.Confirm(Application.Current.FindResource("CheckFail") as string ?? "");
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
        }
    }
}
