/*
 * Backs a dialog that creates a new group or edits an existing one, holding its name, channel and
 * member terminals. OnDialogOpened reads a tree node parameter, where a null value means create
 * mode. It also snapshots all existing groups and their channels from the memory data service and
 * fills the fields. CheckChennal moves the channel to a free number, both on open and from the
 * LostFocus command. Confirm checks the name and channel against the snapshot, sends an update or
 * a save through the group gRPC service, and then closes the dialog with OK.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Ioc;
using Prism.Services.Dialogs;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using DrareVik.Client.Controls.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace DrareVik.Client.Controls.ViewModels
{
    public partial class GroupConfDialogViewModel : ObservableObject, IDialogAware
    {
        private IGroupGRPC groupGRPC;
        private MemoryDataService DataService;

        /// <summary>
        /// Terminals that belong to the group. The same collection instance is kept and only its
        /// contents are replaced, so bindings to it stay attached.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GroupOrTermTreeNode> devList;

        [ObservableProperty]
        private string name;
        [ObservableProperty]
        private int channel = 1;
        /// <summary>
        /// Node being edited. It stays null in create mode, which CheckChennal and Confirm handle
        /// through null-conditional access.
        /// </summary>
        private GroupOrTermTreeNode group;
        [ObservableProperty]
        private bool isCreate;

        [ObservableProperty]
        private string title;

        public GroupConfDialogViewModel()
        {
            groupGRPC = ServiceLocator.GetService<IGroupGRPC>();
            DataService = ServiceLocator.GetService<MemoryDataService>();
            DevList = new ObservableCollection<GroupOrTermTreeNode>();
        }


        /// <summary>
        /// Snapshot of all groups taken when the dialog opens. It includes the group being edited,
        /// so that group's own name and channel appear here too.
        /// </summary>
        private List<GroupData>? groupList;

        private List<int> Channels;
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
            groupList = DataService.TreeGroupNodes.Select(g => g.GroupData).ToList();
            Channels = groupList.Select(g => g.Channel).ToList();
            // A missing parameter closes the dialog at once with Cancel. A parameter that is
            // present but null selects create mode.
            if (!parameters.TryGetValue("GroupOrTermTreeNode", out GroupOrTermTreeNode? treeNode))
            {
                RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
            }
            else
            {
                if (treeNode == null)
                {
                    Title = Application.Current.FindResource("GroupTitleTx") + "";
                    IsCreate = true;
                }
                else
                {

                    Title = Application.Current.FindResource("GroupEditTitleTx") + "";
                    group = treeNode;
                    Name = treeNode!.Name;
                    Channel = treeNode!.Channel;
                    IsCreate = false;
                    DevList.AddRange(treeNode!.Children);
                }
                // Runs after IsCreate and Channel are set. In create mode the default 1 moves to
                // the next free channel. In edit mode Channel equals the group's own channel, so
                // it comes back unchanged.
                Channel = CheckChennal();
            }
        }

        /// <summary>
        /// Clamps the channel to 1..9999, then steps upward past channels already in use, at most
        /// once per existing group. Example: used channels 1, 2 and 3 with Channel 1 give 2, then
        /// 3, then 4, which is free, so 4 is returned. In edit mode an unchanged channel is left
        /// alone, since the group's own channel is always in Channels.
        /// </summary>
        private int CheckChennal()
        {
            var ch = Channel;
            if (IsCreate)
            {
                if (ch < 1) ch = 1;
                if (ch > 9999) ch = 9999;
                if (Channels != null)
                {
                    for (int i = 0; i < Channels.Count(); i++)
                    {
                        if (Channels.Contains(ch)) ch++;
                        else
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                if (Channel != group?.Channel)
                {
                    if (ch < 1) ch = 1;
                    if (ch > 9999) ch = 9999;
                    if (Channels != null)
                    {
                        for (int i = 0; i < Channels.Count(); i++)
                        {
                            if (Channels.Contains(ch)) ch++;
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return ch;
        }

        /// <summary>
        /// Uses string.Equals, which is ordinal and case-sensitive, so names that differ only in
        /// case do not count as existing.
        /// </summary>
        private bool isNameExist(string name)
        {
            var exist = false;
            if (groupList != null)
            {
                foreach (var item in groupList)
                {
                    if (item.Name.Equals(name))
                    {
                        exist = true;
                        break;
                    }
                }
            }
            return exist;
        }
        [RelayCommand]
        void LostFocus()
        {
            Channel = CheckChennal();
        }
        [RelayCommand]
        private async void Confirm()
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                NoName();
                return;
            }
            // Applied only when creating. In edit mode the group's own name is in groupList and
            // would always match.
            if (isNameExist(Name) && IsCreate)
            {
                NameExist();
                return;
            }
            // The limit is on UTF-8 bytes, not characters. Forty ASCII characters pass, but 14
            // three-byte characters make 42 bytes and are rejected.
            var bytes = Encoding.UTF8.GetBytes(Name);
            if (bytes.Length>40)
            {
                NameToLong();
                return;
            }
           

            // Checked again here because a typed channel may not have gone through CheckChennal.
            // In edit mode, keeping the group's own channel is allowed.
            if (IsCreate && groupList.Select(g => g.Channel).Contains(Channel))
            {
                ChannelIsExist();
                return;
            }
            if (!IsCreate && group?.Channel != Channel && groupList.Select(g => g.Channel).Contains(Channel))
            {
                ChannelIsExist();
                return;
            }
            if (!IsCreate)
            {
                // The GroupData held by the edited tree node is changed in place, with its
                // terminal list fully replaced from DevList, before it is sent.
                var gr = group?.GroupData;
                if (gr != null)
                {
                    gr.Name = Name;
                    gr.Channel = Channel;
                    gr.TermInfos.Clear();
                    gr.TermInfos.AddRange(DevList.Select(t=>t.TermInfo).ToList());
                    await groupGRPC.UpdateGroupData(gr);
                }
            }
            else
            {
                var groupData = new GroupData();
                groupData.Name = Name;
                groupData.Channel = Channel;
                groupData.TermInfos.AddRange(DevList.Select(t => t.TermInfo).ToList());
                await groupGRPC.SaveGroupData(groupData);
            }

            // Reached only after the save or update call completes. Any early return above leaves
            // the dialog open.
            RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
        }
        public void NameExist()
        {
            ConfirmDialog.Confirm(Visibility.Hidden
                 , Visibility.Visible
                 , Visibility.Hidden, Application.Current.FindResource("DialogTitle") as string
                 , Application.Current.FindResource("GroupExTipTx") as string, ""
                 , Application.Current.FindResource("BtnOK") as string
                 , "", null);
        }

        public void NoName()
        {
            ConfirmDialog.Confirm(Visibility.Hidden
                 , Visibility.Visible
                 , Visibility.Hidden, Application.Current.FindResource("DialogTitle") as string
                 , Application.Current.FindResource("GroupNameTipTx") as string, ""
                 , Application.Current.FindResource("BtnOK") as string
                 , "", null);
        }

        public void NameToLong()
        {
            ConfirmDialog.Confirm(Visibility.Hidden
                 , Visibility.Visible
                 , Visibility.Hidden, Application.Current.FindResource("DialogTitle") as string
                 , "名称长度过长", ""
                 , Application.Current.FindResource("BtnOK") as string
                 , "", null);
        }

        void ChannelIsExist()
        {
            ConfirmDialog.Confirm(Visibility.Hidden
                , Visibility.Visible
                , Visibility.Hidden, Application.Current.FindResource("DialogTitle") as string
                , Application.Current.FindResource("ChannelExist") as string, ""
                , Application.Current.FindResource("BtnOK") as string
                , "", null);
        }


        [RelayCommand]
        public void SelectTerms()
        {
            // DevList is replaced only when the selection dialog returns true. Cancelling keeps
            // the current terminals.
            var res = TermSelectDialog.SelectTerms(DevList, out IList<GroupOrTermTreeNode?>? arg);
            if (res == true)
            {
                DevList.Clear();
                DevList.AddRange(arg);
            }
        }

        [RelayCommand]
        private void Cancel()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }
    }
}
