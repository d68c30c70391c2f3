/*
 * Runs the media playback page: it loads saved playlists into the side menu and panel, checks each
 * listed audio file, and starts a PlayTaskNode for the checked line groups, the checked terminals
 * or, with nothing checked, all targets. Each task is kept in GroupPlayers, TermPlayers or
 * AllPlayer, and also in PlayTaskNodes when its target type matches the current DataService mode.
 * Starting a task first closes any task of the same type that shares a checked node. Closing a
 * task releases its id and lowers DataService.TaskCount, and the audio stream stops once no tasks
 * remain. MenuListPanel is only set by LoadedCommand, so menu loading and the Hide and Show
 * commands depend on the page having loaded first.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NAudio.Wave;
using Prism.Commands;
using Prism.Events;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Controls;
using DrareVik.Client.Core.Events;
using DrareVik.Client.Core.Message;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database.Entity;
using DrareVik.Client.Database.Service;
using DrareVik.Client.GRPC;
using DrareVik.Client.Module.RealTime.Views;
using DrareVik.Protobuf;
using DrareVik.Client.Controls.Views;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DrareVik.Client.Core.BaseControl;

namespace DrareVik.Client.Module.RealTime.ViewModels
{
    /// <summary>
    /// 媒体播放业务
    /// </summary>
    public partial class MediaPlayPageViewModel : ObservableObject
    {
        #region 成员变量
        /// <summary>
        /// Gives the playlists (All, Update, Delete) used by the menu loading and delete handlers;
        /// it is resolved from the ServiceLocator in the constructor.
        /// </summary>
        private IFilePlayService filePlayService;
        private readonly IGroupGRPC groupGRPC;
        private readonly IRealTimeGRPC realTimeGRPC;
        private ILoginInfoService loginInfoService;

        /// <summary>
        /// Only tasks whose target type matches the current DataService mode are added here; All
        /// tasks never are, and a target type change clears this list while the tasks keep running.
        /// </summary>
        [ObservableProperty]
        //列表播放线程节点
        private ObservableCollection<PlayTaskNode> playTaskNodes;
        /// <summary>
        /// Every running terminal task, whether or not it is in PlayTaskNodes; CloseExistPlayer and
        /// TaskControl search it for terminals that overlap.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<PlayTaskNode> termPlayers;
        /// <summary>
        /// Every running group task, searched by CloseExistPlayer for line groups that overlap.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<PlayTaskNode> groupPlayers;

        /// <summary>
        /// Shared with the other pages: checked tree nodes, the IsGroup/IsTerm/IsAll mode and the
        /// running TaskCount.
        /// </summary>
        [ObservableProperty]
        private MemoryDataService dataService;//其他所有页面都使用这台数据表

        /// <summary>
        /// Filled in ExecuteLoadedCommand from the "MaxVolume" system config value; it stays 0 if
        /// that config is absent.
        /// </summary>
        [ObservableProperty]
        private int maxVolume;//最大音量

        #endregion

        #region 构造方法和初始化方法
        /// <summary>
        /// 构造方法与事件订阅
        /// </summary>
        /// <param name="eventAggregator"></param>
        public MediaPlayPageViewModel(IEventAggregator eventAggregator)
        {
            // The collections are created before the event subscriptions below, so handlers never
            // see them as null.
            PlayTaskNodes = new ObservableCollection<PlayTaskNode>();
            TermPlayers = new ObservableCollection<PlayTaskNode>();
            GroupPlayers = new ObservableCollection<PlayTaskNode>();
            // The services come from the ServiceLocator; only the event aggregator comes in
            // through the constructor.
            filePlayService = ServiceLocator.GetService<IFilePlayService>();
            groupGRPC = ServiceLocator.GetService<IGroupGRPC>();
            realTimeGRPC = ServiceLocator.GetService<IRealTimeGRPC>();
            DataService = ServiceLocator.GetService<MemoryDataService>();
            loginInfoService = ServiceLocator.GetService<ILoginInfoService>();

            //订阅编辑播放列表事件
            eventAggregator.GetEvent<EditPlayListEvent>().Subscribe(EditPlayListHandler);

            //订阅用户类型变化
            eventAggregator.GetEvent<TargetTypeChangeEvent>().Subscribe(TargetTypeChangeHandler);

            //订阅关闭现有任务消息
            WeakReferenceMessenger.Default.Register<StopExistPlayerMessage>(this, (r, m) =>
             {
                 // Another component can ask to close tasks of a target type that overlap the
                 // current checked nodes, the same step InitPlayTaskNode takes before it starts a
                 // task.
                 CloseExistPlayer(m.Value);
             });
        }

        /// <summary>
        /// Only the listed view is cleared; the tasks keep playing and stay in GroupPlayers,
        /// TermPlayers or AllPlayer, which is why CloseAllTask also walks those.
        /// </summary>
        private void TargetTypeChangeHandler(Protobuf.TargetType type)
        {
            PlayTaskNodes.Clear();
        }
        #endregion

        #region 按钮事件 - 创建线路
        /// <summary>
        /// The command is created on first access and reused afterwards; the other commands here
        /// follow the same pattern.
        /// </summary>
        private DelegateCommand _createGroupCmd;
        public DelegateCommand CreateGroupCmd =>
            _createGroupCmd ?? (_createGroupCmd = new DelegateCommand(ExecuteCreateGroupCmd));

        void ExecuteCreateGroupCmd()
        {
            // In test mode at most two line groups may exist: with 2 already in the tree, a third
            // is refused with a notice.
            if (loginInfoService.IsTestMode &&
                DataService.TreeGroupNodes.Count >= 2)
            {
                Confirm(Application.Current.FindResource("IsTestModeMessage2") as string);
                return;
            }

            // DataService is reloaded only when the dialog reports success; a cancelled dialog
            // changes nothing.
            if (GroupConfDialog.EditOrCreateGroup(null))
            {
                //等待db顺利更新完
                DataService.RefreshTerm();
            }
        }

        #endregion

        #region 左边设备树双击事件
        private DelegateCommand<TreeView> _treeNodeDoubleClick;
        public DelegateCommand<TreeView> TreeNodeDoubleClick =>
            _treeNodeDoubleClick ?? (_treeNodeDoubleClick = new DelegateCommand<TreeView>(ExecuteTreeNodeDoubleClick));

        void ExecuteTreeNodeDoubleClick(TreeView treeView)
        {
            // A double-click toggles the checked state of the selected node; a selection that is
            // not a GroupOrTermTreeNode is ignored.
            if (treeView.SelectedItem is GroupOrTermTreeNode node)
                node.IsChecked = !node.IsChecked;
        }
        #endregion

        #region 任务列表选择改变事件
        private DelegateCommand taskSelectChangeCmd;
        public DelegateCommand TaskSelectChangeCmd =>
            taskSelectChangeCmd ?? (taskSelectChangeCmd = new DelegateCommand(ExecuteTaskSelectChangeCmd));

        void ExecuteTaskSelectChangeCmd()
        {
            // FileList is pointed at the Files of the chosen playlist; with no selection the
            // current list stays.
            if (SelectedMenu == null) return;

            FileList = SelectedMenu.MediaPlayList.Files;
        }
        #endregion

        #region 向上隐藏列表项按钮
        private DelegateCommand _hide;
        public DelegateCommand Hide =>
            _hide ?? (_hide = new DelegateCommand(ExecuteHide));

        void ExecuteHide()
        {
            // MenuListPanel is set in ExecuteLoadedCommand, so this needs the page to have loaded;
            // only MenuListItem children are collapsed.
            foreach (var item in MenuListPanel.Children)
            {
                if (item is MenuListItem menuItem)
                {
                    menuItem.HideList();
                }
            }
        }
        #endregion

        #region 向下显示列表项栏目
        private DelegateCommand _show;
        public DelegateCommand Show =>
            _show ?? (_show = new DelegateCommand(ExecuteShow));

        void ExecuteShow()
        {
            // Counterpart of ExecuteHide: expands every MenuListItem in the panel.
            foreach (var item in MenuListPanel.Children)
            {
                if (item is MenuListItem menuItem)
                {
                    menuItem.ShowList();
                }
            }
        }
        #endregion

        #region 创建播放列表按钮
        private DelegateCommand createCmd;
        public DelegateCommand CreateCmd =>
            createCmd ?? (createCmd = new DelegateCommand(ExecuteCreateCmd));

        void ExecuteCreateCmd()
        {
            // The whole menu is rebuilt only when the dialog reports that a playlist was created.
            if (FilePlayNew.CreatedPlayList())
                RefreshMenuListAndFileListView();
        }
        #endregion

        #region 文件项 菜单 选择改变事件
        /// <summary>
        /// Clears the panel, MenuList and FileList on the calling thread, then reloads on the
        /// thread pool. Each playlist becomes a MenuListNode and a MenuListItem, added on the UI
        /// thread. The first playlist is then selected, and every file is checked so stored
        /// durations match the real files.
        /// </summary>
        private void RefreshMenuListAndFileListView()
        {
            if (MenuList == null)
                MenuList = new ObservableCollection<MenuListNode>();

            ////界面显示
            MenuListPanel.Children.Clear();

            ////侧栏菜单绑定
            MenuList.Clear();

            //播放列表内容绑定
            FileList = null;

            //样本表中加载播放列表和文件
            Task.Run(() =>
            {
                // Runs on a worker thread; a null or empty result returns early, leaving the view
                // empty with no selection.
                var lists = filePlayService.All();

                if (lists == null || lists.Count == 0) return;

                //列表栏
                foreach (var playlist in lists)
                {

                    // Passing PlayFileHandler lets a play action inside the menu route into
                    // ExecuteStartCmd; DeleteAction routes deletions to DeleteMenuListHandler.
                    MenuListNode menu = new MenuListNode(playlist, PlayFileHandler);
                    menu.DeleteAction += DeleteMenuListHandler;//菜单列表中删除事件

                    // Invoke blocks the worker until the UI thread has added the node and control,
                    // so MenuList is complete by the time the selection below reads it.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        //创建界面控件
                        var menuItem = new MenuListItem(menu);

                        //侧栏数据
                        MenuList.Add(menu);

                        //界面显示
                        MenuListPanel.Children.Add(menuItem);

                    });
                }

                //菜单列表默认选择第一个
                if (MenuList.Count > 0)
                {
                    //侧栏菜单默认选择
                    SelectedMenu = MenuList[0];
                    //列表文件默认选择
                    FileList = MenuList[0].MediaPlayList.Files;
                }

                //核查文件
                bool hasChanged = false;
                // Each file is opened with NAudio's AudioFileReader. A stored TotalTime that
                // differs from the real duration is corrected, a file that cannot be opened is
                // dropped, and only playlists that changed are saved.
                try
                {
                    foreach (MenuListNode menu in MenuList)
                    {
                        bool changed = false;
                        // The loop walks a ToList snapshot, so removing an entry from Files below
                        // does not disturb the enumeration.
                        foreach (var listItem in menu.MediaPlayList.Files.ToList())
                        {
                            try
                            {
                                // The reader is disposed right after TotalTime is read, so the
                                // file is not kept open.
                                using (var audioFile = new AudioFileReader(listItem.FilePath))
                                {
                                    if (listItem.TotalTime != audioFile.TotalTime)
                                    {
                                        changed = true;
                                        listItem.TotalTime = audioFile.TotalTime;
                                    }
                                }

                            }
                            catch (Exception)
                            {
                                changed = true;
                                // Any failure to open the file, such as a missing path or a format
                                // NAudio cannot read, removes the entry from the playlist.
                                menu.MediaPlayList.Files.Remove(listItem);
                            }
                        }
                        if (changed)
                        {
                            // Saved once per changed playlist rather than once per file.
                            filePlayService.Update(menu.MediaPlayList);
                            hasChanged = true;
                        }
                    }
                }
                catch (Exception ex)
                {

                }
                // FileList is assigned again after corrections so the bound view shows the updated
                // durations and entries.
                if (hasChanged)
                {
                    //列表文件默认选择
                    FileList = SelectedMenu.MediaPlayList.Files;
                }
            });

        }

        /// <summary>
        /// 播放列表菜单中按正确时处理
        /// </summary>
        /// <param name="obj"></param>
        private void PlayFileHandler(MediaPlayList list, MediaPlayFile obj)
        {
            // First throws if the list is not in MenuList; otherwise that list and file are
            // selected and playback starts from the chosen file.
            SelectedMenu = MenuList.First(m => m.MediaPlayList == list);
            SelectedFile = obj;
            ExecuteStartCmd();
        }

        /// <summary>
        /// 编辑播放列表处理
        /// </summary>
        /// <param name="playList"></param>
        private void EditPlayListHandler(MediaPlayList playList)
        {
            // The menu is rebuilt only when the edit dialog reports a saved change.
            if (FilePlayNew.Edited(playList))
                RefreshMenuListAndFileListView();
        }

        /// <summary>
        /// 删除播放列表处理
        /// </summary>
        /// <param name="filePlay"></param>
        private void DeleteMenuListHandler(MediaPlayList filePlay)
        {
            // The playlist is deleted in storage first, so the reload that follows no longer
            // includes it.
            filePlayService.Delete(filePlay);
            RefreshMenuListAndFileListView();
        }


        /// <summary>
        /// Set lazily by RefreshMenuListAndFileListView; it is cleared and refilled on each reload
        /// rather than replaced.
        /// </summary>
        private ObservableCollection<MenuListNode> _menuList;

        public ObservableCollection<MenuListNode> MenuList
        {
            get { return _menuList; }
            set { SetProperty(ref _menuList, value); }
        }

        private MenuListNode _selectedMenu;

        public MenuListNode SelectedMenu
        {
            get { return _selectedMenu; }
            set { SetProperty(ref _selectedMenu, value); }
        }

        private int _selectedMenuIndex;

        public int SelectedMenuIndex
        {
            get { return _selectedMenuIndex; }
            set { SetProperty(ref _selectedMenuIndex, value); }
        }
        #endregion

        #region 文件项 列表项 选择改变
        private DelegateCommand fileSelectChangeCmd;
        public DelegateCommand FileSelectChangeCmd =>
            fileSelectChangeCmd ?? (fileSelectChangeCmd = new DelegateCommand(ExecuteFileSelectChangeCmd));

        void ExecuteFileSelectChangeCmd()
        {
        }

        /// <summary>
        /// Holds the files of the selected playlist, the source for the file list view.
        /// </summary>
        private ICollection<MediaPlayFile> fileList;

        /// <summary>
        /// 当前菜单对应的播放列表
        /// </summary>
        public ICollection<MediaPlayFile> FileList
        {
            get { return fileList; }
            set { SetProperty(ref fileList, value); }
        }

        private MediaPlayFile _selectedFile;

        public MediaPlayFile SelectedFile
        {
            get { return _selectedFile; }
            set { SetProperty(ref _selectedFile, value); }
        }

        private int _selectedFileIndex;


        public int SelectedFileIndex
        {
            get { return _selectedFileIndex; }
            set { SetProperty(ref _selectedFileIndex, value); }
        }

        #endregion


        /// <summary>
        /// Assigned from the page's MenuList panel in ExecuteLoadedCommand; the refresh, Hide and
        /// Show code adds to it or reads it.
        /// </summary>
        public StackPanel MenuListPanel;

        #region 控件加载事件 Loaded
        private DelegateCommand<object> loadedCommand;
        public DelegateCommand<object> LoadedCommand =>
            loadedCommand ?? (loadedCommand = new DelegateCommand<object>(ExecuteLoadedCommand));

        /// <summary>
        /// async void so it can await the config call. The maximum volume is read first, then the
        /// panel is taken from the page and the menu is loaded. Debug controls are shown only to
        /// admin users or when a debugger is attached.
        /// </summary>
        async void ExecuteLoadedCommand(object par)
        {
            //获取最大音量
            var configGRPC = ServiceLocator.GetService<ISysConfGRPC>();

            // Awaited before the panel is assigned, so the menu load below runs only after the
            // config call returns; int.Parse throws if the value is not a number.
            var configs = await configGRPC.GetSysConfigs("MaxVolume");
            if (configs != null && configs.Count > 0)
                MaxVolume = int.Parse(configs[0].Value);

            //获取面板
            if (par is MediaPlayPage page)
            {
                MenuListPanel = page.MenuList;
            }
            RefreshMenuListAndFileListView();

            if (loginInfoService.User.UserType == UserType.Admin || Debugger.IsAttached)
            {
                IsDebugVis = Visibility.Visible;
            }
            else
            {
                IsDebugVis = Visibility.Collapsed;
            }
        }
        #endregion

        #region 控件Unloaded事件 
        private DelegateCommand unloadedCommand;
        public DelegateCommand UnloadedCommand =>
            unloadedCommand ?? (unloadedCommand = new DelegateCommand(ExecuteUnloadedCommand));

        void ExecuteUnloadedCommand()
        {

        }
        #endregion

        #region 播放列表 相应正确时，控制只展开一个TreeViewItem
        private DelegateCommand<TreeView> _itemSelectCmd;
        public DelegateCommand<TreeView> ItemSelectCmd =>
            _itemSelectCmd ?? (_itemSelectCmd = new DelegateCommand<TreeView>(ExecuteItemSelectCmd));

        /// <summary>
        /// Collapses every top-level TreeViewItem except the selected one, so only one stays open.
        /// It acts only when the selected item is itself a TreeViewItem.
        /// </summary>
        void ExecuteItemSelectCmd(TreeView treeView)
        {
            if (treeView.SelectedItem is TreeViewItem selectedItem)
            {
                for (int i = 0; i < treeView.Items.Count; i++)
                {
                    // A top-level item that is not a TreeViewItem becomes null here.
                    var item = treeView.Items[i] as TreeViewItem;
                    if (item != selectedItem)
                    {
                        item.IsExpanded = false;
                    }
                }
            }
        }

        #endregion

        #region 激活媒体播放器
        #region 音频参数
        [ObservableProperty]
        private Visibility isDebugVis = Visibility.Collapsed;

        [ObservableProperty]
        private string playingFileName;

        [ObservableProperty]
        private MediaPlayFile playingFile;

        /// <summary>
        /// Rebuilt from sampleRate, bitDepth and channel whenever SampleRate changes.
        /// </summary>
        private WaveFormat waveFormat;
        //采样率
        private int sampleRate = 44100;
        /// <summary>
        /// Setting 48000, for example, builds WaveFormat(48000, 16, 2) and pushes it to each listed
        /// task. Tasks missing from PlayTaskNodes keep their format, and new tasks build their own
        /// format in ExecuteStartCmd.
        /// </summary>
        public int SampleRate
        {
            get => sampleRate;
            set
            {
                SetProperty(ref sampleRate, value);
                waveFormat = new WaveFormat(sampleRate, bitDepth, channel);

                if (PlayTaskNodes != null && PlayTaskNodes.Count > 0)
                {
                    foreach (var player in PlayTaskNodes)
                    {
                        player.SetWaveFormat(waveFormat);
                    }
                }
            }
        }

        //采样位
        private int bitDepth = 16;

        //声道
        private int channel = 2;

        /// <summary>
        /// The rates offered for SampleRate, in Hz.
        /// </summary>
        [ObservableProperty]
        private List<int> sampleRates = new List<int> { 8000, 16000, 22050, 32000, 44100, 48000 };

        //混音模式 pcm或Float模式
        private bool usePCM;

        /// <summary>
        /// The value is pushed to each listed task before it is stored; new tasks receive it
        /// through the PlayTaskNode constructor.
        /// </summary>
        public bool UsePCM
        {
            get => usePCM;
            set
            {
                if (PlayTaskNodes != null && PlayTaskNodes.Count > 0)
                {
                    foreach (var player in PlayTaskNodes)
                    {
                        player.UsePCM = value;
                    }
                }
                SetProperty(ref usePCM, value);
            }
        }
        #endregion

        #region 队列播放工具栏按钮
        private DelegateCommand startCmd;
        public DelegateCommand StartCmd =>
            startCmd ?? (startCmd = new DelegateCommand(ExecuteStartCmd));

        /// <summary>
        /// Plays the selected playlist, or the first one when none is selected, starting at the
        /// selected file. The format is built from the current fields (44100 Hz, 16 bit, 2 channels
        /// by default). A null task means the test-mode limit was reached.
        /// </summary>
        void ExecuteStartCmd()
        {
            //获取播放列表所有文件
            List<MediaPlayFile> fileList = null;
            int index = 0;

            if (SelectedMenu == null)
            {
                // With no selection the first playlist is used; with no playlist loaded there is
                // nothing to play.
                if (MenuList == null || MenuList.Count == 0) return;
                SelectedMenu = MenuList[0];
            }
            // A copy of the files, so the task's list does not change when the playlist is edited
            // later.
            fileList = SelectedMenu.MediaPlayList.Files.ToList();

            if (SelectedFile != null)
            {
                // A selected file of another playlist (IndexOf -1) starts this one from its first
                // file.
                index = Math.Max(fileList.IndexOf(SelectedFile), 0);
            }

            // A new WaveFormat for each task; the waveFormat field is not used here.
            var playerNode = InitPlayTaskNode(new WaveFormat(sampleRate, bitDepth, channel), fileList, index);
            if (playerNode == null)
            {
                // InitPlayTaskNode returns null only for the test-mode cap, so that is the notice
                // shown.
                Confirm(Application.Current.FindResource("IsTestModeMessage") as string);
            }
        }

        /// <summary>
        /// 初始化播放任务节点
        /// </summary>
        /// <param name="waveFormat"></param>
        /// <param name="mediaPlayFiles"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public PlayTaskNode InitPlayTaskNode(WaveFormat waveFormat, List<MediaPlayFile> mediaPlayFiles, int index)
        {
            // In test mode at most two listed tasks may run: with 2 in PlayTaskNodes, a third
            // start returns null. Tasks not in PlayTaskNodes are not counted.
            if (loginInfoService.IsTestMode &&
                PlayTaskNodes.Count >= 2)
                return null;
            //创建数据流通道，防止上个有喇叭或终端任务未关，占用了通道，双重保险，前面CloseExistPlayer方法会关闭
            realTimeGRPC.CreateAudioStream();

            PlayTaskNode flayTaskNode = null;
            TargetType targetType = TargetType.All;

            //创建任务Id赋值
            int taskId = realTimeGRPC.GetNewTaskId();

            //目标选择
            if (DataService.IsGroup &&
               DataService.CheckedTreeNodes.Count > 0)
            {
                targetType = TargetType.Group;

                CloseExistPlayer(targetType);

                flayTaskNode = new PlayTaskNode(mediaPlayFiles, waveFormat, UsePCM, index, taskId, DataService.CheckedTreeNodes, targetType);

                GroupPlayers.Add(flayTaskNode);

            }
            else if ((DataService.IsTerm) &&
                DataService.CheckedTreeNodes.Count > 0)
            {
                targetType = TargetType.Term;

                CloseExistPlayer(targetType);

                flayTaskNode = new PlayTaskNode(mediaPlayFiles, waveFormat, UsePCM, index, taskId, DataService.CheckedTreeNodes, targetType);

                TermPlayers.Add(flayTaskNode);
            }
            else
            {
                // An All task takes no tree nodes and replaces any previous AllPlayer.
                CloseExistPlayer(targetType);

                flayTaskNode = new PlayTaskNode(mediaPlayFiles, waveFormat, UsePCM, index, taskId);

                AllPlayer = flayTaskNode;

                DataService.IsAll = true;
            }
            //发送新任务开始通知,目的通知录音器，停止录制
            WeakReferenceMessenger.Default.Send(new CallRecorderToStopMessage(targetType));

            if (flayTaskNode != null)
            {
                // Handlers are attached before StartCmd runs, so a close or message raised during
                // start reaches this view model.
                flayTaskNode.CloseAction += CloseTaskHandler;
                flayTaskNode.MessageAction += MessageHandler;
                flayTaskNode.StartCmd.Execute();

                // Only tasks matching the current mode are listed; All tasks are not. TaskCount
                // still counts every task, and CloseTaskHandler lowers it again.
                if ((targetType == TargetType.Term && DataService.IsTerm) ||
                   (targetType == TargetType.Group && DataService.IsGroup))
                    PlayTaskNodes.Add(flayTaskNode);
                DataService.TaskCount++;
            }

            //清空选择，清空后，这些观察集合通知
            for (int i = 0; i < DataService.CheckedTreeNodes.Count; i++)
            {
                // The loop keeps reading index 0 (i-- then i++), so it ends only because
                // unchecking a node takes it out of CheckedTreeNodes. It leaves nothing checked
                // after each start.
                DataService.CheckedTreeNodes[i].IsChecked = false;
                i--;
            }

            return flayTaskNode;
        }

        /// <summary>
        /// 关闭现有的播放线程
        /// </summary>
        /// <param name="targetType"></param>
        /// <returns></returns> 
        public void CloseExistPlayer(TargetType targetType)
        {
            // Matches are gathered first and closed afterwards, so GroupPlayers and TermPlayers
            // are not being enumerated while CloseTaskHandler removes from them.
            var removedList = new List<PlayTaskNode>();
            if (targetType == TargetType.Group)
            {
                foreach (var player in GroupPlayers)
                {
                    // A whole task is closed if any of its groups is checked: a task on groups A
                    // and B stops when B is checked, so A stops playing too.
                    bool isExist = player.TreeNodes.Any(t => DataService.CheckedTreeNodes.Select(tg => tg.GroupData).Contains(t.GroupData));
                    if (isExist)
                    {
                        removedList.Add(player);
                    }
                }
            }
            else if (targetType == TargetType.Term)
            {
                foreach (var player in TermPlayers)
                {
                    // Same rule for terminals, compared by TermInfo.
                    bool isExist = player.TreeNodes.Any(t => DataService.CheckedTreeNodes.Select(tt => tt.TermInfo).Contains(t.TermInfo));
                    if (isExist)
                    {
                        removedList.Add(player);
                    }
                }
            }
            else
            {
                // For the All type the previous AllPlayer is always closed, whatever is checked.
                if (AllPlayer != null)
                {
                    removedList.Add(AllPlayer);
                }
            }
            foreach (var player in removedList)
            {
                player.CloseCmd.Execute();
            }
        }



        /// <summary>
        /// 关闭(双击方式，终结方式)
        /// </summary>
        /// <param name="obj"></param>
        public void CloseTaskHandler(PlayTaskNode obj)
        {
            // Undoes what InitPlayTaskNode set up: removes the task from the list and its per-type
            // slot, releases its id and lowers TaskCount.
            PlayTaskNodes.Remove(obj);
            realTimeGRPC.RemoveTaskId(obj.Id);

            if (obj.TargetType == TargetType.All)
            {
                AllPlayer = null;
            }
            else if (obj.TargetType == TargetType.Group)
            {
                GroupPlayers.Remove(obj);
            }
            else if (obj.TargetType == TargetType.Term)
            {
                TermPlayers.Remove(obj);
            }
            DataService.TaskCount--;

            //没有播放时，延迟关闭播放回调
            if (DataService.TaskCount <= 0)
            {
                // The 500 ms wait and recheck keep the stream alive across a restart.
                // InitPlayTaskNode closes the old task (count 1 to 0) and starts the new one (0 to
                // 1) within the delay, so the stream is not cancelled. Only a count still at 0
                // clears the callback and cancels AudioStreamCts.
                Task.Run(async () =>
                {
                    await Task.Delay(500);
                    if (DataService.TaskCount <= 0)
                    {
                        realTimeGRPC.PlayingCallback = null;
                        realTimeGRPC.AudioStreamCts.Cancel();
                    }
                });
            }
        }

        //是否正在喇叭播放全部
        public PlayTaskNode AllPlayer
        {
            // The one running All-target task, or null; set by InitPlayTaskNode and cleared by
            // CloseTaskHandler.
            get; set;
        }

        /// <summary>
        /// 启动线程控制流程
        /// </summary>
        /// <param name="treeNode"></param>
        public void TaskControl(GroupOrTermTreeNode treeNode)
        {
            // Closes every terminal task that shares a terminal with the checked nodes, the same
            // matching CloseExistPlayer uses for the Term type.
            var removedList = new List<PlayTaskNode>();
            foreach (var player in TermPlayers)
            {
                bool isExist = player.TreeNodes.Any(t => DataService.CheckedTreeNodes.Select(e => e.TermInfo).Contains(t.TermInfo));
                if (isExist)
                {
                    removedList.Add(player);
                }
            }
            foreach (var player in removedList)
            {
                player.CloseCmd.Execute();
            }
        }


        /// <summary>
        /// 弹出消息框
        /// </summary>
        /// <param name="message"></param>
        private void MessageHandler(string message)
        {
            // Shows a notice with OK and Cancel buttons; the result is ignored.
            ConfirmDialog.Confirm(Visibility.Visible, Visibility.Hidden,
                Visibility.Visible,
                Application.Current.FindResource("NoticeTx") as string,
                message,
                Application.Current.FindResource("BtnOK") as string,
                "", Application.Current.FindResource("BtnCancel") as string, null);
        }

        /// <summary>
        /// True only when the dialog returns true; false or null both count as a refusal.
        /// </summary>
        private bool Confirm(string message)
        {
            var isOK = ConfirmDialog.Confirm(Visibility.Visible, Visibility.Hidden,
               Visibility.Visible,
               Application.Current.FindResource("NoticeTx") as string,
               message,
               Application.Current.FindResource("BtnOK") as string,
               "", Application.Current.FindResource("BtnCancel") as string, null);
            return isOK == true;
        }

        #endregion

        #region 双击播放
        private DelegateCommand _fileListDoubleClick;
        public DelegateCommand FileListDoubleClick =>
            _fileListDoubleClick ?? (_fileListDoubleClick = new DelegateCommand(ExecuteFileListDoubleClick));

        void ExecuteFileListDoubleClick()
        {
            // A double-click starts the current selection, the same as the start button.
            ExecuteStartCmd();
        }

        private DelegateCommand _menuListDoubleClick;
        public DelegateCommand MenuListDoubleClick =>
            _menuListDoubleClick ?? (_menuListDoubleClick = new DelegateCommand(ExecuteMenuListDoubleClick));

        void ExecuteMenuListDoubleClick()
        {
            // Same as the file double-click: starts from the selected playlist and file.
            ExecuteStartCmd();
        }
        #endregion


        #region 关闭全部播放按钮
        private DelegateCommand _closeAllTaskCmd;
        public DelegateCommand CloseAllTaskCmd =>
            _closeAllTaskCmd ?? (_closeAllTaskCmd = new DelegateCommand(ExecuteCloseAllTaskCmd));

        void ExecuteCloseAllTaskCmd()
        {
            // If the resource is missing, an empty message is shown rather than null.
            if (Confirm(Application.Current.FindResource("WhetherCloseAllTasksTx") as string ?? ""))
            {
                CloseAllTask();
            }
        }

        public void CloseAllTask()
        {
            // Always reads index 0 (--i then i++) and relies on CloseCmd reaching
            // CloseTaskHandler, which removes the node from PlayTaskNodes.
            for (int i = 0; i < PlayTaskNodes.Count; i++)
            {
                PlayTaskNodes[i].CloseCmd.Execute();

                --i;
            }
            // The tasks not listed (the All task, and those hidden by a target type change) too.
            foreach (var player in GroupPlayers.Concat(TermPlayers).Append(AllPlayer).Where(p => p != null).ToList())
                player.CloseCmd.Execute();
        }
        #endregion

        #region 选择所有终端按钮
        private DelegateCommand _selectGroupCmd;
        public DelegateCommand SelectGroupCmd =>
            _selectGroupCmd ?? (_selectGroupCmd = new DelegateCommand(ExecuteSelectGroupCmd));

        void ExecuteSelectGroupCmd()
        {
            // Keeps only the checked line groups: each checked terminal is unchecked. With [T, G],
            // T is removed at i = 0, i drops to -1 and returns to 0, and G is kept.
            for (int i = 0; i < DataService.CheckedTreeNodes.Count; i++)
            {
                if (DataService.CheckedTreeNodes[i].ItemType == TargetType.Term)
                {
                    DataService.CheckedTreeNodes[i].IsChecked = false;

                    //行数减少，需要兼容下
                    i--;
                }
            }
        }

        #endregion

        #region 选择所有线路按钮
        private DelegateCommand selectTermCmd;
        public DelegateCommand SelectTermCmd =>
            selectTermCmd ?? (selectTermCmd = new DelegateCommand(ExecuteSelectTermCmd));

        void ExecuteSelectTermCmd()
        {
            // Keeps only the checked terminals by unchecking each checked line group, with the
            // same index step back as removals shrink the list.
            for (int i = 0; i < DataService.CheckedTreeNodes.Count; i++)
            {
                if (DataService.CheckedTreeNodes[i].ItemType == TargetType.Group)
                {
                    DataService.CheckedTreeNodes[i].IsChecked = false;
                    //行数减少，需要兼容下
                    i--;
                }
            }
        }
        #endregion

        #region 不选所有按钮
        private DelegateCommand _selectAllCmd;
        public DelegateCommand SelectAllCmd =>
            _selectAllCmd ?? (_selectAllCmd = new DelegateCommand(ExecuteSelectAllCmd));

        void ExecuteSelectAllCmd()
        {
            // Unchecks every node; it always reads index 0 and ends once the collection is empty.
            for (int i = 0; i < DataService.CheckedTreeNodes.Count; i++)
            {
                DataService.CheckedTreeNodes[i].IsChecked = false;
                //行数减少，需要兼容下
                i--;
            }
        }
        #endregion
        #endregion
    }
}
