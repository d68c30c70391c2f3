/*
 * Wraps a MediaLib entity for binding, writing each edited property straight through to the entity
 * and raising its change notification, and holds the library's folder tree built from its Path.
 * Delete and edit are not carried out here; the commands pass the entity to DeleteAction or
 * EditAction, which the owner assigns. The commands and the tree collection are created on first
 * access and then reused.
 */
using Prism.Mvvm;
using DrareVik.Client.Database.Entity;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using Prism.Commands;

namespace DrareVik.Client.Core.BindableObject;

public class MediaLibNode2 : BindableBase
{
    public MediaLibNode2(MediaLib mediaLib)
    {
        MediaLib = mediaLib;
        LoadFolderTree();
    }

    /// <summary>
    /// Clears and refills the same collection instead of replacing it, so views bound to
    /// FolderTreeItems see the change without rebinding. Setting Path does not call this, so it
    /// must be called again to rebuild the tree.
    /// </summary>
    public void LoadFolderTree()
    {
        FolderTreeItems.Clear();
        FolderTreeItems.AddRange(FolderTree.GetFileAndDirTreeItem(Path, this));
    }

    public MediaLib MediaLib { get; }

    public int Id
    {
        get => MediaLib.Id;
        set
        {
            MediaLib.Id = value;
            RaisePropertyChanged("Id");
        }
    }

    public int UserId
    {
        get => MediaLib.UserId;
        set
        {
            MediaLib.UserId = value;
            RaisePropertyChanged("UserId");
        }
    }

    public string Name
    {
        get => MediaLib.Name;
        set
        {
            MediaLib.Name = value;
            RaisePropertyChanged("Name");
        }
    }

    public string Path
    {
        get => MediaLib.Path;
        set
        {
            MediaLib.Path = value;
            RaisePropertyChanged("Path");
        }
    }

    public string Description
    {
        get => MediaLib.Description;
        set
        {
            MediaLib.Description = value;
            RaisePropertyChanged("Description");
        }
    }

    private ObservableCollection<FolderTreeItem>? folderTreeItems;

    public ObservableCollection<FolderTreeItem>FolderTreeItems
    {
        get
        {
            // Created on first read, so the constructor's call to LoadFolderTree never meets a
            // null collection.
            return folderTreeItems ?? (folderTreeItems = new ObservableCollection<FolderTreeItem>());
        }
        set { SetProperty(ref folderTreeItems , value ); }
    }

    /// <summary>
    /// Left null unless the owner assigns it, in which case the delete command does nothing.
    /// </summary>
    public Action<MediaLib> DeleteAction;
    DelegateCommand? _deleteCmd;
    public DelegateCommand DeleteMediaLibCmd => _deleteCmd ?? (_deleteCmd = new DelegateCommand(ExecuteDeleteMediaLibCmd));

    void ExecuteDeleteMediaLibCmd()
    {
        DeleteAction?.Invoke(MediaLib);
    }


    public Action<MediaLib> EditAction;
    DelegateCommand? _editCmd;
    public DelegateCommand EditMediaLibCmd => _editCmd ?? (_editCmd = new DelegateCommand(ExecuteEditCmd));

    void ExecuteEditCmd()
    {
        EditAction?.Invoke(MediaLib);
    }


    DelegateCommand? _openDir;

    public DelegateCommand OpenDir => _openDir ?? (_openDir = new DelegateCommand(ExecuteOpenDir));

    void ExecuteOpenDir()
    {
        // Opens the library folder in Windows Explorer, passing Path as the argument.
        Process.Start("explorer", Path);
    }
}
