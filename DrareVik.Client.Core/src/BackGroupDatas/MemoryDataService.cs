/*
 * Keeps the client's in-memory tree of terminal and group nodes in step with the server. Login
 * reads the MaxVolume setting and loads every group and terminal through RefreshTerm. That load
 * keeps only the current user's records unless the user is an admin, then rebuilds TreeTermNodes,
 * TreeGroupNodes and the top-level TreeNodes on the dispatcher. Login then starts a gRPC status
 * stream and a 200 ms polling loop, both given one CancellationTokenSource that is cancelled when
 * the application exits. Each pushed UpdateStatusReply goes by type to a handler that either
 * patches nodes in place or, for group creation and deletion, reloads the whole tree. Node check
 * callbacks maintain CheckedTreeNodes and the Term/Group/All target switch.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Google.Protobuf.WellKnownTypes;
using Prism.Events;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Events;
using DrareVik.Client.Core.Message;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database.Entity;
using DrareVik.Client.Database.Service;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using DrareVik.Server.Core.Objects;
using DrareVik.Server.Core.Utils;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime;
using System.Windows;
using System.Windows.Threading;


namespace DrareVik.Client.Core.BackGroupDatas
{
    public partial class MemoryDataService : ObservableObject
    {
        /// <summary>
        /// Set at login from the "MaxVolume" system config and later from any
        /// SysConfigChangeMessage with that name; both paths use int.Parse, so a non-numeric value
        /// throws instead of being ignored.
        /// </summary>
        [ObservableProperty]
        private int maxVolume;

        public Action AlarmAction;//这个是报警模块备用代码中暂时保留

        /// <summary>
        /// True only while Login runs, from its first line until both background loops have been
        /// started.
        /// </summary>
        public bool IsLogin = false;
        /// <summary>
        /// Guards Logout so LogOutDelegate runs at most once per instance; nothing in this class
        /// sets it back to false.
        /// </summary>
        private bool isLogout = false;
        /// <summary>
        /// Filtered copies of the last full load, replaced on every reload; newGroup and
        /// deleteGroup edit them before reloading, and they are null until the first load
        /// completes.
        /// </summary>
        private List<GroupData> userGroup;
        private List<TermInfo> userTerm;

        public Action<bool> Alarm;//这个是报警模块备用代码中暂时保留

        public bool IsBlock = false;
        [ObservableProperty]
        private int onlineTerm = 0;

        [ObservableProperty]
        private int termCount = 0;
        [ObservableProperty]
        private int taskCount = 0;
        public OnlineStatus Filter = OnlineStatus.All;

        [ObservableProperty]
        private GroupOrTermTreeNode selectedTreeNode;

        [ObservableProperty]
        private GroupOrTermTreeNode selTermInfoNode;

        [ObservableProperty]
        private ObservableCollection<GroupOrTermTreeNode> filteredTermTreeNode = new ObservableCollection<GroupOrTermTreeNode>();
        /// <summary>
        /// Flat list of every terminal node, rebuilt with new node objects on each reload; the
        /// handlers look up entries here by Id.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GroupOrTermTreeNode> treeTermNodes = new ObservableCollection<GroupOrTermTreeNode>();

        /// <summary>
        /// One node per group. Unlike the terminal list, it is not cleared on reload, so existing
        /// group nodes are matched by Id and updated in place.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GroupOrTermTreeNode> treeGroupNodes = new ObservableCollection<GroupOrTermTreeNode>();
        /// <summary>
        /// Top level of the tree: the group nodes plus the terminal nodes that have no parent
        /// group.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GroupOrTermTreeNode> treeNodes = new ObservableCollection<GroupOrTermTreeNode>();
        /// <summary>
        /// Filled and emptied only by CheckHandler and UnCheckHandler, which are attached to every
        /// node created here.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GroupOrTermTreeNode> checkedTreeNodes = new ObservableCollection<GroupOrTermTreeNode>();

        private bool _isTerm = true;
        /// <summary>
        /// Only assigning true calls TargetTypeChangeHandle, and it does so even when the value was
        /// already true; assigning false just stores the value.
        /// </summary>
        public bool IsTerm { get => _isTerm; set { SetProperty(ref _isTerm, value); if (value) TargetTypeChangeHandle(TargetType.Term); } }
        private bool _isGroup;
        public bool IsGroup { get => _isGroup; set { SetProperty(ref _isGroup, value); if (value) TargetTypeChangeHandle(TargetType.Group); } }

        private bool _isAll;
        public bool IsAll { get => _isAll; set { SetProperty(ref _isAll, value); if (value) TargetTypeChangeHandle(TargetType.All); } }



        /// <summary>
        /// Terminals whose Fun code is 17, 18, 19 or 31. The list is filled on reload and by
        /// newTerm, and entries are removed in termDelete.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GroupOrTermTreeNode> encodeTerms = new ObservableCollection<GroupOrTermTreeNode>();

        [ObservableProperty]
        private List<FolderTreeItem> treeItems;

        private readonly ILoginInfoService loginInfoService;
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// The messenger holds this instance by weak reference, so the registration does not keep
        /// the service alive.
        /// </summary>
        public MemoryDataService(ILoginInfoService loginInfoService, IEventAggregator eventAggregator)
        {
            this.loginInfoService = loginInfoService;
            this.eventAggregator = eventAggregator;
            WeakReferenceMessenger.Default.Register<SysConfigChangeMessage>(this, (recipient, message) =>
            {
                if (message.Value.Name == "MaxVolume")
                {
                    MaxVolume = int.Parse(message.Value.Value);
                }
            });
        }


        /// <summary>
        /// 监控在线状态
        /// </summary>
        public void StartRefreshTermStatus(CancellationTokenSource cts)
        {
            // The loop runs on a pool thread but does all node work inside Dispatcher.Invoke, so
            // bound nodes are only touched on the UI thread; it waits 200 ms between passes.
            Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    try
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {

                            // Within each pass, every terminal runs SetStatus before any group
                            // runs CheckChildren, all in the same dispatcher call.
                            foreach (var term in TreeTermNodes)
                            {
                                term.SetStatus();
                            }
                            foreach (GroupOrTermTreeNode group in TreeGroupNodes)
                            {
                                group.CheckChildren();
                            }
                        });

                        await Task.Delay(200);
                    }
                    catch
                    {

                    }
                }
            });
        }

        //添加取消标记
        public async Task Login()
        {
            IsLogin = true;
            CancellationTokenSource cts = new CancellationTokenSource();
            // The exit handler is attached on the dispatcher thread; it cancels the token shared
            // by the status stream and the polling loop.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Application.Current.Exit += (s, e) => { cts?.Cancel(); };
            });
            var configGRPC = ServiceLocator.GetService<ISysConfGRPC>();
            // If no "MaxVolume" config comes back, MaxVolume keeps its current value.
            var configs = await configGRPC.GetSysConfigs("MaxVolume");
            if (configs != null && configs.Count > 0)
                MaxVolume = int.Parse(configs[0].Value);

            // The user's lists are loaded before the status stream starts, since its group pushes
            // change them.
            await RefreshTerm();
            StartUpdateStatus(cts);
            StartRefreshTermStatus(cts);
            // Reached only when both loops were started without an exception; if any earlier await
            // throws, IsLogin stays true.
            IsLogin = false;
        }

        public Action LogOutDelegate { get; set; }
        /// <summary>
        /// A second call does nothing, so a null reply and a failed reload together still trigger
        /// LogOutDelegate only once.
        /// </summary>
        public void Logout()
        {
            if (isLogout) return;
            isLogout = true;
            LogOutDelegate?.Invoke();
        }
        /// <summary>
        /// Group nodes are not cleared here, which lets RefreshGroupNodes keep and update them
        /// across reloads.
        /// </summary>
        private void Clear()
        {
            TreeNodes?.Clear();
            CheckedTreeNodes?.Clear();
            EncodeTerms?.Clear();
            // TreeTermNodesNoGroup is computed from TreeNodes, so it has to be raised by hand
            // whenever TreeNodes changes.
            OnPropertyChanged("TreeTermNodesNoGroup");
            TreeTermNodes?.Clear();
        }

        public void Filtration(OnlineStatus onlineStatus = OnlineStatus.All)
        {
            Filter = onlineStatus;
        }

        private void StartUpdateStatus(CancellationTokenSource cts)
        {
            IGroupGRPC grpc = ServiceLocator.GetService<IGroupGRPC>();
            // The stream calls updateStatusHandler once for each reply it receives.
            grpc.StartUpdateStatus(cts, updateStatusHandler);
        }

        private void updateStatusHandler(UpdateStatusReply reply)
        {
            // A null reply is treated as loss of the session and logs the user out; no further
            // processing happens for it.
            if (reply == null)
            {
                Logout();
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Every handler in Switch runs on the UI thread. The counters are then recomputed
                // after the node lists have been patched.
                Switch(reply);
            });
            TermCount = TreeTermNodes.Count;
            OnlineTerm = TreeTermNodes.Where(t => t.OnlineStatus == OnlineStatus.Online).Count();
        }

        private void Switch(UpdateStatusReply reply)
        {
            // For terminal replies, TermChangeEvent is published after the node has been patched.
            // For group create and delete it is published before the reload, and updateHandler
            // publishes it again when the reload ends.
            switch (reply.Type)
            {
                case ReplyType.DeleteGroup:
                    eventAggregator.GetEvent<TermChangeEvent>().Publish();
                    deleteGroup(reply);
                    break;
                case ReplyType.NewGroup:
                    eventAggregator.GetEvent<TermChangeEvent>().Publish();
                    newGroup(reply);
                    break;
                case ReplyType.GroupChange:
                    GroupVolume(reply);
                    break;
                case ReplyType.NewTerm:
                    newTerm(reply);
                    eventAggregator.GetEvent<TermChangeEvent>().Publish();
                    break;
                case ReplyType.DeleteTerm:
                    termDelete(reply);
                    eventAggregator.GetEvent<TermChangeEvent>().Publish();
                    break;
                case ReplyType.TermChange:
                    TermChange(reply);
                    eventAggregator.GetEvent<TermChangeEvent>().Publish();
                    break;
                case ReplyType.TermAlarm:
                    TermAlarm(reply);
                    break;
                case ReplyType.TermOnline:
                    TermOnline(reply);
                    break;
                case ReplyType.SetIntercom:
                    SetIntercom(reply);
                    break;
                case ReplyType.SetVolume:
                    SetVolume(reply);
                    break;
            }
            // TreeNodes is re-sorted after every reply, using CustomSort's default key rather than
            // the "Name" key used on a full reload.
            TreeNodes.CustomSort();
        }

        private void SetVolume(UpdateStatusReply reply)
        {
            // A reply that does not unpack as TermInfo, or that names an unknown terminal Id, is
            // ignored.
            if (reply.UpdateItem.TryUnpack(out TermInfo termInfo))
            {
                var termNode = TreeTermNodes.FirstOrDefault(t => t.Id == termInfo.Id);
                if (termNode == null) return;
                termNode.Volume = termInfo.Volume;
            }
        }

    

        private void SetIntercom(UpdateStatusReply reply)
        {
            if (reply.UpdateItem.TryUnpack(out TermInfo termInfo))
            {
                var node = TreeTermNodes.FirstOrDefault(t => t.Id == termInfo.Id);
                if (node == null) return;
                // Switch already runs on the dispatcher, so this Invoke runs synchronously. The
                // TermInfo is replaced before SetLinkInfo reads it.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    node.TermInfo = termInfo;
                    node.SetLinkInfo();
                });
             
            }
        }

        /// <summary>
        /// AlarmAction is invoked for every TermAlarm reply, even when the payload does not unpack
        /// or no terminal node matches.
        /// </summary>
        private void TermAlarm(UpdateStatusReply reply)
        {
            if (reply.UpdateItem.TryUnpack(out TermInfo termInfo))
            {
                var node = TreeTermNodes.FirstOrDefault(t => t.Id == termInfo.Id);
                if (node != null)
                {
                    node.IsAlarm = termInfo.IsAlarm;
                    node.Alarm();
                }
            }
            AlarmAction?.Invoke();
        }

        private void TermOnline(UpdateStatusReply reply)
        {
            // This reply carries only Ids in UpdateId, not a TermInfo; unknown Ids are skipped.
            foreach (var id in reply.UpdateId)
            {
                var termNode = TreeTermNodes.FirstOrDefault(t => t.Id == id);
                if (termNode == null)
                {
                    continue;
                }
                // Timestamp.FromDateTime accepts only UTC DateTime values, hence UtcNow here,
                // while the node's own OnlineTime property stores local time.
                termNode.TermInfo.OnlineTime = Timestamp.FromDateTime(DateTime.UtcNow);
                termNode.OnlineTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Only terminals already known are updated. If the terminal now has a group, it is
        /// detached from its old group node, added to the new one if that node exists, and taken
        /// off the top level. Otherwise it leaves its old group node, goes back to the top level
        /// and becomes checkable.
        /// </summary>
        private void TermChange(UpdateStatusReply reply)
        {
            if (reply.UpdateItem.TryUnpack(out TermInfo termInfo))
            {
                var termNode = TreeTermNodes.FirstOrDefault(t => t.Id == termInfo.Id);
                if (termNode != null)
                    termNode.TermInfo = termInfo;
                else
                    return;

                if (termInfo.Group != null)//如果有群组从root移除
                {
                    // The old group is found by a child with the same Id and is detached before
                    // the terminal is attached to the new group, so the terminal never sits under
                    // both.
                    var orginNode = TreeGroupNodes.FirstOrDefault(g => g.Children.Select(t => t.Id).Contains(termInfo.Id));
                    if (orginNode != null)
                    {
                        orginNode.RemoveChild(termNode);
                    }

                    var groupNode = TreeGroupNodes.FirstOrDefault(g => g.Id == termInfo.Group.Id);
                    if (groupNode != null)
                    {
                        groupNode.AddChild(termNode);
                    }
                    TreeNodes.Remove(termNode);
                }
                else
                {
                    // Here the old group is found by node reference rather than by Id. The node is
                    // added to the top level only if it is not already there, which avoids a
                    // duplicate entry.
                    TreeGroupNodes.FirstOrDefault(g => g.Children.Contains(termNode))?.RemoveChild(termNode);
                    if (!TreeNodes.Contains(termNode))
                        TreeNodes.Add(termNode);
                    termNode.IsCheckAble = true;
                }
            }
        }

        private void termDelete(UpdateStatusReply reply)
        {
            // Only terminals already in TreeTermNodes are removed. The same node object is taken
            // out of the flat list, the top level, every group's children and EncodeTerms.
            if (reply.UpdateItem.TryUnpack(out TermInfo termInfo))
            {
                var term = TreeTermNodes.FirstOrDefault(t => t.Id == termInfo.Id);
                if (term != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {

                        TreeTermNodes.Remove(term);
                        TreeNodes.Remove(term);
                        foreach (var g in TreeGroupNodes)
                        {
                            if (g.Children.Contains(term)) g.Children.Remove(term);
                        }
                        OnPropertyChanged("TreeTermNodesNoGroup");
                        if (EncodeTerms.Contains(term))
                            EncodeTerms.Remove(term);
                    });
                }
            }
        }

        private void newTerm(UpdateStatusReply reply)
        {
            if (reply.UpdateItem.TryUnpack(out TermInfo termInfo))
            {
                // A non-admin user only receives terminals whose UserId matches their own. An Id
                // already present is ignored, so a repeated NewTerm push creates no second node.
                if (loginInfoService.IsAdmin || termInfo.UserId == loginInfoService.User.Id)
                {
                    if (TreeTermNodes.Any(t => t.Id == termInfo.Id))
                        return;
                    GroupOrTermTreeNode termNode = new GroupOrTermTreeNode(termInfo);
                    termNode.CheckDelgate += CheckHandler;
                    termNode.UnCheckDelgate += UnCheckHandler;

                    TreeTermNodes.Add(termNode);
                    // A new terminal always goes to the top level here; it is placed under a group
                    // only by a later TermChange or reload.
                    TreeNodes.Add(termNode);
                    if (termNode.TermInfo.Fun == 17 || termNode.TermInfo.Fun == 18 || termNode.TermInfo.Fun == 19 || termNode.TermInfo.Fun == 31)
                    {
                        EncodeTerms.Add(termNode);
                    }
                }
            }
        }

        private void GroupVolume(UpdateStatusReply reply)
        {
            if (reply.UpdateItem.TryUnpack(out GroupData groupData))
            {
                // Only the group's volume is copied; an unknown group Id or a payload that does
                // not unpack is ignored.
                var groupNode = TreeGroupNodes.FirstOrDefault(g => g.Id == groupData.Id);
                if (groupNode == null)
                    return;

                groupNode.Volume = groupData.Volume;
            }
        }

        /// <summary>
        /// Records the group in the user's list and reloads the tree, which builds its node.
        /// </summary>
        private void newGroup(UpdateStatusReply reply)
        {
            if (reply.UpdateItem.TryUnpack(out GroupData groupData))
            {
                // Same ownership rule as newTerm. The RefreshTerm call is not awaited, so the
                // reload finishes after Switch returns.
                if (loginInfoService.IsAdmin || groupData.UserId == loginInfoService.User.Id)
                {
                    userGroup.Add(groupData);
                    RefreshTerm();
                }
            }
        }

        /// <summary>
        /// Unlinks the deleted group's terminals by clearing Group on the stored TermInfo, matched
        /// by Id, and reloads the tree, which drops the group's node.
        /// </summary>
        private void deleteGroup(UpdateStatusReply reply)
        {
            if (reply.UpdateItem.TryUnpack(out GroupData groupData))
            {
                // If the group is not in userGroup, nothing is changed and no reload happens.
                var groupItem = userGroup.FirstOrDefault(g => g.Id == groupData.Id);
                if (groupItem != null)
                {
                    userGroup.Remove(groupItem);
                    foreach (var term in groupItem.TermInfos)
                    {
                        var termItem = userTerm.FirstOrDefault(t => t.Id == term.Id);
                        if (termItem != null)
                        {
                            termItem.Group = null;
                        }
                    }
                    RefreshTerm();
                }
            }
        }


        #region TreeTermNodes 逻辑

        /// <summary>
        /// The gRPC call delivers its result to updateHandler, which performs the whole rebuild
        /// before this task completes.
        /// </summary>
        public async Task RefreshTerm()
        {
            await ServiceLocator.GetService<IGroupGRPC>().GetAllGroupAndTerm(updateHandler);
        }

        private void updateHandler(List<GroupData> groups, List<TermInfo> terms)
        {
            // The bound collections are cleared and sorted on the dispatcher, as they are built.
            Application.Current.Dispatcher.Invoke(Clear);
            // A null group or terminal list is treated as loss of the session. The collections
            // have already been cleared, and the user is logged out.
            if (groups == null || terms == null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Logout();
                });
                return;
            }
            userGroup = new List<GroupData>();
            userTerm = new List<TermInfo>();
            // Admins keep every record, and so does any session with a debugger attached; other
            // users keep only the records whose UserId equals their own.
            if (loginInfoService.IsAdmin || Debugger.IsAttached)
            {
                userTerm.AddRange(terms);
                userGroup.AddRange(groups);
            }
            else
            {
                userTerm.AddRange(terms.Where(t => t.UserId == loginInfoService.User.Id));
                userGroup.AddRange(groups.Where(g => g.UserId == loginInfoService.User.Id));
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Terminal nodes are built first because group nodes take their children from
                // TreeTermNodes, and Rebuild then places terminals according to those parent
                // links.
                RefreshTermNodes(userTerm);
                RefreshGroupNodes(userGroup);
                Rebuild();
            });
            TermCount = TreeTermNodes.Count;
            OnlineTerm = TreeTermNodes.Where(t => t.OnlineStatus == OnlineStatus.Online).Count();
            // Sorting, the property notice and TermChangeEvent come last, so listeners see the
            // finished tree.
            Application.Current.Dispatcher.Invoke(() => TreeNodes.CustomSort("Name"));
            OnPropertyChanged("TreeTermNodesNoGroup");
            eventAggregator.GetEvent<TermChangeEvent>().Publish();
        }

        private void RefreshGroupNodes(List<GroupData> datas)
        {
            // Entries that are null or have Id 0 are skipped. An existing node is found by Id and
            // gets the new GroupData; only unknown Ids create new nodes with check handlers
            // attached.
            foreach (GroupData item in datas)
            {
                if (item == null || item.Id == 0) continue;
                var groupNode = TreeGroupNodes.FirstOrDefault(ttn => ttn.Id == item.Id);
                if (groupNode == null)
                {
                    groupNode = new GroupOrTermTreeNode(item);
                    groupNode.CheckDelgate += CheckHandler;
                    groupNode.UnCheckDelgate += UnCheckHandler;
                    TreeGroupNodes.Add(groupNode);
                }
                else
                {
                    groupNode.GroupData = item;
                    // The selection was cleared with the reload, so a kept group node is unchecked too.
                    groupNode.IsChecked = false;
                }
            }
            // Protobuf messages compare by value, and kept nodes now hold the same GroupData
            // objects as the list, so this finds only group nodes whose data is absent from the
            // load. Those nodes are then removed by Id.
            var deleteGroup = TreeGroupNodes.Select(g => g.GroupData).Except(datas).ToList();
            foreach (var item in deleteGroup)
            {
                var groupNode = TreeGroupNodes.FirstOrDefault(g => g.Id == item.Id);
                TreeGroupNodes.Remove(groupNode);
            }

            // Each group re-derives its children from the freshly built terminal nodes, because
            // the old terminal node objects were discarded in RefreshTermNodes.
            foreach (GroupOrTermTreeNode group in TreeGroupNodes)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    group.ReflashChild(TreeTermNodes);
                });
            }
        }

        private void RefreshTermNodes(List<TermInfo> terms)
        {
            // Every reload replaces all terminal nodes with new objects, so any state held on the
            // old terminal nodes is not carried over.
            TreeTermNodes.Clear();
            EncodeTerms.Clear();
            foreach (var item in terms)
            {
                if (item == null || item.Id == 0) continue;
                GroupOrTermTreeNode termNode = new GroupOrTermTreeNode(item);
                termNode.CheckDelgate += CheckHandler;
                termNode.UnCheckDelgate += UnCheckHandler;
                TreeTermNodes.Add(termNode);
                // Fun codes 17, 18, 19 and 31 put the node in EncodeTerms. Codes 32 and 33 add it
                // to AlarmData.Instence.AlarmTerms, which this method does not clear. Every other
                // code adds it to neither list.
                switch (item.Fun)
                {
                    case 17:
                    case 18:
                    case 19:
                    case 31:
                        EncodeTerms.Add(termNode);
                        break;
                    case 32:
                    case 33:
                        AlarmData.Instence.AlarmTerms.Add(termNode);
                        break;
                    default:
                        break;
                }
            }
        }

        private void RebuildTree()
        {
            IEnumerable<GroupOrTermTreeNode> groupNodes = TreeGroupNodes.Except(TreeNodes);
            TreeNodes.AddRange(groupNodes);
            List<GroupOrTermTreeNode> deleteGroup = TreeNodes.Where(t => t.ItemType == TargetType.Group).Except(TreeGroupNodes).ToList();
            foreach (var item in deleteGroup)
            {
                TreeNodes.Remove(item);
            }

            foreach (var item in TreeTermNodes)
            {
                if (item.TermInfo.Group != null)
                {
                    var orignGroup = TreeGroupNodes.FirstOrDefault(g => g.Children.Select(t => t.TermInfo.Id).Contains(item.TermInfo.Id));
                    if (orignGroup != null)
                    {
                        if (item.TermInfo.Group.Id != orignGroup.GroupData.Id)
                        {
                            var targetGroup = TreeGroupNodes.FirstOrDefault(g => g.GroupData.TermInfos.Select(t => t.Id).Contains(item.Id));
                            if (targetGroup != null)
                            {
                                orignGroup.RemoveChild(item);
                                targetGroup.AddChild(item);
                            }
                        }
                    }
                    else
                    {
                        var groupNode = TreeGroupNodes.FirstOrDefault(g => g.GroupData.TermInfos.Select(t => t.Id).Contains(item.Id));//分组找到这个终端
                        if (groupNode != null)//group有这个终端
                        {
                            TreeNodes.Remove(item);
                            groupNode.AddChild(item);
                        }
                        else
                        {
                            TreeNodes.Add(item);
                        }
                    }
                }
                else
                {
                    var orignGroup = TreeGroupNodes.FirstOrDefault(g => g.Children.Select(t => t.Id).Contains(item.Id));
                    if (orignGroup != null)
                    {
                        orignGroup.RemoveChild(item);
                        TreeNodes.Add(item);
                    }
                    else
                    {
                        if (!TreeNodes.Contains(item))
                        {
                            TreeNodes.Add(item);
                        }
                    }

                    if (item.TermInfo.DeviceType == DeviceType.MCS1030)
                    {
                        item.IsCheckAble = false;
                    }
                    else
                        item.IsCheckAble = true;
                }
            }

            foreach (var item in TreeNodes)
            {
                if (item.ItemType == TargetType.Group)
                {
                    var deleteTerm = item.Children.Except(TreeTermNodes).ToList();
                    foreach (var term in deleteTerm)
                    {
                        item.RemoveChild(term);
                    }
                }
            }
            var deleteTreeNode = TreeNodes.Except(TreeTermNodes).ToList();
            foreach (var item in deleteTreeNode)
            {
                if (item.ItemType == TargetType.Term)
                {
                    TreeNodes.Remove(item);
                }
            }

            OnPropertyChanged("TreeTermNodesNoGroup");
        }
        //只重构顶层节点一次性完成
        private void Rebuild()
        {
            // Rebuilds only the top level, using each node's Parent link. Groups missing from
            // TreeNodes are added, group nodes no longer in TreeGroupNodes are dropped, and
            // terminal nodes not in TreeTermNodes are dropped.
            IEnumerable<GroupOrTermTreeNode> groupNodes = TreeGroupNodes.Except(TreeNodes);
            // This list is materialised before the group nodes are added, so it reflects TreeNodes
            // as it stood before this call.
            List<GroupOrTermTreeNode> deleteGroup = TreeNodes.Where(t => t.ItemType == TargetType.Group).Except(TreeGroupNodes).ToList();//将已删除的从TreeNodes中删除
            TreeNodes.AddRange(groupNodes);//先将未包含的group加入到TreeNodes

            foreach (var item in deleteGroup)
            {
                TreeNodes.Remove(item);
            }
            //更新TreeNode种所有已删除的term;
            List<GroupOrTermTreeNode> deleteTerm = TreeNodes.Where(t => t.ItemType == TargetType.Term).Except(TreeTermNodes).ToList();
            foreach (var item in deleteTerm)
            {
                TreeNodes.Remove(item);
            }

            // Any top-level node that has a parent is moved out of the top level; terminals
            // without a parent are added once. For example, a terminal under group A stays only
            // under A, while an ungrouped terminal appears at the top.
            List<GroupOrTermTreeNode> groupTerm = TreeNodes.Where(t => t.Parent != null).ToList();

            List<GroupOrTermTreeNode> noGroupTerm = TreeTermNodes.Where(t => t.Parent == null).ToList();

            foreach (var item in groupTerm)
            {
                TreeNodes.Remove(item);
            }
            foreach (var item in noGroupTerm)
            {
                if (TreeNodes.Contains(item))
                    continue;
                else
                    TreeNodes.Add(item);

            }
        }

        /// <summary>
        /// 该属性获取没分组的终端
        /// </summary>
        public IEnumerable<GroupOrTermTreeNode> TreeTermNodesNoGroup
        {
            get
            {
                // This list goes by TermInfo.Group rather than by Parent, so a terminal that names
                // a group without a matching group node is not included here.
                return TreeNodes.Where(t => t.ItemType == TargetType.Term && t.TermInfo.Group == null);
            }
        }

        #endregion
        #region 平铺树CheckedTreeNode逻辑
        private void UnCheckHandler(GroupOrTermTreeNode treeNode)
        {
            // Matching by ItemType and Id rather than by reference also removes entries that are
            // older node objects with the same Id, such as nodes left from before a reload.
            var sameNodes = CheckedTreeNodes.Where(n => n.ItemType == treeNode.ItemType && n.Id == treeNode.Id).ToList();
            foreach (var item in sameNodes)
            {
                CheckedTreeNodes.Remove(item);
            }
        }



        private void CheckHandler(GroupOrTermTreeNode treeNode)
        {
            // The duplicate test is by reference, so a rebuilt node with the same Id as a checked
            // old node is added alongside it.
            if (CheckedTreeNodes.Contains(treeNode)) return;
            CheckedTreeNodes.Add(treeNode);
            if (treeNode.ItemType == TargetType.Group)
            {
                // IsGroup is set to true before IsTerm is set to false. Only the true assignment
                // runs TargetTypeChangeHandle, which unchecks every checked terminal.
                IsGroup = true;
                IsTerm = false;
            }
            else
            {
                IsGroup = false;
                IsTerm = true;
                // Checking a terminal unchecks every top-level group node, so terminals and groups
                // are never left selected together.
                foreach(var item in TreeNodes)
                {
                    if (item.ItemType == TargetType.Group) item.IsChecked = false;
                }
            }
        }
        #endregion
        private void TargetTypeChangeHandle(TargetType targetType)
        {
            // The event is published first. Each checked node whose type differs from targetType
            // is then unchecked; for All, every checked node differs.
            eventAggregator.GetEvent<TargetTypeChangeEvent>().Publish(targetType);
            for (int i = 0; i < CheckedTreeNodes.Count; i++)
            {
                if (CheckedTreeNodes[i].ItemType != targetType)
                {
                    CheckedTreeNodes[i].IsChecked = false;
                    // If unchecking removes the entry through UnCheckHandler, the next entry
                    // shifts into index i, and the decrement makes the loop examine that index
                    // again.
                    i--;
                }
            }
        }
        /// <summary>
        /// Exposes the login service's admin flag, the same flag that decides which groups and
        /// terminals are loaded.
        /// </summary>
        public bool IsAdmin => loginInfoService.IsAdmin;

    }
}
