/*
 * Shows a multi-select open-file dialog filtered to common audio types, text or all files,
 * starting on the MP3 filter, and returns the full paths the user chose.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;

namespace DrareVik.Client.Core.Utils
{
    public static class SystemDialogHandler
    {
        public static IEnumerable<string> SelectUpLoadFiles()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "选择文件";
            dialog.Multiselect = true;  //是否能够同时选择多个文件 
            dialog.Filter = "MP3|*.mp3|WAV|*.wav|AIFF|*.aiff|WMA|*.wma|TEXT|*.txt|All|*.*";
            dialog.FilterIndex = 1;   //缺省文件显示类型
            dialog.RestoreDirectory = true;//对话框是否恢复到以前目录
            List<string> lists = new List<string>();
            // Cancelling or closing the dialog returns an empty list, not null.
            if (dialog.ShowDialog() != true)
                return lists;
            foreach (var file in dialog.FileNames)
            {
                lists.Add(file);
            }
            return lists;
        }

    }
}
