/*
 * Lists text tasks fetched over gRPC as TextTaskNode items and handles their edit, delete and play
 * requests. Each loaded node gets TextTaskHandler as its delegate, so a node's command comes back
 * here with its task and a command string. Edit and create open the CreateTextTaskPage dialog and
 * reload the list on OK. Delete asks for confirmation, calls the service and reloads on success.
 * Play reads the PCM and wave format settings, builds the target info from the shared selection
 * state and publishes a start request as a PlayMediaEvent.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Google.Protobuf.Collections;
using Prism.Events;
using Prism.Services.Dialogs;
using DrareVik.Client.Core;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Events;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using System.Collections.ObjectModel;
using System.Windows;

namespace DrareVik.Client.Module.RealTime.ViewModels;

internal partial class TextTaskPageViewModel : ObservableObject
{
    private readonly IMediaGRPC mediaGRPC;
    private readonly IDialogService dialogService;
    private readonly MemoryDataService memoryDataService;
    private readonly ISysConfGRPC configGRPC;
    private readonly IEventAggregator eventAggregator;

    [ObservableProperty]
    private ObservableCollection<TextTaskNode> textTasks;

    public TextTaskPageViewModel(IMediaGRPC mediaGRPC,
        IDialogService dialogService,
        MemoryDataService memoryDataService,
        ISysConfGRPC configGRPC,
        IEventAggregator eventAggregator
        )
    {
        this.mediaGRPC = mediaGRPC;
        this.dialogService = dialogService;
        this.memoryDataService = memoryDataService;
        this.configGRPC = configGRPC;
        this.eventAggregator = eventAggregator;
        textTasks = new();

        // The load is not awaited, so the list fills in later, when the reply arrives.
        LoadTexts();
    }

    private async void LoadTexts()
    {
        var reply = await mediaGRPC.TextControlAsync(new TextRequest { Request = "get" });
        // Clearing first makes a reload after edit, delete or create replace the list instead of
        // appending to it.
        TextTasks.Clear();
        foreach (var text in reply.TextTasks)
        {
            var node = new TextTaskNode(text);
            node.TextTaskDelegate += TextTaskHandler;
            TextTasks.Add(node);
        }
    }

    /// <summary>
    /// The command strings must match exactly what TextTaskNode sends. Any other string does
    /// nothing.
    /// </summary>
    private async void TextTaskHandler(TextTask text, string command)
    {

        if (command == "edit")
        {
            dialogService?.ShowDialog("CreateTextTaskPage", new DialogParameters
            {
                { "TextTask",text }
            }, result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    LoadTexts();
                }
            });
        }
        if (command == "delete")
        {
            // Only an explicit true from the confirm dialog goes on; false or null leaves the task
            // untouched.
            if (ConfirmDialog.Confirm(Application.Current.FindResource("DelTaskTx").ToString()) != true) return;

            var reply = await mediaGRPC.TextControlAsync(new TextRequest { Request = "delete", TextTask = text });

            // On failure the server's message is shown and the current list is kept as it is.
            if (!reply.IsSuccess)
            {
                ConfirmDialog.Confirm(reply.Message);
                return;
            }

            LoadTexts();
        }

        if (command == "play")
        {
            // A task with no media has nothing to play, so it returns without any message.
            if (text?.TextMedia?.Media == null)
            {
                return;
            }
            // The settings are read after the first await, where the caller's catch no longer
            // reaches: a value that does not parse is caught here and shown as the caller shows it.
            try
            {
                bool usePCM = false;

                var configs = await configGRPC.GetSysConfigs("UsePCM");
                if (configs?.Count > 0)
                {
                    // For example, a stored "true" turns PCM on, and a missing setting leaves it
                    // false.
                    usePCM = bool.Parse(configs[0].Value);
                }

                var waveFormat = await configGRPC.GetWaveFormat();
                var request = new RemoteTaskRequest
                {
                    Command = PlayControlCommand.Start,
                    PlayRequestInfo = new PlayRequestInfo
                    {
                        UsePCM = usePCM,
                        PlayMode = PlayMode.InOrder,
                        Index = 0,
                        WaveFormat = waveFormat
                    }
                };
                // A null result means nothing was selected for the current mode. A dialog has
                // already been shown, so no request is published.
                var remoteTaskInfo = await CreateRemoteTaskInfo(text.TextMedia.Media);
                if (remoteTaskInfo == null)
                {
                    return;
                }
                request.RemoteTaskInfo = remoteTaskInfo;
                eventAggregator.GetEvent<PlayMediaEvent>().Publish(request);
            }
            catch
            {
                ConfirmDialog.Confirm("未知错误，请尝试从新编辑文本。");
            }
        }
    }


    /// <summary>
    /// Builds a real-time task for the given media and chooses targets from the shared selection.
    /// Group mode sends the checked groups, term mode sends the checked terms, and otherwise the
    /// task goes to all. Each mode reads its own priority setting. Returns null when group or term
    /// mode has no checked nodes.
    /// </summary>
    private async Task<RemoteTaskInfo?> CreateRemoteTaskInfo(params MediaData[] medias)
    {
        var remoteTaskInfo = new RemoteTaskInfo
        {
            TaskType = TaskType.RealTime,
        };
        remoteTaskInfo.MediaDatas.AddRange(medias);
        string configName = ConfigName.PriorityRealTimePlaybackToAll;
        // Group mode is tested first, so if both flags are set, the groups win.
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
        // The key depends on the mode. For example, in term mode it is
        // PriorityRealTimePlaybackToSelectedTerm. With no setting the priority is 0, and a stored
        // "3" gives priority 3.
        var configs = await configGRPC.GetSysConfigs(configName);
        if (configs == null || configs.Count == 0)
        {
            remoteTaskInfo.Priority = 0;
        }
        else
        {
            remoteTaskInfo.Priority = int.Parse(configs[0].Value);
        }
        for (int i = 0; i < memoryDataService.CheckedTreeNodes.Count; i++)
        {
            memoryDataService.CheckedTreeNodes[i].IsChecked = false;
            i--;
        }

        return remoteTaskInfo;

    }


    [RelayCommand]
    private void Loaded()
    {
    }

    [RelayCommand]
    private void Create()
    {
        // This is the same dialog as edit, but it gets no TextTask parameter, so it starts empty.
        dialogService.ShowDialog("CreateTextTaskPage", (result) =>
        {
            if (result.Result == ButtonResult.OK)
            {
                LoadTexts();
            }
        });
    }
}
