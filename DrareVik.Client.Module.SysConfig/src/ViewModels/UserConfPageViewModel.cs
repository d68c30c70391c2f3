/*
 * View model for a user-configuration page: it loads users over gRPC, filters them by the
 * logged-in user's type, and shows them as nodes. Each node's row actions (terminal setup, delete,
 * password edit) come back through one handler. After each successful dialog, the list is reloaded
 * with RefreshUserInfo. Selecting a user fills DevList with the tree nodes of that user's
 * terminals, taken from the shared in-memory data service. The constructor starts the first load.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace DrareVik.Client.Module.SysConfig.ViewModels
{
    public partial class UserConfPageViewModel : ObservableObject
    {
        IUserGRPC userGRPC;
        ITermGRPC termGRPC;
        ILoginInfoService loginInfoService;
        [ObservableProperty]
        private ObservableCollection<UserPropNode> users;
        [ObservableProperty]
        private MemoryDataService dataService;
        [ObservableProperty]
        private ObservableCollection<GroupOrTermTreeNode> devList;
        [ObservableProperty]
        private UserPropNode selectedUser;

        public UserConfPageViewModel() {
            users = new ObservableCollection<UserPropNode>();
            DevList = new ObservableCollection<GroupOrTermTreeNode>();
            loginInfoService = ServiceLocator.GetService<ILoginInfoService>();
            DataService = ServiceLocator.GetService<MemoryDataService>();
            userGRPC = ServiceLocator.GetService<IUserGRPC>();
            termGRPC = ServiceLocator.GetService<ITermGRPC>();
            RefreshUserInfo();
        }
        /// <summary>
        /// Because this is async void, the constructor and dialog callbacks start it without
        /// waiting. The visible list is replaced only after All() completes.
        /// </summary>
        public async void RefreshUserInfo() {
                // Resolves the service again into a local that shadows the userGRPC field.
                IUserGRPC userGRPC = ServiceLocator.GetService<IUserGRPC>();
                List<UserProp> userEntities = await userGRPC.All();
                var nodes = new List<UserPropNode>();
                foreach (var item in userEntities) {
                    UserPropNode node = new UserPropNode(item);
                    // Each node's ConfigDelegate is wired to ConfigHandler, so row actions return
                    // to this view model.
                    node.ConfigDelegate += ConfigHandler;
                    node.IsAdmin = loginInfoService.IsAdmin;
                    // Admin logins see every user, System logins see all but Admin users, and any
                    // other login sees only its own record, matched by Id. For example, a System
                    // login with users [Admin, System, Normal] gets [System, Normal].
                    if (loginInfoService.User.UserType == UserType.Admin) {
                        nodes.Add(node);
                    }
                    else if (loginInfoService.User.UserType == UserType.System) {
                      if(item.UserType == UserType.Admin) continue;
                      nodes.Add(node);
                    }
                    else {
                    if(item.Id == loginInfoService.User.Id) nodes.Add(node);
                    }
                }
            // The bound collection is cleared and refilled on the UI dispatcher, so the whole list
            // is replaced in one step.
            Application.Current.Dispatcher.Invoke(() => {
                Users.Clear();
                Users.AddRange(nodes);
            });
        }
        public bool IsAdmin
        {
            get {
                // Admin rights count only outside test mode, but an attached debugger grants them
                // anyway. This value is the CanExecute gate for CreateUser.
                return (loginInfoService.IsAdmin && !loginInfoService.IsTestMode) || Debugger.IsAttached;
            }
        }
        [RelayCommand(CanExecute = nameof(IsAdmin))]
        void CreateUser() {
            // The admin check must return Yes before the new-user dialog opens; a null result or
            // any other result cancels.
            var result = DrareVik.Client.Controls.Views.UserCheck.CheckAdmin();
            if (result == null || result.Result != Prism.Services.Dialogs.ButtonResult.Yes) return;
           try {
                // The null-conditional skips the dialog if no dialog service is resolved, and any
                // exception from ShowDialog is caught and ignored.
                ServiceLocator.GetService<Prism.Services.Dialogs.IDialogService>()?.ShowDialog("UserConfigNew", result => {
                    if (result.Result == Prism.Services.Dialogs.ButtonResult.OK) {
                        RefreshUserInfo();
                    }
                });
            }
            catch(Exception) {

            }
          
        }

        void ConfigHandler(UserPropNode user) {
            // Chooses the action from the node's Tag string; an unknown tag does nothing.
            if(user.Tag == "term") {
                configTerm(user);
            }
            if(user.Tag == "delete") {
                Delete(user);
            }
            if(user.Tag == "edit") {
                editPass(user);
            
            }
        }

        void configTerm(UserPropNode user) {
            var result = DrareVik.Client.Controls.Views.UserCheck.CheckAdmin();
            if(result == null || result.Result != Prism.Services.Dialogs.ButtonResult.Yes) return;
            var service = ServiceLocator.GetService<Prism.Services.Dialogs.IDialogService>();
            // Unlike editPass, this passes the whole node rather than its UserProp under "User".
            service.ShowDialog("UserTermConfig", new Prism.Services.Dialogs.DialogParameters(){ { "User",user} },res => {
                if (res.Result == Prism.Services.Dialogs.ButtonResult.OK) {
                    RefreshUserInfo();
                }
            });
        }
        async void Delete(UserPropNode obj)
        {
            var result = DrareVik.Client.Controls.Views.UserCheck.CheckAdmin();
            if(result == null || result.Result != Prism.Services.Dialogs.ButtonResult.Yes) return;
            // Deletion is refused for System and Admin users, and for users that still own groups,
            // timed tasks or ring infos. The checks run in that order, and only the first blocking
            // reason is shown before returning.
            if (obj.UserProp.UserType == UserType.System || obj.UserProp.UserType == UserType.Admin) {
                Core.BaseControl.ConfirmDialog.Confirm(Application.Current.FindResource("AdminCantDel") as string);
                return;
            }
            if(obj.UserProp.Groups.Count > 0) {
                Core.BaseControl.ConfirmDialog.Confirm(Application.Current.FindResource("DelGroupFirst") as string);
                return;
            }
            if(obj.UserProp.TimeTasks.Count > 0) {
                Core.BaseControl.ConfirmDialog.Confirm(Application.Current.FindResource("DelTaskFirst") as string);
                return;
            }
            if(obj.UserProp.RingInfos.Count > 0) {
                Core.BaseControl.ConfirmDialog.Confirm(
                    Application.Current.FindResource("DelRingFirst") as string);
                return;
            }
            if (Core.BaseControl.ConfirmDialog.Confirm(Application.Current.FindResource("DeleteUserTx") as string + obj.Name + "？") == true) {
                // The admin name and password entered in the earlier CheckAdmin dialog are sent
                // along with the user to delete.
                var adminName = result.Parameters.GetValue<string>("AdminName");
                var password = result.Parameters.GetValue<string>("Password");
                var request = new DeleteUsersRequest();
                request.Users.Add(obj.UserProp);
                request.AdminName = adminName;
                request.AdminPass = password;
                // The refresh runs only after the delete call finishes, so the list reflects the
                // result.
                await userGRPC.DeleteUser(request);
                
                RefreshUserInfo();
            }
        }
        void editPass(UserPropNode user)
        {
            // No admin check is made before the password dialog opens.
            ServiceLocator.GetService<Prism.Services.Dialogs.IDialogService>()
            .ShowDialog("UserConfig", new Prism.Services.Dialogs.DialogParameters() { { "User", user.UserProp } }, result => 
            {
                if (result.Result == Prism.Services.Dialogs.ButtonResult.OK)
                {
                    RefreshUserInfo();
                }
            });
        }
        [RelayCommand]
        void SelectedChanged() {
            // Clearing first leaves DevList empty when the selection is null.
            DevList.Clear();
            if (SelectedUser != null) {
                // For example, a user with TermIds 3 and 7 gets the tree nodes with Id 3 or 7, in
                // the order of TreeTermNodes.
                var termIds = SelectedUser.UserProp.Terms.Select(t => t.TermId).ToList();
                var list = DataService.TreeTermNodes.Where(t => termIds.Contains(t.Id)).ToList();
                DevList.AddRange(list);
            }          
        }
    }
}
