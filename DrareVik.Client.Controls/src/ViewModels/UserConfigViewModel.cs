/*
 * Backs a change-password dialog for one user passed in when it opens. OnDialogOpened fills the
 * account and name fields and picks admin mode, which applies when a logged-in admin edits someone
 * else's account. Confirm sends an edit-password request over gRPC and shows the outcome. It then
 * logs out after a user's own successful change, or otherwise closes the dialog with OK.
 */
using Prism.Services.Dialogs;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using System;
using System.Windows;
using DrareVik.Client.Core.BindableObject;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Diagnostics.CodeAnalysis;
using Application = System.Windows.Application;
using Utils = DrareVik.Client.Core.Utils;

namespace DrareVik.Client.Controls.ViewModels
{
    public partial class UserConfigViewModel : ObservableObject, IDialogAware
    {
        /// <summary>
        /// All three services come from the service locator in the constructor, so they are set
        /// before any command runs.
        /// </summary>
        private IUserGRPC userGRPC;
        private MemoryDataService DataService;
        private ILoginInfoService loginInfoService;
        /// <summary>
        /// The user record being edited; it goes into the request as-is, after its name may have
        /// been updated.
        /// </summary>
        [ObservableProperty]
        private UserProp userProp;

        /// <summary>
        /// Each edit to these four fields re-checks canComfirm, so Confirm is enabled only once all
        /// four are non-blank.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
        public string account;
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
        public string userName;
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
        private string oldPass;
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
        private string newPass;
        /// <summary>
        /// True when an admin edits another account; in that case OldPass holds the admin's own
        /// password, not the user's.
        /// </summary>
        [ObservableProperty]
        private bool isAdmin = false;

        public UserConfigViewModel()
        {
            userGRPC = Utils.ServiceLocator.GetService<IUserGRPC>();
            DataService = Utils.ServiceLocator.GetService<MemoryDataService>();
            loginInfoService = Utils.ServiceLocator.GetService<ILoginInfoService>();
        }
        [RelayCommand]
        private void Loaded(Window dialog)
        {
        }

        /// <summary>
        /// Whitespace-only input counts as blank, so a NewPass of three spaces keeps Confirm
        /// disabled.
        /// </summary>
        private bool canComfirm => !string.IsNullOrWhiteSpace(Account) && !string.IsNullOrWhiteSpace(UserName)
            && !string.IsNullOrWhiteSpace(OldPass) && !string.IsNullOrWhiteSpace(NewPass);

        [RelayCommand(CanExecute = nameof(canComfirm))]
        private async void Confirm()
        {
            // The edited name is written onto the UserProp object the caller handed in, so the
            // caller sees the change even if the request fails.
            if (UserName != UserProp.Name) UserProp.Name = UserName;
            var request = new DrareVik.Protobuf.EditPassRequest()
            {
                User = UserProp,
                IsAdmin = IsAdmin,
                NewPass = NewPass
            };
            if (IsAdmin)
            {
                // Admin mode authenticates with the logged-in admin's account and the password
                // typed into the old-password field.
                request.AdminName = loginInfoService.User.Account;
                request.AdminPass = OldPass;

            }
            else
            {
                request.OldPass = OldPass;
            }
            var reply = await userGRPC.EditPassword(request);
            string message = reply ? Application.Current.FindResource("ChangePassSuccess").ToString() 
                : Application.Current.FindResource("ChangePassFail").ToString();
            ConfirmDialog.Confirm(Visibility.Hidden, Visibility.Visible, Visibility.Hidden,
                Application.Current.FindResource("DialogTitle") as string, message,
                "", Application.Current.FindResource("BtnOK") as string);
            // Only a successful change of one's own password ends the session; a failure, or any
            // admin edit, just closes with OK after the message.
            if (!IsAdmin & reply)
            {
                DataService.Logout();
            }
            else
            {
                RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
            }
        }
        public string Title => Application.Current.FindResource("ChangePasswdTx").ToString();
        public event Action<IDialogResult>? RequestClose;
        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {

        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // Without a non-null User parameter, the dialog asks to close with No straight away.
            if (parameters.TryGetValue<UserProp>("User", out var user) && user != null)
            {
                UserProp = user;
                Account = UserProp.Account;
                UserName = UserProp.Name;
                // An admin editing their own account still goes through the normal old-password
                // path.
                IsAdmin = loginInfoService.IsAdmin && loginInfoService.User.Account != user.Account;
            }
            else
            {
                RequestClose?.Invoke(new DialogResult(ButtonResult.No));
            }
        }
    }
}
