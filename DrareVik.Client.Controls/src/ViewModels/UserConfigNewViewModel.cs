/*
 * Collects a new user's account, password, display name and optional list of terms and submits
 * them through the user service. The confirm command is enabled only while all three text fields
 * hold non-whitespace text. Confirm builds a UserProp with one UserTermDto per selected term,
 * awaits AddUser, and closes the dialog as OK on success. A failed reply shows a notice chosen by
 * its error code before closing as No, and an exception while building or sending closes as No
 * without a notice. Notices go through ConfirmDialog, with the title and OK button text taken from
 * application resources.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using Prism.Services.Dialogs;
using DrareVik.Protobuf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

namespace DrareVik.Client.Controls.ViewModels
{
    public partial class UserConfigNewViewModel : ObservableObject, IDialogAware
    {
        private IUserGRPC userGRPC;

        /// <summary>
        /// Replaced on each Confirm call, so it holds only the most recently submitted user.
        /// </summary>
        private UserProp userProp;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
        private string userAccount;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
        private string userPassword;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
        private string userName;

        /// <summary>
        /// Starts empty, in which case the new user is sent with no terms.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<TermInfo> selectTermList;

        public UserConfigNewViewModel()
        {
            userGRPC = ServiceLocator.GetService<IUserGRPC>();
            selectTermList = new ObservableCollection<TermInfo>();
        }

        /// <summary>
        /// 对话框标题
        /// </summary>
        public string Title
        {
            get
            {
                return Application.Current.FindResource("UserNewTx").ToString();
            }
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

        public event Action<IDialogResult> RequestClose;

        /// <summary>
        /// CanExecute for ConfirmCommand, re-queried whenever any of the three fields changes; the
        /// name is required here, though Confirm itself checks only account and password.
        /// </summary>
        private bool canConfirm => !string.IsNullOrWhiteSpace(UserName) &&
                !string.IsNullOrWhiteSpace(UserPassword) &&
                !string.IsNullOrWhiteSpace(UserAccount);

        /// <summary>
        /// 提示对话框确定按钮方法
        /// </summary>
        [RelayCommand(CanExecute = nameof(canConfirm))]
        private async Task Confirm()
        {
            // These checks repeat the CanExecute rule for account and password, showing a
            // resource-based notice instead of sending the request if either is blank.
            if (string.IsNullOrWhiteSpace(UserAccount))
            {
                TipSomething("UserNameTipTx");
                return;
            }
            if (string.IsNullOrWhiteSpace(UserPassword))
            {
                TipSomething("UserPasswdTipTx");
                return;
            }

            var isSetOk = false;
            try
            {
                // Each selected term becomes a UserTermDto carrying only its Id; with three
                // selected terms the request carries three entries in the same order.
                List<UserTermDto> UserTerms = new List<UserTermDto>();
                if (SelectTermList != null)
                {
                    foreach (var term in SelectTermList)
                    {
                        var userTerm = new UserTermDto
                        {
                            TermId = term.Id,
                        };
                        UserTerms.Add(userTerm);
                    }
                }
                userProp = new UserProp();
                userProp.Name = UserName;
                userProp.Account = UserAccount;
                userProp.Password = UserPassword;
                if (SelectTermList != null)
                    userProp.Terms.AddRange(UserTerms);

                var res = await userGRPC.AddUser(userProp);

                if (res.IsSuccess)
                {

                    isSetOk = true;
                    RequestClose.Invoke(new DialogResult(ButtonResult.OK));
                    return;
                }
                else
                {
                    // Each known error maps to its own resource key; any other error code shows no
                    // notice but still closes the dialog as No.
                    if (res.Error == AddUserReply.Types.UserError.AccountExist)
                    {
                        TipSomething("ExistUserName");
                    }
                    else if (res.Error == AddUserReply.Types.UserError.PasswordError)
                    {
                        TipSomething("PasswordShort");
                    }
                    else if (res.Error == AddUserReply.Types.UserError.CountMax)
                    {
                        TipSomething("IsMaxUser");
                    }
                    RequestClose.Invoke(new DialogResult(ButtonResult.No));
                }

            }
            catch (Exception e)
            {
                RequestClose.Invoke(new DialogResult(ButtonResult.No));
            }

        }


        /// <summary>
        /// Shows the message text exactly as given, with the same title and OK button text that
        /// TipSomething uses.
        /// </summary>
        public void ShowMessage(string message)
        {
            ConfirmDialog.Confirm(
               Visibility.Visible,
               Visibility.Collapsed,
               Visibility.Visible,
               Application.Current.FindResource("DialogTitle") as string,
               message,
               "",
               Application.Current.FindResource("BtnOK") as string,
               "",
               null
               );
        }

        /// <summary>
        /// Looks up tipStr as a resource key, so the notice shows the localized string rather than
        /// the key itself.
        /// </summary>
        public void TipSomething(string tipStr)
        {
            ConfirmDialog.Confirm(
               Visibility.Visible,
               Visibility.Collapsed,
               Visibility.Visible,
               Application.Current.FindResource("DialogTitle") as string,
               Application.Current.FindResource(tipStr) as string,
               "",
               Application.Current.FindResource("BtnOK") as string,
               "",
               null
               );
        }
    }

}
