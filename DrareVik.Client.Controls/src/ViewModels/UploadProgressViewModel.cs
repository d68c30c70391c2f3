/*
 * Runs an upload of the media items passed in when the dialog opens and reports its progress as it
 * goes. OnDialogOpened subscribes to the transfer service's progress event, awaits the upload with
 * a token from a new CancellationTokenSource, then unsubscribes and closes the dialog with the
 * reply's Tag under "MediaDatas". The Cancel command signals that same token, and the progress
 * handler copies each report into the bound size, progress and notice properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Services.Dialogs;
using DrareVik.Protobuf;
using System;
using System.Collections.Generic;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using System.Threading;
using MessageBox = System.Windows.Forms.MessageBox;
using System.Windows;

namespace DrareVik.Client.Controls.ViewModels
{
    public partial class UploadProgressViewModel : ObservableObject, IDialogAware
    {
        [ObservableProperty]
        public string title;

        [ObservableProperty]
        private long uploadProgress = 0;

        /// <summary>
        /// Set in OnDialogOpened just before the upload starts; it is the source that the Cancel
        /// command signals.
        /// </summary>
        private CancellationTokenSource cts;

        [ObservableProperty]
        private long uploadingFileSize;

        [ObservableProperty]
        private string uploadNotis;

        public List<MediaData> MediaDatas;

        public UploadProgressViewModel()
        {
        }

        private Window dialog;
        public event Action<IDialogResult> RequestClose;
        public bool CanCloseDialog()
        {
            return true;
        }
        public void OnDialogClosed()
        {

        }

        public async void OnDialogOpened(IDialogParameters parameters)
        {
            Title = Application.Current.FindResource("UploadTitleTx").ToString();

            // Without the "MediaDatas" list there is nothing to send, so the dialog closes as
            // Cancel and no upload is started.
            var found = parameters.TryGetValue("MediaDatas", out List<MediaData> mediaDatas);
            if (!found)
            {
                RequestClose.Invoke(new DialogResult(ButtonResult.Cancel));
                return;

            }
            MediaDatas = mediaDatas;

            var fileTransfer = ServiceLocator.GetService<IFileTransferGrpc>();

            fileTransfer.ProgressEvent += FileTransfer_ProgressEvent;
            cts = new CancellationTokenSource();
            var res = await fileTransfer.FileUpload(MediaDatas, "123", null, cts.Token);

            // Unsubscribing after the await keeps the service from calling this handler once the
            // dialog has been asked to close.
            fileTransfer.ProgressEvent -= FileTransfer_ProgressEvent;
            RequestClose.Invoke(new DialogResult(ButtonResult.OK, new DialogParameters
            {
                { "MediaDatas",res.Tag}
            }));
        }

        [RelayCommand]
        private void Cancel()
        {
            cts.Cancel();
        }

        private void FileTransfer_ProgressEvent(ProgressArgs args)
        {
            UploadingFileSize = args.fileSzie;
            UploadProgress = args.progress;
            if (args.files > 0)
                UploadNotis = $"{args.files}{Application.Current.FindResource("WaitUploadTx")}";
            else
                UploadNotis = $"{args.files}{Application.Current.FindResource("WaitUploadTx")}";
        }
    }
}
