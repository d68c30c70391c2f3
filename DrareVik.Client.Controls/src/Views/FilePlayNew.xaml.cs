/*
 * A modal window for building or editing a media play list. The static helpers CreatedPlayList and
 * Edited open it over the main window and report whether it closed with a true dialog result. As
 * IFilePlayNew, it serves its view model with prompts, file pickers and access to the selection in
 * FileListView. Local files are read through NAudio's AudioFileReader to get their length. Text
 * files that NAudio cannot open are first turned into MP3 by MediaConverter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using DrareVik.Client.Controls.ViewModels;
using System.Windows.Controls;
using DrareVik.Client.Database.Entity.ValueObject;
using System.Windows.Input;
using DrareVik.Client.Core.BaseControl;
using Microsoft.Win32;
using DrareVik.Audio;
using DrareVik.Client.Database.Entity;
using Prism.Ioc;
using Prism.Services.Dialogs;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Core.ControlInterFace;

namespace DrareVik.Client.Controls.Views
{
    /// <summary>
    /// FilePlayNew.xaml 的交互逻辑
    /// </summary>
    public partial class FilePlayNew : Window, IFilePlayNew
    {
        /// <summary>
        /// Opens the window in create mode. It returns true only if something sets DialogResult to
        /// true; closing through BtnClose_Click gives false.
        /// </summary>
        public static bool CreatedPlayList()
        {
            var dlg = new FilePlayNew();
            dlg.Owner = Application.Current.MainWindow;
            dlg.IsCreate = true; ;
            return dlg.ShowDialog() == true;
        }
        public static bool Edited(MediaPlayList filePlay)
        {
            // A null list returns false without showing any window.
            if (filePlay == null) return false;
            var dlg = new FilePlayNew();
            dlg.Owner = Application.Current.MainWindow;
            dlg.FilePlayTask = filePlay;
            dlg.IsCreate = false;
            if (dlg.ShowDialog() != true)
                return false;
            return true;
        }

        public FilePlayNew()
        {
            InitializeComponent();
            // The helpers set Owner again, so a window built directly by new still opens over the
            // main window.
            Owner = Application.Current.MainWindow;
            ShowInTaskbar = false;
            Loaded += (s, r) =>
            {
                // IsCreate and FilePlayTask are set by the caller after construction, so the view
                // model reads them once the window loads.
                (DataContext as FilePlayNewViewModel)?.LoadedCommand.Execute(this);
                // Pressing the left button on MenuBar drags the whole window.
                MenuBar.MouseDown += (sender, e) =>
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        DragMove();
                    }
                };
            };
        }
        public MediaPlayList FilePlayTask
        {
            get;
            set;
        }
        public bool IsCreate { get; set; }
        void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Adds the files picked in FileListDialog to FileListView, skipping any whose Path equals
        /// that of an entry already listed. Both the picked items and the listed entries are cast
        /// to FileItem.
        /// </summary>
        void AddFile_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new FileListDialog();
            dialog.Owner = this;
            if (dialog.ShowDialog() != true) return;

            foreach (var item in dialog.FileList.SelectedItems)
            {
                var file = item as FileItem;
                var exist = false;
                foreach (var obj in FileListView.Items)
                {
                    var tmpItem = obj as FileItem;
                    if (tmpItem.Path == file.Path)
                    {
                        exist = true;
                        break;
                    }
                }
                if (exist) continue;
                // Index is one-based and is set before the Add. With three entries listed, the
                // next new file gets Index 4.
                file.Index = FileListView.Items.Count + 1;

                FileListView.Items.Add(item);
            }
        }
        /// <summary>
        /// Shows the NoTermTipTx message, with the DialogTitle and BtnOK texts from the application
        /// resources.
        /// </summary>
        public void NoSelectedFileOrTerm()
        {
            ConfirmDialog.Confirm(Visibility.Hidden, Visibility.Visible, Visibility.Hidden, Application.Current.FindResource("DialogTitle") as string, Application.Current.FindResource("NoTermTipTx") as string, "", Application.Current.FindResource("BtnOK") as string, "");
        }
        public void NoTaskName()
        {
            ConfirmDialog.Confirm(Visibility.Hidden, Visibility.Visible, Visibility.Hidden, Application.Current.FindResource("DialogTitle") as string, Application.Current.FindResource("TaskNameTipTx") as string, "", Application.Current.FindResource("BtnOK") as string, "");
        }
        /// <summary>
        /// An entry that is not a MediaPlayFile becomes null in the returned list, because the as
        /// cast yields null.
        /// </summary>
        public List<MediaPlayFile> GetSelectedFiles()
        {
            var result = new List<MediaPlayFile>();
            foreach (var item in FileListView.SelectedItems)
            {
                result.Add(item as MediaPlayFile);
            }
            return result;
        }
        /// <summary>
        /// Uses the same picker as AddFile_Click, but returns the picks instead of adding them. If
        /// the picker is cancelled, the list comes back empty.
        /// </summary>
        public List<MediaPlayFile> SelectMedias()
        {
            List<MediaPlayFile> result = new List<MediaPlayFile>();
            var dialog = new FileListDialog();
            dialog.Owner = this;
            if (dialog.ShowDialog() != true) return result;

            foreach (var item in dialog.FileList.SelectedItems)
            {
                result.Add(item as MediaPlayFile);
            }
            return result;
        }
        public List<MediaPlayFile> OpenFiles()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "选择文件";
            dlg.Multiselect = true;
            // The filter is made of label and pattern pairs. FilterIndex is one-based, so 1
            // preselects the MP3 pair.
            dlg.Filter = "MP3|*.mp3|WAV|*.wav|AIFF|*.aiff|wma|*.wma|text|*.txt|All|*.*";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;
            List<MediaPlayFile> medias = new List<MediaPlayFile>();
            if (dlg.ShowDialog() != true) return medias;

            // Each file is opened only to read its TotalTime. If opening fails, the file is
            // skipped, unless it is a text file.
            foreach (var item in dlg.FileNames)
            {
                FileInfo file = new FileInfo(item);
                try
                {
                    var reader = new NAudio.Wave.AudioFileReader(file.FullName);
                    medias.Add(new MediaPlayFile { FilePath = file.FullName, FileName = file.Name, Extension = file.Extension, TotalTime = reader.TotalTime });
                    // Dispose only runs when the reader was built, since a failing constructor
                    // jumps straight to the catch block.
                    reader.Dispose();
                }
                catch
                {
                    // ToLower makes ".TXT" match as well. The MP3 is written beside the source, so
                    // notes.txt becomes notes.txt.mp3. An exception thrown inside this block is
                    // not caught here and leaves OpenFiles.
                    if (file.Extension.ToLower().Equals(".txt"))
                    {
                        var mp3 = file.FullName + ".mp3";

                        MediaConverter.TextToMp3(file.FullName, mp3);

                        file = new FileInfo(mp3);

                        var reader = new NAudio.Wave.AudioFileReader(file.FullName);

                        var f = new MediaPlayFile { FileName = file.Name, FilePath = file.FullName, Extension = file.Extension, TotalTime = reader.TotalTime };

                        reader.Dispose();
                        if (f != null) medias.Add(f);
                    }
                }
            }
            return medias;
        }
        private void TermListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {

        }
        private void Volume_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Passes the box and the range 0 to 255 to ViewHandler.CheckNum.
            ViewHandler.CheckNum(sender, e, 0, 255);
        }
        /// <summary>
        /// Selects only those items that FileListView already holds, as judged by Items.Contains.
        /// An item that is not found is skipped without notice.
        /// </summary>
        public void SetSelectFiles(List<MediaPlayFile> lists)
        {
            foreach (var item in lists)
            {
                if (!FileListView.Items.Contains(item))
                {
                    continue;
                }
                FileListView.SelectedItems.Add(item);
            }
        }
    }
}
