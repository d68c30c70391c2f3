/*
 * Builds in-memory trees of a folder on disk by walking it recursively. GetFileAndDirTreeItem
 * lists the subfolders, each with its own subtree, then the files, and tags every item with the
 * same media library node. GetDirTreeItem lists folders only and sets no parent node.
 */
using System.Collections.Generic;
using System.IO;

namespace DrareVik.Client.Core.BindableObject;

public class FolderTree
{
    public static List<FolderTreeItem> GetFileAndDirTreeItem(string filePath, MediaLibNode2 parentMediaLib)
    {
        List<FolderTreeItem> retList = new();
        DirectoryInfo directoryInfo = new(filePath);
        // A missing path yields an empty list rather than an error; errors thrown by
        // GetDirectories or GetFiles are not caught here.
        if (!directoryInfo.Exists)
        {
            return new List<FolderTreeItem>();
        }
        System.IO.DirectoryInfo[] dirs = directoryInfo.GetDirectories();
        System.IO.FileInfo[] files = directoryInfo.GetFiles();
        foreach (System.IO.DirectoryInfo dir in dirs)
        {
            FolderTreeItem dirItem = new()
            {
                Name = dir.Name,
                type = PathType.Directory,
                Path = dir.FullName,
                parent = parentMediaLib
            };
            retList.Add(dirItem);
            // Recursion fills each folder's Children before the files are added, so folder A
            // holding file x, next to file y, gives [A with Children [x], y].
            dirItem.Children = GetFileAndDirTreeItem(dir.FullName, parentMediaLib);

        }
        foreach (System.IO.FileInfo file in files)
        {
            FolderTreeItem fileItem = new()
            {
                Name = file.Name,
                type = PathType.File,
                Path = file.FullName,
                parent = parentMediaLib
            };
            // File items keep the empty Children list created by the FolderTreeItem constructor.
            retList.Add(fileItem);
        }
        return retList;
    }

    public static List<FolderTreeItem> GetDirTreeItem(string filePath)
    {
        List<FolderTreeItem> retList = new();
        DirectoryInfo directoryInfo = new(filePath);
        if (!directoryInfo.Exists)
        {
            return retList;
        }
        System.IO.DirectoryInfo[] dirs = directoryInfo.GetDirectories();
        foreach (System.IO.DirectoryInfo dir in dirs)
        {
            FolderTreeItem dirItem = new()
            {
                Name = dir.Name,
                type = PathType.Directory,
                Path = dir.FullName,
            };
            retList.Add(dirItem);
            // Recursion goes to the full depth, and files are not read at any level.
            dirItem.Children = GetDirTreeItem(dir.FullName);

        }
        return retList;
    }
}
