/*
 * Represents one folder or file inside a media library folder tree and exposes commands a tree
 * view can bind to. Edit publishes the item through the event aggregator for subscribers to
 * handle, and OpenDir opens the path in Explorer. Delete asks for confirmation, moves the path to
 * the recycle bin and then asks the owning media library node to rebuild its tree. The parent
 * node, name, path and type come from FolderTree.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.Events;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database.Entity;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

namespace DrareVik.Client.Core.BindableObject;

/// <summary>
/// 素材库下媒体文件夹树对象
/// </summary>
public class FolderTreeItem : BindableBase
{
    /// <summary>
    /// Delete reloads the tree through this node after a confirmed delete, so it must be set for
    /// Delete to work; GetFileAndDirTreeItem sets it on every item.
    /// </summary>
    public MediaLibNode2 parent = null;//当前层级的父节点
    public ObservableCollection<MediaPlayFile> Medias;//本地media文件夹的媒体文件

    public string Name { get; set; }
    public string Path { get; set; }
    public PathType type { get; set; }
    public List<FolderTreeItem> Children { get; set; }
    public FolderTreeItem()
    {
        Children = new List<FolderTreeItem>();
    }

    private DelegateCommand _editFileCmd;
    /// <summary>
    /// Created on first access and reused afterwards, so bindings always see the same command
    /// instance.
    /// </summary>
    public DelegateCommand EditFileCmd => _editFileCmd ?? (_editFileCmd = new DelegateCommand(ExecuteEditFileCmd));
    void ExecuteEditFileCmd()
    {
        // Subscribers receive this item itself as the event payload.
        ServiceLocator.GetService<IEventAggregator>().GetEvent<EditFolderTreeItemEvent>().Publish(this);
    }
    private DelegateCommand _deleteFileCmd;
    public DelegateCommand DeleteFileCmd => _deleteFileCmd ?? (_deleteFileCmd = new DelegateCommand(ExecuteDeleteFileCmd));
    void ExecuteDeleteFileCmd()
    {
        Delete(this);
    }

    /// <summary>
    /// 删除文件夹及文件
    /// </summary>
    /// <param name="folderTreeItem">文件夹或文件数据模型</param>
    private void Delete(FolderTreeItem folderTreeItem)
    {
        // Each branch returns early if the user does not confirm, so the tree is reloaded only
        // after a confirmed delete, whether it succeeded or failed.
        if (folderTreeItem.type == PathType.Directory)
        {
            DirectoryInfo dir = new(folderTreeItem.Path);
            // Only an explicit true continues; false or null from the dialog leaves the folder in
            // place.
            bool? confirmed = ConfirmDialog.Confirm($"{Application.Current.FindResource("DeleteDirectoryTip") as string}[{dir.Name}]，{Application.Current.FindResource("WhetherContinueTip") as string}");
            if (confirmed != true)
            {
                return;
            }
            //删除文件夹
            try
            {
                // Moves the whole folder with its contents to the recycle bin, showing only error
                // dialogs; any exception, including one from a cancelled error dialog, is
                // swallowed so the reload below still runs.
                Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(dir.FullName, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
            }
            catch
            {

            }
        }
        if (folderTreeItem.type == PathType.File)
        {
            FileInfo f = new(folderTreeItem.Path);
            bool? confirmed = ConfirmDialog.Confirm($"{Application.Current.FindResource("DeleteFileTip") as string}：[{f.Name}]，{Application.Current.FindResource("WhetherContinueTip") as string}");
            if (confirmed != true)
            {
                return;
            }
            //删除文件
            try
            {
                // As for a folder: a locked file, or a cancelled error dialog, still goes on to
                // reload the tree.
                Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(f.FullName, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
            }
            catch
            {

            }
        }
        //刷新文件夹及文件树
        parent.LoadFolderTree();
    }

    private DelegateCommand _openDir;
    public DelegateCommand OpenDir => _openDir ?? (_openDir = new DelegateCommand(ExecuteOpenDir));
    void ExecuteOpenDir()
    {
        // The path is wrapped in quotes so Explorer receives it as one argument even when it
        // contains spaces.
        System.Diagnostics.Process.Start("explorer", $"\"{Path}\"");
    }
}
