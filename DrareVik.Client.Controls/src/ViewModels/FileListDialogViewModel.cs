/*
 * Lets the user browse audio files under the configured media libraries. Construction resolves the
 * services and builds the folder tree into DataService, unless TreeItems is already set. Selecting
 * a tree node scans that folder on a worker thread and stores the result on the node, so later
 * selections of the same node reuse it. Scans open each file with NAudio's AudioFileReader and add
 * results through the dispatcher captured at construction, with LoadingUi raised during the scan.
 */
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database.Entity;
using DrareVik.Client.Database.Service;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using NAudio.Wave;
using Prism.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Threading;
using System.Windows;

namespace DrareVik.Client.Controls.ViewModels
{
    public partial class FileListDialogViewModel: ObservableObject
    {
        private readonly IMediaLibService service;
        [ObservableProperty]
        private MemoryDataService dataService;
        private readonly ILoginInfoService loginInfoService;
        /// <summary>
        /// Captured during construction, so it is the dispatcher of the constructing thread;
        /// worker-thread scans use it to change bound collections.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        [ObservableProperty]
        private ObservableCollection<MediaPlayFile> fileItems;
        [ObservableProperty]
        private ObservableCollection<MediaData> mediaItems;
        [ObservableProperty]
        private List<MediaLib> mediaLibs;
        [ObservableProperty]
        private bool loadingUi;
        public bool RemodeMode { get; set; }
        public FileListDialogViewModel()
        {
            service = ServiceLocator.GetService<IMediaLibService>();
            DataService = ServiceLocator.GetService<MemoryDataService>();
            loginInfoService = ServiceLocator.GetService<ILoginInfoService>();
            FileItems = new ObservableCollection<MediaPlayFile>();
            LoadMediaLib();
        }
        private void LoadMediaLib()
        {
            // A non-null TreeItems means the tree was already built, so the libraries are not read
            // again and MediaLibs stays unset in this instance.
            if (DataService.TreeItems != null) return;
            DataService.TreeItems = new List<FolderTreeItem>();
            MediaLibs = service.GetAll();
            foreach (MediaLib mediaLib in MediaLibs)
            {
                FolderTreeItem folderTreeItem = new FolderTreeItem();
                folderTreeItem.Name = mediaLib.Name;
                folderTreeItem.Path = mediaLib.Path;
                folderTreeItem.type = PathType.MediaLib;
                // Each library becomes a root node whose children are built from the folders under
                // its path.
                folderTreeItem.Children = FolderTree.GetDirTreeItem(mediaLib.Path);
                DataService.TreeItems.Add(folderTreeItem);
            }
        }

        private DelegateCommand<TreeView> _selectedChangedCommand;

        public DelegateCommand<TreeView> SelectedChangedCommand
            => _selectedChangedCommand ?? (_selectedChangedCommand = new DelegateCommand<TreeView>(ExecuteSelectedChangedCommand));

        void ExecuteSelectedChangedCommand(TreeView parameter)
        {
            var treeItem = parameter.SelectedItem as FolderTreeItem;
            // A null Medias means the node was never scanned. The collection is created before the
            // scan starts, so selecting the node again during the scan does not start a second
            // one.
            if (treeItem.Medias == null)
            {
                treeItem.Medias = new ObservableCollection<MediaPlayFile>();
                Task.Run(() =>
                {
                    // A folder that cannot be listed (e.g. access denied) stays empty, not loading.
                    try { GetMedias(treeItem.Path, treeItem.Medias); }
                    catch { LoadingUi = false; }
                });
            }
            // Assigned at once, even while the scan is still running; the view shows the
            // collection and fills in when the worker adds the files.
            FileItems = treeItem.Medias;
        }
        public void GetMedias(string path,ObservableCollection<MediaPlayFile> medias)
        {
            // Runs on the worker thread; each exit below lowers the flag again, and the caller's
            // catch lowers it when listing the folder throws.
            LoadingUi = true;
            DirectoryInfo dir = new DirectoryInfo(path);
            if (!dir.Exists)
            {
                LoadingUi = false;
                return;
            }
            List<MediaPlayFile> files = new List<MediaPlayFile>();
            foreach (FileInfo f in dir.GetFiles()) //查找文件
            {
                try
                {
                    // Opening the file as audio acts as the filter: files NAudio cannot read
                    // throw, the empty catch skips them, and they never reach the list.
                    var reader = new AudioFileReader(f.FullName);
                    MediaPlayFile item = new MediaPlayFile();
                    item.FileName = f.Name;
                    item.FilePath = f.FullName;
                    item.TotalTime = reader.TotalTime;
                    item.Extension = f.Extension;
                    item.Length = ClientUtils.ReadableFilesize(f.Length);
                    // For example, a 185-second file becomes 00:03:05.
                    item.PlayTime = reader.TotalTime.ToString(@"hh\:mm\:ss");
                    files.Add(item);
                    reader.Close();
                }
                catch
                {
                }
            }
            // The whole batch is added in one dispatcher call after the scan, so the bound
            // collection changes only on the dispatcher's thread.
            _dispatcher.Invoke(() =>
            {
                medias.AddRange(files);
            });
            LoadingUi = false;
        }
        private void GetFiles()
        {
            foreach(MediaLib mediaLib in MediaLibs)
            {
                GetFileItems(mediaLib.Path);
            }
        }
        /// <summary>
        /// Walks depth-first, entering every subfolder before reading this folder's files, and adds
        /// each readable audio file to FileItems in its own dispatcher call.
        /// </summary>
        public void GetFileItems(string filePath)
        {
            DirectoryInfo dir = new DirectoryInfo(filePath);
            if (!dir.Exists)
                return;
            foreach (DirectoryInfo folder in dir.GetDirectories()) //查找文件夹
            {
                GetFileItems(folder.FullName);
            }
            foreach (FileInfo f in dir.GetFiles()) //查找文件
            {
                try
                {
                    var reader = new AudioFileReader(f.FullName);
                    MediaPlayFile item = new MediaPlayFile();
                    item.FileName = f.Name;
                    item.FilePath = f.FullName;
                    item.TotalTime = reader.TotalTime;
                    item.Extension = f.Extension;
                    item.Length = ClientUtils.ReadableFilesize(f.Length);
                    item.PlayTime = reader.TotalTime.ToString(@"hh\:mm\:ss");
                    _dispatcher.Invoke(() => {
                        FileItems.Add(item);
                    });
                    reader.Close();
                }
                catch
                {
                    continue;
                }
            }
        }
    }
}
