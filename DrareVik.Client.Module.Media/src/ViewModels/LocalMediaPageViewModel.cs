/*
 * Backs a page that lists local media libraries and lets the user create, edit, delete and open
 * them. The constructor subscribes to the folder-edit event, takes the media library service from
 * the service locator and fills MediaLibs through Refresh. Refresh wraps each stored MediaLib in a
 * MediaLibNode2 and wires that node's edit and delete actions to handlers here. Each handler shows
 * a dialog, writes any change through the service and then calls Refresh again, so the list always
 * reflects the store.
 */
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Events;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database.Entity;
using DrareVik.Client.Database.Service;
using DrareVik.Client.Controls.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using VBFile = Microsoft.VisualBasic.FileIO.FileSystem;

namespace DrareVik.Client.Module.Media.ViewModels
{
    public class LocalMediaPageViewModel : BindableBase
    {
        /// <summary>
        /// Resolved once in the constructor; every read and write of libraries goes through it.
        /// </summary>
        private IMediaLibService service;

        private List<FolderTreeItem> treeItems;
        /// <summary>
        /// Holds the FolderTreeItem last reported by the tree view's selection command, or null.
        /// </summary>
        private FolderTreeItem SelectedTreeItem;
        public List<FolderTreeItem> TreeItems
        {
            get { return treeItems; }
            set { SetProperty(ref treeItems, value); }
        }

        private ObservableCollection<MediaLibNode2> mediaLibs;
        public ObservableCollection<MediaLibNode2> MediaLibs
        {
            get { return mediaLibs; }
            set { SetProperty(ref mediaLibs, value); }
        }

        private MediaLibNode2 _selectLib;
        public MediaLibNode2 SelectLib
        {
            get { return _selectLib; }
            set { SetProperty(ref _selectLib, value); }
        }

        public LocalMediaPageViewModel(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<EditFolderTreeItemEvent>().Subscribe(EditFolderHandler);
            service = ServiceLocator.GetService<IMediaLibService>();
            // Assigned to the field before Refresh runs, because Refresh calls MediaLibs.Clear(),
            // which would throw on a null collection.
            mediaLibs = new ObservableCollection<MediaLibNode2>();
            Refresh();

        }
        private void EditFolderHandler(FolderTreeItem folderTreeItem)
        {
            // Forwards the folder item carried by EditFolderTreeItemEvent straight to the dialog.
            CreateMediaLibDialog.Edit(folderTreeItem);
        }
        private void Refresh()
        {
            // Rebuilds the list from scratch: it is cleared first, so when GetAll returns null, an
            // empty list or a list whose first entry is null, the page ends up showing no
            // libraries.
            var datalist = service.GetAll();
            MediaLibs.Clear();
            if (datalist != null && datalist.Count > 0 && datalist[0] != null)
            {
                foreach (var data in datalist)
                {
                    // Every node is new on each refresh and gets its own subscriptions to the two
                    // handlers.
                    MediaLibNode2 item = new MediaLibNode2(data);
                    item.EditAction += EditMediaLibHandler;
                    item.DeleteAction += DeleteMediaLibHandler;
                    MediaLibs.Add(item);
                }
            }
        }
        private DelegateCommand _loadedCommand;
        /// <summary>
        /// Created on first access and cached in the field, like the other commands here.
        /// </summary>
        public DelegateCommand LoadedCommand =>
            _loadedCommand ?? (_loadedCommand = new DelegateCommand(ExecuteLoadedCommand));

        void ExecuteLoadedCommand()
        {
        }

        private DelegateCommand _unloadedCommand;
        public DelegateCommand UnloadedCommand =>
            _unloadedCommand ?? (_unloadedCommand = new DelegateCommand(ExecuteUnloaded));

        void ExecuteUnloaded()
        {

        }
        private DelegateCommand<TreeView> _electedTreeItemChanged;
        public DelegateCommand<TreeView> SelectedTreeItemChanged =>
            _electedTreeItemChanged ?? (_electedTreeItemChanged = new DelegateCommand<TreeView>(ExecuteSelectedTreeItemChanged));

        void ExecuteSelectedTreeItemChanged(TreeView parameter)
        {
            // The as cast leaves SelectedTreeItem null when the selection is not a FolderTreeItem.
            SelectedTreeItem = parameter.SelectedItem as FolderTreeItem;
        }
        private void DeleteHandler(FolderTreeItem folderTreeItem)
        {
            // Directory and file are checked separately; an item of any other type does nothing.
            if (folderTreeItem.type == PathType.Directory)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(folderTreeItem.Path);

                var messageres = MessageBox.Show(Application.Current.FindResource("DeleteDirectoryTip") as string + directoryInfo.Name + Application.Current.FindResource("WhetherContinueTip") as string, Application.Current.FindResource("DialogTitle") as string, MessageBoxButton.OKCancel, MessageBoxImage.Warning);

                // Anything but OK, including closing the box, leaves the directory in place.
                if (messageres != MessageBoxResult.OK)
                {
                    return;
                }

                try
                {
                    // Sends the directory to the recycle bin, and the OS shows only error dialogs.
                    // Any exception is swallowed, so the selected library's tree is reloaded
                    // whether or not deletion succeeded.
                    VBFile.DeleteDirectory(directoryInfo.FullName, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                }
                catch (Exception) { }

                SelectLib.LoadFolderTree();
            }
            if (folderTreeItem.type == PathType.File)
            {
                FileInfo fileInfo = new FileInfo(folderTreeItem.Path);

                var messageres = MessageBox.Show(Application.Current.FindResource("DeleteFileTip") as string + fileInfo.Name + Application.Current.FindResource("WhetherContinueTip") as string, Application.Current.FindResource("DialogTitle") as string, MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                if (messageres != MessageBoxResult.OK)
                {
                    return;
                }

                // Unlike the directory branch, this call has no try block, so an exception here
                // propagates and skips the tree reload.
                VBFile.DeleteFile(fileInfo.FullName, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);

                SelectLib.LoadFolderTree();
            }
        }



        #region 修改本地媒资信息
        private void EditMediaLibHandler(MediaLib mediaLib)
        {
            if (mediaLib == null) return;
            // Ids 1 and 2 are rejected with a message before any dialog opens.
            if (mediaLib.Id == 1 || mediaLib.Id == 2)
            {
                ConfirmDialog.Confirm((Application.Current.FindResource("DefaultCannotEditTip") as string)!);
                return;
            }

            // The dialog takes the library by ref and may replace it. The service updates whatever
            // object it returns, and only when it reports true.
            bool res = CreateMediaLibDialog.EditMediaLibLocal(ref mediaLib);
            if (res)
            {
                service.Update(mediaLib);
                Refresh();
            }
        }
        #endregion
        #region 删除本地媒资库
        private void DeleteMediaLibHandler(MediaLib mediaLib)
        {

            if (mediaLib == null) return;
            if (mediaLib.Id == 1 || mediaLib.Id == 2)
            {
                ConfirmDialog.Confirm(Application.Current.FindResource("DefaultCannotDeleteTip") as string ?? "");
                return;
            }

            // The confirmation text is the resource string, a space and the library name.
            var res = ConfirmDialog.Confirm(Application.Current.FindResource("AboutToDeleteMediaTip") as string + " " + mediaLib.Name);

            // Only a confirmation that yields true deletes the library and refreshes the list.
            if (res == true)
            {
                service.Delete(mediaLib);
                Refresh();
            }
        }
        #endregion
        #region 创建媒资库  
        private DelegateCommand createMediaLib;
        public DelegateCommand CreateMediaLib =>
            createMediaLib ?? (createMediaLib = new DelegateCommand(ExecuteCreateMediaLib));

        private void ExecuteCreateMediaLib()
        {
            // When the dialog's out flag is false, nothing is added and the list is not refreshed.
            var media = CreateMediaLibDialog.CreateMediaLibLocal(out var res);
            if (!res) return;
            service.Add(media);
            Refresh();

        }
        #endregion

        private DelegateCommand selectedChangedCommand;
        public DelegateCommand SelectedChangedCommand =>
            selectedChangedCommand ?? (selectedChangedCommand = new DelegateCommand(ExecuteSelectedChangedCommand));

        void ExecuteSelectedChangedCommand()
        {
            if (SelectLib == null) { }
        }

        private DelegateCommand _libDoubleClick;
        public DelegateCommand LibDoubleClick =>
            _libDoubleClick ?? (_libDoubleClick = new DelegateCommand(ExecuteLibDoubleClick));

        void ExecuteLibDoubleClick()
        {
            if (SelectLib == null) return;
            // Opens Windows Explorer with the selected library's path as its argument; with
            // nothing selected the command returns without doing anything.
            Process.Start("explorer", SelectLib.Path);
        }
    }
}
