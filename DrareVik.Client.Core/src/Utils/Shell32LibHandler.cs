/*
 * Collects display details of one file through the Windows Shell COM folder API and pairs them
 * with localized column titles from application resources. FileInfoTitle and GetFileInfo each
 * return eight strings that callers match by position, so the two lists must keep the same order.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace DrareVik.Client.Core.Utils
{
    //Shell32.dll - A Dynamic Link Library library shell32.dll containing the code needed to provide user interface elements such as Windows Explorer.
    public static class Shell32LibHandler
    {
        public static List<string> FileInfoTitle()
        {
            // The order must match the GetFileInfo list.
            List<string> FileInfoTitles = new List<string>() { ((string)Application.Current.FindResource("FilePath2Tx")),
              ((string)Application.Current.FindResource("StatusFileName2Tx")),
              ((string)Application.Current.FindResource("FileType2Tx")),
              ((string)Application.Current.FindResource("ArtistTx")),
              ((string)Application.Current.FindResource("FileSize2Tx")),
              ((string)Application.Current.FindResource("PlayTimeTx")),
              ((string)Application.Current.FindResource("CreateTimeTx")),
              ((string)Application.Current.FindResource("UpdateTimeTx")) };
            return FileInfoTitles;
        }
        public static List<string> GetFileInfo(string FilePath)
        {
            List<string> FileInfos = new List<string>();

            // The folder is opened by its directory and the item is parsed by file name.
            // GetDetailsOf takes a column index, and each index below supplies the title at the
            // same position.
            Shell32.ShellClass shell = new Shell32.ShellClass();
            Shell32.Folder folder = shell.NameSpace(Path.GetDirectoryName(FilePath));
            Shell32.FolderItem folderItem = folder.ParseName(Path.GetFileName(FilePath));
            FileInfos.Add(FilePath);
            // Null details become empty strings, so the list always has eight entries.
            FileInfos.Add(folder.GetDetailsOf(folderItem, 0) ?? "");
            FileInfos.Add(folder.GetDetailsOf(folderItem, 2) ?? "");
            FileInfos.Add(folder.GetDetailsOf(folderItem, 20) ?? "");
            FileInfos.Add(folder.GetDetailsOf(folderItem, 1) ?? "");
            FileInfos.Add(folder.GetDetailsOf(folderItem, 27) ?? "");
            FileInfos.Add(folder.GetDetailsOf(folderItem, 4) ?? "");
            FileInfos.Add(folder.GetDetailsOf(folderItem, 3) ?? "");
            return FileInfos;
        }
    }
}
