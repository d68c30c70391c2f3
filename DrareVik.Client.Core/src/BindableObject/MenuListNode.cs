/*
 * Wraps one stored play list as a bindable menu entry whose commands pass user actions outward
 * rather than changing data themselves. Play requests go to the handler given to the constructor,
 * which is also attached to each file the list holds at construction. Deletion goes through
 * DeleteAction after a confirmation dialog, and editing is published as an event. The rest of the
 * state (hover button visibility, file list toggle, selected file) exists for the view to bind.
 */
using Prism.Commands;
using Prism.Events;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.Events;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database.Entity;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Diagnostics;



namespace DrareVik.Client.Core.BindableObject
{
    /// <summary>
    /// 音视频菜单单元
    /// </summary>
    public class MenuListNode : Prism.Mvvm.BindableBase
    {
        public int PlayingIndex = -1;

        private bool _isSelected;

        /// <summary>
        /// 菜单数据
        /// </summary>
        private MediaPlayList _mediaPlayList;

        /// <summary>
        /// Hidden rather than Collapsed keeps the buttons' layout space while they are invisible.
        /// </summary>
        private Visibility _BtnVisibility = Visibility.Hidden;

        private bool showFiles;

        private Visibility showFilesV = Visibility.Collapsed;

        /// <summary>
        /// 选中的播放文件
        /// </summary>
        private MediaPlayFile _selectedFile = null;

        /// <summary>
        /// 选中的播放文件索引
        /// </summary>
        private int _selectedFileIndex = 0;

        /// <summary>
        /// Set by the owner of this node; if it is left null, a confirmed delete does nothing.
        /// </summary>
        public Action<MediaPlayList> DeleteAction;

        private DelegateCommand _editGroupCmd;
        private DelegateCommand _deleteCommand;
        public Action<MediaPlayList, MediaPlayFile> PlayDelegate;
        private DelegateCommand _playMenu;
        private DelegateCommand _mouseEnterCmd;
        private DelegateCommand _mouseLeaveCmd;
        private DelegateCommand _fileListOpenCmd;
        private DelegateCommand _fileListDoubleClick;
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="menu"></param>
        public MenuListNode(MediaPlayList menu, Action<MediaPlayList, MediaPlayFile> playFileHandler)
        {
            // Files added to menu.Files after this point do not get the handler; a null menu or a
            // null Files collection throws here.
            MediaPlayList = menu;
            PlayDelegate += playFileHandler;
            foreach (MediaPlayFile mediaPlayFile in menu.Files)
            {
                mediaPlayFile.PlayFileDelegate += playFileHandler;
            }
        }

        /// <summary>
        /// Id and Name read through MediaPlayList on every access and raise no change notification
        /// of their own, so replacing MediaPlayList notifies only that property.
        /// </summary>
        public int Id { get { return MediaPlayList.Id; } }
        public string Name { get { return MediaPlayList.Name; } }
        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
        public MediaPlayList MediaPlayList { get => _mediaPlayList; set => SetProperty(ref _mediaPlayList, value); }
        public Visibility BtnVisibility { get => _BtnVisibility; set => SetProperty(ref _BtnVisibility, value); }

        public bool ShowFiles{get=>showFiles;set=>SetProperty(ref showFiles, value);}

        public Visibility ShowFilesV { get => showFilesV;set=>SetProperty(ref showFilesV, value);}

        public MediaPlayFile SelectedFile { get => _selectedFile; set => SetProperty(ref _selectedFile, value); }
        public int SelectedFileIndex { get => _selectedFileIndex; set => SetProperty(ref _selectedFileIndex, value); }

        /// <summary>
        /// Each command is created on first read and then cached, so every binding gets the same
        /// instance.
        /// </summary>
        public DelegateCommand EditGroupCmd => _editGroupCmd ??= new DelegateCommand(ExecuteEditGroupCmd);

        void ExecuteEditGroupCmd()
        {
            // The page that owns the lists opens the edit dialog for this one.
            ServiceLocator.GetService<IEventAggregator>().GetEvent<EditPlayListEvent>().Publish(MediaPlayList);
        }

        public DelegateCommand DeleteCommand
        {
            get => _deleteCommand ?? (_deleteCommand = new DelegateCommand(ExecuteDeleteCommand));
        }

        void ExecuteDeleteCommand()
        {
            // FindResource throws if DeleteDirectoryTip is missing from the resources; only an
            // explicit true result goes on to DeleteAction.
            var result = ConfirmDialog.Confirm($"{System.Windows.Application.Current.FindResource("DeleteDirectoryTip")}:{MediaPlayList.Name}？");
            if (result != true) return;
            //删除，删除成功后，找到当前媒体播放对象
            DeleteAction?.Invoke(MediaPlayList);
           
        }

        public DelegateCommand PlayMenu => _playMenu ?? (_playMenu = new DelegateCommand(ExecutePlay));

        void ExecutePlay()
        {
            // Passes no file, unlike the double-click path, which passes SelectedFile.
            PlayDelegate?.Invoke(MediaPlayList, null);
        }

        public DelegateCommand MouseEnterCmd
        {
            get { return _mouseEnterCmd ?? (_mouseEnterCmd = new DelegateCommand(ExecuteMouseEnterCmd)); }
        }

        void ExecuteMouseEnterCmd()
        {
            BtnVisibility = Visibility.Visible;
        }

        public DelegateCommand MouseLeaveCmd
        {
            get { return _mouseLeaveCmd ?? (_mouseLeaveCmd = new DelegateCommand(ExecuteMouseLeaveCmd)); }
        }

        void ExecuteMouseLeaveCmd()
        {
            BtnVisibility = Visibility.Hidden;
        }

        public DelegateCommand FileListOpenCmd
        {
            get { return _fileListOpenCmd ?? (_fileListOpenCmd = new DelegateCommand(ExecuteFileListOpenCmd)); }
        }

        void ExecuteFileListOpenCmd()
        {
            // Each run flips ShowFiles, so the same command both opens and closes the file list.
            ShowFiles = !showFiles;
        }

        public DelegateCommand FileListDoubleClick
        {
            get { return _fileListDoubleClick ?? (_fileListDoubleClick = new DelegateCommand(ExecuteFileListDoubleClick)); }
        }

        void ExecuteFileListDoubleClick()
        {
            // SelectedFile may still be null when nothing is selected; the handler then gets the
            // same arguments as PlayMenu.
            PlayDelegate?.Invoke(MediaPlayList, SelectedFile);
        }
    }
}
