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
            OpenFileDialog OpenFileDialog1 = new OpenFileDialog();
            OpenFileDialog1.Title = "选择文件";
            OpenFileDialog1.Multiselect = true;  //是否能够同时选择多个文件 
            // Filter pairs are label and pattern. FilterIndex 1 selects MP3 first.
            OpenFileDialog1.Filter = "MP3|*.mp3|WAV|*.wav|AIFF|*.aiff|WMA|*.wma|TEXT|*.txt|All|*.*";
            OpenFileDialog1.FilterIndex = 1;   //缺省文件显示类型
            OpenFileDialog1.RestoreDirectory = true;//对话框是否恢复到以前目录
            List<string> lists = new List<string>();
            // If the dialog is cancelled, an empty list is returned, never null.
            if (OpenFileDialog1.ShowDialog() != true)
                return lists;
            foreach (var file in OpenFileDialog1.FileNames)
            {
                lists.Add(file);
            }
            return lists;
        }

    }
}
