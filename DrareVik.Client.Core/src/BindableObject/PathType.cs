namespace DrareVik.Client.Core.BindableObject;

/// <summary>What a <see cref="FolderTreeItem"/> stands for.</summary>
public enum PathType
{
    Directory,
    File,
    MediaLib
}
