/*
 * Represents a media library received from the server, wrapping a MediaLibInfo and one
 * MediaDataNode per media entry. Deletion goes straight to the media gRPC service, while edit
 * requests are published on the event aggregator for another view to handle. Every play path (the
 * library's Play and DoubleClick commands, and a single media's Play) ends in StartNewPlayTask.
 * That method reads playback settings, builds targets and priority from the checked tree nodes in
 * MemoryDataService, and publishes a PlayMediaEvent.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Events;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.Events;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace DrareVik.Client.Core.BindableObject
{
    public partial class MediaLibNodeRemote : ObservableObject
    {
        private readonly MemoryDataService memoryDataService;
        private IMediaGRPC mediaGRPC;
        private IEventAggregator eventAggregator;
        private ISysConfGRPC configGRPC;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Name))]
        [NotifyPropertyChangedFor(nameof(Id))]
        private MediaLibInfo mediaLibInfo;

        [ObservableProperty]
        private bool showFiles;

        [ObservableProperty]
        private ObservableCollection<MediaDataNode> medias;

        [ObservableProperty]
        private MediaDataNode selectedFile;

        [ObservableProperty]
        private int selectedFileIndex;



        public MediaLibNodeRemote(MediaLibInfo mediaLibInfo)
        {
            // Backing fields are set directly, so no change notifications fire during
            // construction. Each child's Play is routed to PlayMediaDelegate, which makes that
            // child the selection before starting playback.
            this.medias = new ObservableCollection<MediaDataNode>();
            this.mediaLibInfo = mediaLibInfo;
            foreach (MediaLibMediaDto item in MediaLibInfo.MediaList)
            {
                MediaDataNode media = new MediaDataNode(item);
                media.PlayMediaDelegate += PlayMediaDelegate;

                Medias.Add(media);
            }
            memoryDataService = ServiceLocator.GetService<MemoryDataService>();
            mediaGRPC = ServiceLocator.GetService<IMediaGRPC>();
            eventAggregator = ServiceLocator.GetService<IEventAggregator>();
            configGRPC = ServiceLocator.GetService<ISysConfGRPC>();
        }

        public string Name => MediaLibInfo.Name;

        public int Id => MediaLibInfo.Id;

        [RelayCommand]
        private async void Delete()
        {
            // The library with Id 1 is refused with a notice and never sent to the server.
            if (Id == 1)
            {
                ConfirmDialog.Confirm($"{Application.Current.FindResource("DefaultMediaLibraryTip") as string}{" "}{MediaLibInfo?.Name}{" "}{Application.Current.FindResource("CannotDeleteTip") as string}");
                return;
            }
            bool? confirmed = ConfirmDialog.Confirm(Application.Current.FindResource("SureDeleteMediaTip") as string + MediaLibInfo?.Name);
            if (confirmed == true)
            {
                // MediaChangeEvent is published only after the delete call completes, so a failure
                // in that call skips the publish.
                await mediaGRPC.DeleteMediaLib(MediaLibInfo);
                eventAggregator.GetEvent<MediaChangeEvent>().Publish();
            }
        }

        [RelayCommand]
        private void Edit()
        {
            if (MediaLibInfo != null)
                eventAggregator.GetEvent<EditMediaLibEvent>().Publish(MediaLibInfo);
        }

        [RelayCommand]
        private void EditMedia()
        {
            if (MediaLibInfo != null)
                eventAggregator.GetEvent<EditMediaLibListEvent>().Publish(MediaLibInfo);
        }


        [RelayCommand]
        private void Play()
        {
            // An empty library is refused here because StartNewPlayTask falls back to Medias[0],
            // which would throw on an empty list.
            if (Medias.Count == 0)
            {
                ConfirmDialog.Confirm(Application.Current.FindResource("EmptyMediaList")?.ToString());
                return;
            }
            StartNewPlayTask();
        }

        [RelayCommand]
        private void DoubleClick()
        {
            if (Medias.Count == 0)
            {
                ConfirmDialog.Confirm(Application.Current.FindResource("EmptyMediaList").ToString());
                return;
            }
            StartNewPlayTask();
        }


        private void PlayMediaDelegate(MediaDataNode mediaNode)
        {
            SelectedFile = mediaNode;
            StartNewPlayTask();
        }

        private async void StartNewPlayTask()
        {
            // Wave format and play mode are fetched first, so these calls are made even when
            // CreateRemoteTaskInfo later returns null and nothing is published.
            WaveFormatInfo waveFormat = await configGRPC.GetWaveFormat();
            PlayMode playMode = await configGRPC.GetPlayMode();
            if (SelectedFile == null)
            {
                SelectedFile = Medias[0];
            }

            bool usePCM = false;

            // UsePCM stays false when the setting has no rows; otherwise bool.Parse reads the
            // first row, accepting "true" or "false" in any casing and throwing on other text.
            var configs = await configGRPC.GetSysConfigs("UsePCM");
            if (configs?.Count > 0)
            {
                usePCM = bool.Parse(configs[0].Value);
            }

            // Index is the DTO's own Index value, not the node's position in Medias.
            RemoteTaskRequest request = new RemoteTaskRequest()
            {
                Command = PlayControlCommand.Start,
                PlayRequestInfo = new PlayRequestInfo() { UsePCM = usePCM, PlayMode = playMode, Index = SelectedFile.Index, WaveFormat = waveFormat }
            };
            RemoteTaskInfo remoteTaskInfo = await CreateRemoteTaskInfo();
            if (remoteTaskInfo == null)
                return;
            request.RemoteTaskInfo = remoteTaskInfo;
            eventAggregator.GetEvent<PlayMediaEvent>().Publish(request);

        }

        private async Task<RemoteTaskInfo> CreateRemoteTaskInfo()
        {
            RemoteTaskInfo remoteTaskInfo = new RemoteTaskInfo()
            {
                TaskType = TaskType.RealTime,
            };

            if (MediaLibInfo == null) return null;

            // The whole library's media go into the task in MediaList order; the selected item
            // travels only as the Index in PlayRequestInfo.
            remoteTaskInfo.MediaDatas.AddRange(MediaLibInfo.MediaList.Select(m => m.Media));

            string configName = ConfigName.PriorityRealTimePlaybackToAll;
            // Group mode is tested before term mode, so if both flags are set the task targets
            // groups. Either mode with no checked nodes shows a notice and returns null. With
            // neither flag set, the task targets all.
            if (memoryDataService.IsGroup)
            {
                if (memoryDataService.CheckedTreeNodes.Count <= 0)
                {
                    ConfirmDialog.Confirm(Application.Current.FindResource("SelectAGroup").ToString());
                    return null;
                }
                remoteTaskInfo.Groups.AddRange(memoryDataService.CheckedTreeNodes.Select(n => n.GroupData));
                configName = ConfigName.PriorityRealTimePlaybackToGroup;
                remoteTaskInfo.TargetType = TargetType.Group;
            }
            else if (memoryDataService.IsTerm)
            {
                if (memoryDataService.CheckedTreeNodes.Count <= 0)
                {
                    ConfirmDialog.Confirm(Application.Current.FindResource("SelectATerm").ToString());
                    return null;
                }
                remoteTaskInfo.Terms.AddRange(memoryDataService.CheckedTreeNodes.Select(t => t.TermInfo));
                configName = ConfigName.PriorityRealTimePlaybackToSelectedTerm;
                remoteTaskInfo.TargetType = TargetType.Term;
            }
            else
            {
                remoteTaskInfo.TargetType = TargetType.All;
            }
            // Priority comes from the setting that matches the target and defaults to 0 when that
            // setting is absent; int.Parse throws on non-numeric text. For example, group mode
            // with a stored value of "5" gives Priority 5.
            var configs = await configGRPC.GetSysConfigs(configName);
            if (configs == null || configs.Count == 0)
            {
                remoteTaskInfo.Priority = 0;
            }
            else
            {
                remoteTaskInfo.Priority = int.Parse(configs[0].Value);
            }
            // Unchecks the nodes once their data has been copied. The index is stepped back on
            // each pass, so the loop keeps reading position 0 and ends only when CheckedTreeNodes
            // is empty.
            for (int i = 0; i < memoryDataService.CheckedTreeNodes.Count; i++)
            {
                memoryDataService.CheckedTreeNodes[i].IsChecked = false;
                i--;
            }
            return remoteTaskInfo;
        }
    }
}
