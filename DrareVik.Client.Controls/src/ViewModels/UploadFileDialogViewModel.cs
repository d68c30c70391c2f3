/*
 * Lets the user pick audio files, converts any non-.mp3 file to MP3, gathers shell metadata and an
 * MD5 hash for each, and lists them in Medias. Submitting stamps every listed item with the
 * selected media library's Id and hands a copy of the list to the "UploadProgress" dialog. When
 * that dialog returns OK, UploadResultHandler adds any new media ids to the library's media list,
 * saves it over gRPC and closes this dialog. The library list is loaded when the dialog opens and
 * reloaded on each MediaChangeEvent until the dialog closes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using NAudio.Wave;
using Prism.Events;
using Prism.Services.Dialogs;
using DrareVik.Audio;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Events;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using DrareVik.Server.Core.Utils;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;

namespace DrareVik.Client.Controls.ViewModels
{
    public partial class UploadFileDialogViewModel : ObservableObject, IDialogAware
    {
        public event Action<IDialogResult>? RequestClose;

        public string Title => Application.Current.FindResource("UploadFileTx").ToString() ?? "";

        #region prop

        /// <summary>
        /// Replacing the collection re-checks SubmitCommand, but adding or removing items does not,
        /// so Delete and AddFile call NotifyCanExecuteChanged themselves.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
        private ObservableCollection<MediaData> medias;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
        [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
        private MediaData selectedItem;

        [ObservableProperty]
        private Visibility progressBarVisibility = Visibility.Collapsed;

        [ObservableProperty]
        public bool confirmBtnEnable;

        [ObservableProperty]
        private int uploadFileCount;

        /// <summary>
        /// Goes up once for each file that reaches Medias; duplicates and unreadable files are
        /// skipped before it, so 5 picked files with 1 duplicate end up adding 4.
        /// </summary>
        [ObservableProperty]
        private int prepareFileCount = 0;

        /// <summary>
        /// Submit copies this library's Id onto every media item, and UploadResultHandler adds the
        /// uploaded ids to its media list.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
        private MediaLibNodeRemote selectedMediaLib;

        [ObservableProperty]
        private ObservableCollection<MediaLibNodeRemote> mediaLibs;
        #endregion

        private readonly IMediaGRPC mediaGRPC;
        public UploadFileDialogViewModel(IMediaGRPC mediaGRPC)
        {
            this.mediaGRPC = mediaGRPC;
            mediaLibs = new ObservableCollection<MediaLibNodeRemote>();

            medias = new ObservableCollection<MediaData> ();

        }

        private bool ReadyToDelete()
        {
            return SelectedItem != null;
        }
        [RelayCommand(CanExecute = nameof(ReadyToDelete))]
        private void Delete(IList mediaDatas)
        {
            List<MediaData> selectedMedias = new List<MediaData>();
            foreach (var mediaData in mediaDatas)
            {
                if (mediaData is MediaData md)
                {
                    selectedMedias.Add(md);
                }
            }

            foreach (var mediaData in selectedMedias)
            {
                Medias.Remove(mediaData);
            }
            SubmitCommand.NotifyCanExecuteChanged();
        }
        [RelayCommand]
        private async Task AddFile()
        { 
            // A cancelled file picker returns an empty list, so nothing runs.
            if(!(SelectUpLoadFiles() is List<string> filePaths) || filePaths.Count == 0) return;
            // The file work runs on the thread pool, and each change to Medias goes through the
            // Dispatcher.
            await Task.Run(() =>
            {
                ProgressBarVisibility = Visibility.Visible;
                ConfirmBtnEnable = false;
                UploadFileCount = filePaths.Count;
                foreach (string item in filePaths)
                {
                    try
                    {
                        // A path that is already listed is skipped, so picking the same file twice
                        // adds it only once.
                        if (Medias.Any(m => m.FilePath == item))
                        {
                            continue;
                        }
                        FileInfo file = new FileInfo(item);
                        // A file that cannot be opened as audio throws here, and the outer catch
                        // skips it without stopping the loop.
                        AudioFileReader reader = new AudioFileReader(item);
                        if (!reader.CanRead)
                        {
                            continue;
                        }

                        string mp3path = item;
                        // The extension check is case-sensitive, so ".MP3" is converted too. The
                        // MP3 takes the source's base name as a relative path, so C:\a\song.wav
                        // becomes song.mp3 under the current working directory.
                        if (!file.Extension.Equals(".mp3"))
                        {
                            string tempMpath = Path.GetFileNameWithoutExtension(item) + ".mp3";
                            MediaConverter.MediaToMp3(reader, tempMpath);
                            mp3path = tempMpath;
                            // From here on, the name, path, hash and metadata all describe the
                            // converted MP3, not the original file.
                            file = new FileInfo(tempMpath);
                        }

                        MediaData mediaData = new MediaData()
                        {
                            MediaName = file.Name,
                            FilePath = file.FullName,
                        };
                        // The hash is computed on the worker thread and only assigned inside the
                        // Dispatcher call.
                        string? MD5 = MD5AlgorithmUtil.GetMD5HashCodeFromFile(file.FullName);
                        try
                        {
                            // The metadata lookup runs on the UI thread. If it throws, the item is
                            // still added, but with only its name and path, because MD5 is set in
                            // the same block.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                var infos = Shell32LibHandler.GetFileInfo(file.FullName);
                                mediaData.Type = infos[2];
                                mediaData.Artist = infos[3];
                                mediaData.Size = infos[4];
                                mediaData.Time = infos[5];
                                mediaData.CreateTime = infos[6];
                                mediaData.EditTime = infos[7];
                                mediaData.MD5 = MD5;
                            });
                        }
                        catch
                        {

                        }
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            Medias.Add(mediaData);
                        });
                        PrepareFileCount++;
                        reader.Dispose();
                    }
                    catch
                    {

                    }
                }
                // These two reset the UI state that was set at the start of the loop.
                ConfirmBtnEnable= true;
                ProgressBarVisibility = Visibility.Collapsed;
            });
            // Runs after all files are processed, so Submit sees the final item count.
            SubmitCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Returns an empty list, never null, when the picker is cancelled. FilterIndex 1 selects
        /// the first (MP3) filter.
        /// </summary>
        public static IEnumerable<string> SelectUpLoadFiles()
        {
            var openFileDlg = new OpenFileDialog();
            openFileDlg.Title = "选择文件";
            openFileDlg.Multiselect = true;
            openFileDlg.Filter = "MP3|*.mp3|WAV|*.wav|AIFF|*.aiff|WMA|*.wma|TEXT|*.txt|All|*.*";
            openFileDlg.FilterIndex = 1;
            openFileDlg.RestoreDirectory = true;
            List<string> strings = new List<string>();
            if (openFileDlg.ShowDialog() != true) return strings;
            foreach(var filePath in openFileDlg.FileNames)
                strings.Add(filePath);
            return strings;
        }

        private bool ReadyToSubmit()
        {
            return SelectedMediaLib != null && Medias != null && Medias.Count > 0;
        }
        [RelayCommand(CanExecute = nameof(ReadyToSubmit))]
        private void Submit()
        {
            foreach(var media in Medias)
            {
                media.MediaLibId= SelectedMediaLib.Id;
            }
            var param = new DialogParameters() { { "MediaDatas", Medias.ToList() } };
            // Results come back through UploadResultHandler, which is where this dialog closes.
            ServiceLocator.GetService<IDialogService>().ShowDialog("UploadProgress", param, UploadResultHandler);
        }
        /// <summary>
        /// Only an OK result that carries a "MediaDatas" list updates the library. Any other result
        /// closes this dialog with ButtonResult.No.
        /// </summary>
        private async void UploadResultHandler(IDialogResult result)
        {
            if(result.Result == ButtonResult.OK&&result.Parameters.TryGetValue<List<MediaData>>("MediaDatas",out var mediaDatas))
            {
                for(int i=0; i < mediaDatas.Count; i++)
                {
                    // Ids already in the library are skipped. A new one is appended with Index
                    // equal to the current count, so a library with 3 entries gets two new items
                    // at 3 and 4.
                    MediaLibMediaDto? media = SelectedMediaLib.MediaLibInfo.MediaList.FirstOrDefault(m => m.MediaId == mediaDatas[i].Id);
                    if(media == null)
                    {
                        media = new MediaLibMediaDto()
                        {
                            Index = SelectedMediaLib.MediaLibInfo.MediaList.Count(),
                            MediaLibId = SelectedMediaLib.Id,
                            MediaId = mediaDatas[i].Id,
                        };
                        SelectedMediaLib.MediaLibInfo.MediaList.Add(media);
                    }
                }
                var mediaGRPC = ServiceLocator.GetService<IMediaGRPC>();
                // The whole edited MediaLibInfo is sent in one call, and the dialog closes only
                // after this await finishes.
                await mediaGRPC.EditMediaList(SelectedMediaLib.MediaLibInfo);

                RequestClose?.Invoke(new DialogResult(ButtonResult.OK, new DialogParameters() { { "Medias", mediaDatas } }));
            }
            else
            {
                RequestClose?.Invoke(new DialogResult(ButtonResult.No));
            }
        }
        [RelayCommand]
        private void CreateMediaLib()
        {
            var eventAggregator = ServiceLocator.GetService<IEventAggregator>();
            // Publishes EditMediaLibEvent with a null payload. Handling it is left to the event's
            // subscribers.
            eventAggregator.GetEvent<EditMediaLibEvent>()
                .Publish(null);
        }

        [RelayCommand]
        private void Loaded()
        {

        }

        private async void LoadMedia()
        {
            // The list is cleared before the await, so a null result leaves it empty.
            MediaLibs.Clear();
            var libs = await mediaGRPC.AllMediaLibs();
            if (libs == null) return;
            foreach (var lib in libs)
            {
                MediaLibs.Add(new MediaLibNodeRemote(lib));
            }
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
            var eventAggregator = ServiceLocator.GetService<IEventAggregator>();
            // Unsubscribes the same LoadMedia method group that OnDialogOpened subscribed, so
            // closing the dialog ends the reloads.
            eventAggregator.GetEvent<MediaChangeEvent>().Unsubscribe(LoadMedia);
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // Fills the library list at once. The subscription then reloads it on each later
            // MediaChangeEvent.
            LoadMedia();
            var eventAggregator = ServiceLocator.GetService<IEventAggregator>();
            eventAggregator.GetEvent<MediaChangeEvent>().Subscribe(LoadMedia);

        }

    }
}
