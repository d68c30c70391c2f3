/*
 * Backs a dialog that assigns terminals to one user. On open it fills Terms with the tree nodes
 * whose ids match the user's current terminals. SelectTerm replaces that list from a selection
 * dialog. Confirm sends the chosen terminal ids over gRPC and closes only when the server accepts
 * them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Services.Dialogs;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.GRPC;
using DrareVik.Client.Controls.Views;
using DrareVik.Protobuf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Application = System.Windows.Application;
using Utils = DrareVik.Client.Core.Utils;

namespace DrareVik.Client.Controls.ViewModels
{
    public partial class UserTermConfigViewModel : ObservableObject, IDialogAware
    {
        [ObservableProperty]
        private UserPropNode user;

        [ObservableProperty]
        private ObservableCollection<GroupOrTermTreeNode> terms;

        public UserTermConfigViewModel()
        {
            // The backing field is assigned directly, so Terms is non-null before OnDialogOpened
            // adds to it.
            terms = new ObservableCollection<GroupOrTermTreeNode>();
        }

        [RelayCommand]
        private void SelectTerm()
        {
            // A cancelled selection leaves the current list untouched; otherwise the list is
            // replaced wholesale, not merged.
            bool result = TermSelectDialog.SelectTerms(Terms, out var items);
            if (!result) return;
            Terms?.Clear();
            Terms?.AddRange(items);
        }

        [RelayCommand]
        private async void Confirm()
        {
            // The user's local term list is emptied before the request is sent; the request
            // carries only the selected terminal ids. A refused or failed request gets the list
            // back, is told and keeps the dialog open.
            var oldTerms = User?.UserProp?.Terms?.ToList();
            User?.UserProp?.Terms?.Clear();
            var grpc = Utils.ServiceLocator.GetService<IUserGRPC>();
            var request = new TermConifgRequset();
            request.Terms.AddRange(Terms.Select(t=>t.TermInfo.Id));
            request.User = User.UserProp;
            if (!await grpc.TermConfig(request))
            {
                User?.UserProp?.Terms?.AddRange(oldTerms);
                ConfirmDialog.Confirm(Application.Current.FindResource("SetTermFail") as string ?? "");
                return;
            }
            // Reached only when the request succeeded, so the dialog closes with OK.
            RequestClose.Invoke(new DialogResult(ButtonResult.OK));
        }

        public event Action<IDialogResult>? RequestClose;

        public string Title => Application.Current.FindResource("TermConfPTx").ToString();

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {

        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // A missing or null User leaves the list empty and the dialog open, unlike the
            // password dialog, which closes.
            if (parameters.TryGetValue<UserPropNode>("User", out var user) && user != null)
            {
                User = user;
                // Matching is by id: user terms with TermId 3 and 7 pick the tree nodes whose Id
                // is 3 or 7, in tree order.
                var termIds = User.UserProp.Terms.Select(t => t.TermId).ToList();
                var data = Utils.ServiceLocator.GetService<MemoryDataService>();
                Terms.AddRange(data.TreeTermNodes.Where(t => termIds.Contains(t.Id)).ToList());
            }
        }
    }
}
