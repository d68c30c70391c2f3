/*
 * Wraps one MediaLibMediaDto for binding, exposing its media fields as read-only properties and a
 * tooltip list built from localized resource labels. Play does no playing itself. It hands the
 * node to PlayMediaDelegate, which the owning library node assigns. Delete and rename go out
 * through the event aggregator and the media gRPC service. Both services are resolved from
 * ServiceLocator in the constructor, so they must be registered before any node is built.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Events;
using System;
using System.Collections.Generic;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using System.Windows;
using DrareVik.Client.Core.Events;
using Prism.Services.Dialogs;
using DrareVik.Client.Core.BaseControl;

namespace DrareVik.Client.Core.BindableObject
{
    public partial class MediaDataNode : ObservableObject
    {
        private readonly IEventAggregator eventAggregator;

        private readonly IMediaGRPC mediaGrpc;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(MediaName))]
        private MediaLibMediaDto mediaListItem;

        /// <summary>
        /// Assigned by the owner; Play passes this node to it and does nothing while it is null.
        /// </summary>
        public Action<MediaDataNode> PlayMediaDelegate;


        public MediaDataNode(MediaLibMediaDto MediaData)
        {
            this.eventAggregator = ServiceLocator.GetService<IEventAggregator>();
            mediaGrpc = ServiceLocator.GetService<IMediaGRPC>();
            MediaListItem = MediaData;
        }

        public bool ReadError { get; set; }

        public string MediaName => MediaListItem.Media.MediaName;

        public string FilePath => MediaListItem.Media.FilePath;

        public string Type => MediaListItem.Media.Type;

        public string Artist => MediaListItem.Media.Artist;
        public string Size => MediaListItem.Media.Size;

        public string Time => MediaListItem.Media.Time;

        public string CreateTime => MediaListItem.Media.CreateTime;

        public string EditTime => MediaListItem.Media.EditTime;

        public int MediaLibId => MediaListItem.MediaLibId;

        public int Index => MediaListItem.Index;

        public int Id => MediaListItem.Media.Id;

        public List<string> MediaInfo
        {
            get
            {
                // Built fresh on every read. The file name line is always present, and each other
                // line is added only when its value is non-empty, so a media with only a name
                // yields a one-entry list. FindResource throws if a label key is missing from the
                // application resources.
                List<string> tooltip = new List<string>();
                tooltip.Add(Application.Current.FindResource("StatusFileName2Tx") + MediaName);
                if (!string.IsNullOrEmpty(Size)) tooltip.Add(Application.Current.FindResource("FileSize2Tx") + Size);
                if (!string.IsNullOrEmpty(Time)) tooltip.Add(Application.Current.FindResource("PlayTimeTx") + Time);
                if (!string.IsNullOrEmpty(Type)) tooltip.Add(Application.Current.FindResource("FileType2Tx") + Type);
                if (!string.IsNullOrEmpty(CreateTime)) tooltip.Add(Application.Current.FindResource("CreateTimeTx") + CreateTime);
                if (!string.IsNullOrEmpty(EditTime)) tooltip.Add(Application.Current.FindResource("UpdateTimeTx") + EditTime);
               
                return tooltip;
            }
        }

        [RelayCommand]
        private void Play()
        {
            PlayMediaDelegate?.Invoke(this);
        }

        [RelayCommand]
        private void Delete()
        {
            // Media tagged "text" are not deleted from here: a notice is shown and no event is
            // published.
            if (MediaListItem?.Media?.Tag == "text")
            {
                ConfirmDialog.Confirm("语音合成的文件请到语音合成页面删除。");
                return;
            }
            bool? confirmed = ConfirmDialog.Confirm(Application.Current.FindResource("DeleteMediaTx") as string + MediaName + "?");
            // ConfirmDialog returns a nullable bool, so only an explicit true proceeds; the
            // removal itself is left to whichever subscriber handles EditMediaEvent with the
            // "delete" action.
            if (confirmed == true)
            {
                EditMediaEvenArgs deleteMediaEvent = new EditMediaEvenArgs("delete", new MediaLibMediaDto[] { MediaListItem });
                eventAggregator.GetEvent<EditMediaEvent>().Publish(deleteMediaEvent);
            }
        }
        [RelayCommand]
        private void Edit()
        {
            IDialogService dialogService = ServiceLocator.GetService<IDialogService>();
            DialogParameters param = new DialogParameters();
            param.Add("MediaName", MediaListItem.Media.MediaName);
            // The callback is async and acts only on OK with a name different from the current
            // one. The new name is written into the existing Media object before EditMedia is
            // awaited, and MediaChangeEvent is published only after that call completes.
            dialogService.ShowDialog("EditMediaDialog", param, async result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    string mediaName = result.Parameters.GetValue<string>("MediaName");
                    if (MediaListItem.Media.MediaName != mediaName)
                    {
                        MediaListItem.Media.MediaName = mediaName;
                        await mediaGrpc.EditMedia(MediaListItem.Media);
                        eventAggregator.GetEvent<MediaChangeEvent>().Publish();
                    }


                }
            });
        }
    }
}
