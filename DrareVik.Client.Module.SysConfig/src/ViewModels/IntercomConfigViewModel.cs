/*
 * Shows a dialog for choosing which groups and terminals a source terminal intercoms or broadcasts
 * to, and saves that choice over gRPC. On opening, the source terminal is read from the dialog
 * parameters. The shared group and terminal nodes from MemoryDataService are then loaded into
 * TreeNodes on a background task, and the terminal's saved targets are marked selected. Select and
 * unselect handlers keep CheckedTreeNodes in pick order, and that order is saved as each target's
 * Index. Closing or confirming undoes the changes made to the shared nodes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Services.Dialogs;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using DrareVik.Server.Core.Objects;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace DrareVik.Client.Module.SysConfig.ViewModels
{
    public partial class IntercomConfigViewModel : ObservableObject, IDialogAware
    {
        public IntercomConfigViewModel()
        {
            // The dialog works on the node objects held by this shared service, not on copies of
            // them.
            DataService = Core.Utils.ServiceLocator.GetService<MemoryDataService>();
            CheckedTreeNodes = new ObservableCollection<GroupOrTermTreeNode>();
            TreeNodes = new ObservableCollection<GroupOrTermTreeNode>();
        }
        [ObservableProperty]
        private MemoryDataService dataService;
        [ObservableProperty]
        private object _tag;

        [ObservableProperty]
        private GroupOrTermTreeNode sourceTerm;

        [ObservableProperty]
        private string sourceTermInfo;

        [ObservableProperty]
        private GroupOrTermTreeNode selectedDecodeTerm;

        /// <summary>
        /// The order of this list is the order sent on confirm, where a node's position becomes its
        /// Index.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GroupOrTermTreeNode> checkedTreeNodes;

        [ObservableProperty]
        private ObservableCollection<GroupOrTermTreeNode> treeNodes;

        [ObservableProperty]
        public string title;
        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
            Unloaded();
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // SourceTerm stays null if the parameter is missing, so the info line is skipped and
            // Confirm later does nothing.
            if (parameters.TryGetValue("SourceTerm", out GroupOrTermTreeNode term))
                SourceTerm = term;
            if (SourceTerm != null) SourceTermInfo = $"{Application.Current.FindResource("EncodeTermTx")}:{SourceTerm.Name}({SourceTerm.IPAddress})";
            Title = Application.Current.FindResource("BroadcastSettingsTx").ToString();
            ExecuteLoaded();
        }
        private void ExecuteLoaded()
        {
            // Runs off the UI thread, which is why SetItem and the handlers add to the bound
            // collections through the dispatcher.
            Task.Run(() =>
            {
                foreach (var item in DataService.TreeGroupNodes)
                {
                    SetItem(item);
                }

                foreach (var item in DataService.TreeTermNodes)
                {
                    // Skips the source terminal's own node so it cannot be picked as its own
                    // target.
                    if (item.TermInfo ==SourceTerm.TermInfo) continue;
                    SetItem(item);
                }

                if (SourceTerm?.TermInfo?.Intercom!=null &&SourceTerm.TermInfo.Intercom.Count > 0)
                {
                    // Sorting by Index restores the targets in the order they were saved.
                    var ics = SourceTerm.TermInfo.Intercom.OrderBy(i => i.Index);
                    foreach (var item in ics)
                    {
                        // A saved target is matched on both kind and Id, because a group and a
                        // terminal can share an Id.
                        var node =TreeNodes.FirstOrDefault(t => t.IsTerm == item.IsTerm && t.Id == item.TargetId);
                        if (node != null)
                         node.IsSelect = true;
                    }
                }

            });
        }
        private void UnCheckHandler(GroupOrTermTreeNode treeNode)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                CheckedTreeNodes.Remove(treeNode);
            });
        }
        /// <summary>
        /// Enforces the source terminal's selection rules for a newly selected node; a refused node
        /// is deselected again and is never added to CheckedTreeNodes.
        /// </summary>
        private void CheckHandler(GroupOrTermTreeNode treeNode)
        {
            if(SourceTerm.TermInfo.DeviceType==DeviceType.MCS1010 || SourceTerm.TermInfo.DeviceType == DeviceType.MCS1020)
            {
                //终端与mcs1010只支持对讲，不支持广播
                if (treeNode.ItemType != TargetType.Term || (treeNode.TermInfo.DeviceType != DeviceType.MCS1010 && treeNode.TermInfo.DeviceType != DeviceType.MCS1020))
                {
                    treeNode.IsSelect = false;
                    ConfirmDialog.Confirm(Core.Utils.XamlLanguageConfigHelper.language == "zh-CN" ? "当前终端只支持对讲。" : "The current terminal supports only intercom.");
                    return; 
                }
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                CheckedTreeNodes.Add(treeNode);
            });
            // Fun 17 allows one target, so every other selected node is cleared.
            if (SourceTerm.TermInfo.Fun==17)
            {
                foreach (var item in TreeNodes)
                {
                    if (item != treeNode &&item.IsSelect)
                        item.IsSelect = false;
                }
            }
            else if(SourceTerm.TermInfo.Fun == 18)
            {
                // Fun 18 allows up to four targets. When a fifth is picked, Count is 5, so every
                // other selected node is cleared and removed, and only the new pick remains.
                if (CheckedTreeNodes.Count > 4)
                {
                    foreach (var item in TreeNodes)
                    {
                        if (item != treeNode && item.IsSelect)
                        {
                            item.IsSelect = false;
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                CheckedTreeNodes.Remove(item);
                            });
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Hooks the node into this dialog: it uses the single-select mode instead of check boxes,
        /// and its selection changes reach CheckHandler and UnCheckHandler.
        /// </summary>
        private void SetItem(GroupOrTermTreeNode item)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                item.SelectDelgate += CheckHandler;
                item.UnSelectDelgate += UnCheckHandler;
                item.IsCheckAble = false;
                item.IsSelectAble=true;
                TreeNodes.Add(item);
            });
        }
        /// <summary>
        /// Restores the shared nodes to the state other views use. The handlers are detached before
        /// IsSelect is cleared, so clearing it cannot reach this dialog's handlers.
        /// </summary>
        [RelayCommand]
        private void Unloaded()
        {
            foreach (var item in TreeNodes)
            {
                if (item != null)
                {
                    item.SelectDelgate -= CheckHandler;
                    item.UnSelectDelgate -= UnCheckHandler;
                    item.IsSelectAble = false;
                    item.IsCheckAble = true;
                    item.IsSelect = false;
                }
            }
        }
        public event Action<IDialogResult> RequestClose;

        [RelayCommand]
        private void Close()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }

        /// <summary>
        /// Sends the checked targets in pick order. It closes with OK only after the save succeeds
        /// and the terminal data is refreshed.
        /// </summary>
        [RelayCommand]
        private async void Confirm()
        {
            if (SourceTerm == null) return;
            var termGRPC = Core.Utils.ServiceLocator.GetService<ITermGRPC>();
            var request = new SetIntercomInfoRequest();
            request.SourceId = SourceTerm.Id;
            for (int i = 0; i < CheckedTreeNodes.Count; i++)
            {
                var item = CheckedTreeNodes[i];
                if (item.ItemType == TargetType.Term)
                    request.IntercomInfos.Add(new IntercomInfo() { TargetId = item.TermInfo.Id, EncodeTermId = SourceTerm.Id,IsTerm=true,Index=i });
                if (item.ItemType == TargetType.Group)
                    request.IntercomInfos.Add(new IntercomInfo() { TargetId = item.GroupData.Id, EncodeTermId = SourceTerm.Id , Index = i, IsTerm = false});
            }
            // A refused or failed save is told and keeps the dialog open, so it is not shown as saved.
            if (!await termGRPC.SetIntercom(request))
            {
                ConfirmDialog.Confirm(Application.Current.FindResource("SetTermFail") as string);
                return;
            }
            Unloaded();
            // Refreshing after the save lets other views read the saved intercom list from
            // MemoryDataService.
            await DataService.RefreshTerm();
            RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
        }
    }
}
