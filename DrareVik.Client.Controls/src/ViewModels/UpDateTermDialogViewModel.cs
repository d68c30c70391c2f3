/*
 * A Prism dialog view model that uploads one chosen file to a set of terminals through the gRPC
 * terminal service and shows its progress. OnDialogOpened takes the terminal nodes from the
 * "terms" parameter. SelectFile sets FilePath. Submit reads the whole file into memory and awaits
 * the upload call. Each status reply goes to UpdateStatusHandler, which updates the progress
 * fields and, on the final reply, closes the dialog with OK.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Services.Dialogs;
using DrareVik.Client.Core;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.GRPC;
using DrareVik.Client.Core.Utils;
using DrareVik.Protobuf;
using System;
using System.Windows;
using Microsoft.Win32;
using System.IO;
using System.Linq;

namespace DrareVik.Client.Controls.ViewModels
{
    public partial class UpDateTermDialogViewModel : ObservableObject, IDialogAware
    {
        /// <summary>
        /// Set only by OnDialogOpened; Submit dereferences it without a null check.
        /// </summary>
        [ObservableProperty]
        private GroupOrTermTreeNode[] termInfos;
        [ObservableProperty]
        private string filePath;
        /// <summary>
        /// Starts at 100 so the percentage never divides by zero before the first reply; later
        /// replaced by each non-final reply's Total.
        /// </summary>
        [ObservableProperty]
        private float fileLen = 100;
        [ObservableProperty]
        private float position = 0;

        [ObservableProperty]
        private string progressTag;

        /// <summary>
        /// Plain field, not observable, so it does not disable the bound command; only Submit and
        /// UpdateStatusHandler touch it.
        /// </summary>
        private bool loading;

        public UpDateTermDialogViewModel()
        {
        }

        [RelayCommand]
        private void SelectFile()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "选择文件";
            dialog.Multiselect = false;
            dialog.Filter = "BIN|*.bin|All|*.*";
            dialog.FilterIndex = 1;
            dialog.RestoreDirectory = true;
            // ShowDialog returns a nullable bool, so both cancel (false) and null leave FilePath
            // unchanged.
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            FilePath = dialog.FileName;
        }

        [RelayCommand]
        private async void Submit()
        {
            // Guards against a second upload while one is running; loading is cleared on each
            // early return, by the final IsEnd reply, and when the call ends without one.
            if (loading) return;
            loading = true;
            if (string.IsNullOrWhiteSpace(FilePath))
            {
                ConfirmDialog.Confirm("请选择文件.");
                loading = false;
                return;
            }
            // The buffer is sized from stream.Length and filled by one Read; only a read of zero
            // bytes, such as from an empty file, is rejected.
            Stream stream = File.OpenRead(FilePath);
            byte[] data = new byte[stream.Length];
            int len = stream.Read(data);
            if (len <= 0)
            {
                ConfirmDialog.Confirm("读取失败.");
                stream.Close();
                loading = false;
                return;
            }
            try
            {
                // Sends each node's TermInfo with the file length as the total; any exception is
                // swallowed here and reported by the loading check below.
                await ServiceLocator.GetService<ITermGRPC>().UpDateSoftwave(data, TermInfos.Select(t => t.TermInfo).ToList(), stream.Length, UpdateStatusHandler);
            }
            catch { }
            stream.Close();
            // No IsEnd reply came (the call failed or its stream broke off): told, and Submit may
            // be pressed again.
            if (loading)
            {
                loading = false;
                ConfirmDialog.Confirm("升级失败.");
            }
        }

        private void UpdateStatusHandler(UpdateSoftwaveReply obj)
        {
            if (obj.IsEnd)
            {
                // Forces the tag to 100% on the final reply, for example 2048/2048 after a last
                // Total of 2048.
                Position = FileLen;
                this.RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
                // Cleared here so that, once the awaited call returns, Submit sees false and shows
                // no failure message.
                loading = false;
            }
            else
            {
                Position = obj.Current;
                FileLen = obj.Total;
            }
            // Example: Current 512 and Total 2048 give (int)(0.25 * 100) = 25%.
            ProgressTag = $"{(int)(Position / FileLen * 100)}%";
        }

        public event Action<IDialogResult> RequestClose;

        // 弹框标题
        public string Title => Application.Current.FindResource("TremUpdateTx").ToString() ?? "";

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // A missing, mistyped or empty "terms" parameter closes the dialog at once with No.
            if (parameters.TryGetValue<GroupOrTermTreeNode[]>("terms", out var infos) && infos.Length > 0)
            {
                TermInfos = infos;
            }
            else
            {
                this.RequestClose?.Invoke(new DialogResult(ButtonResult.No));
            }
        }
    }
}
