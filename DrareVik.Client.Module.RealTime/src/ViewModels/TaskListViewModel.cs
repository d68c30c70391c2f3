/*
 * Keeps a live list of remote play tasks for a real-time view, fed by a gRPC control stream and by
 * application events. The constructor subscribes to target-type and play-media events and opens
 * the stream. Each stream reply adds, updates or removes nodes in RemotePlayTaskNodes by task id,
 * and user actions send control requests back through the same gRPC service. Three filtered
 * properties split the nodes by target type. Because the collection is changed in place, CallView
 * must run after changes so bindings read them again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Events;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Events;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using System.Collections.ObjectModel;
using DrareVik.Server.Core.Utils;
using System.Windows;

namespace DrareVik.Client.Module.RealTime.ViewModels;
internal partial class TaskListViewModel : ObservableObject
{
    /// <summary>
    /// RemotePlayTaskNode
    /// </summary>
    [ObservableProperty]
    private PlayTaskNodeRemote? selectedPlayTaskNode;

    /// <summary>
    /// Resolved from the service locator rather than injected, so it may be null; each use goes
    /// through a null-conditional call or check.
    /// </summary>
    private readonly IRealTimeGRPC? realTimeGRPC;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AllPlayTask))]
    [NotifyPropertyChangedFor(nameof(GroupPlayTask))]
    [NotifyPropertyChangedFor(nameof(TermPlayTask))]
    private ObservableCollection<PlayTaskNodeRemote> remotePlayTaskNodes;
    /// <summary>
    /// Tracks the current control stream; while it exists and is not cancelled,
    /// StartUpdateRemotePlayInfo does nothing.
    /// </summary>
    private CancellationTokenSource RemoteCts;
    private readonly MemoryDataService dataService;

    /// <summary>
    /// These filters are recomputed on each read. Adding or removing items raises no change
    /// notification for them, so CallView raises them by hand.
    /// </summary>
    public IEnumerable<PlayTaskNodeRemote> AllPlayTask => RemotePlayTaskNodes.Where(n => n.TargetType == TargetType.All);

    public IEnumerable<PlayTaskNodeRemote> GroupPlayTask => RemotePlayTaskNodes.Where(n => n.TargetType == TargetType.Group);

    public IEnumerable<PlayTaskNodeRemote> TermPlayTask => RemotePlayTaskNodes.Where(n => n.TargetType == TargetType.Term);

    public TaskListViewModel(IEventAggregator eventAggregator, MemoryDataService dataService)
    {
        eventAggregator.GetEvent<TargetTypeChangeEvent>().Subscribe(TargetTypeChangeHandler);
        eventAggregator.GetEvent<PlayMediaEvent>().Subscribe(PlayMediaHandler);
        realTimeGRPC = ServiceLocator.GetService<IRealTimeGRPC>();


        remotePlayTaskNodes = new ObservableCollection<PlayTaskNodeRemote>();
        StartUpdateRemotePlayInfo();
        this.dataService = dataService;
    }

    [ObservableProperty]
    private bool allIsChecked = true;
    [ObservableProperty]
    private bool groupIsChecked = true;
    [ObservableProperty]
    private bool termIsChecked = true;
    [ObservableProperty]
    private TargetType targetType = TargetType.All;

    public void StartUpdateRemotePlayInfo()
    {
        // On the first call RemoteCts is null, so the stream opens; a second call while it runs
        // returns here, so only one stream starts per source.
        if (RemoteCts != null && !RemoteCts.IsCancellationRequested)
            return;
        RemotePlayTaskNodes.Clear();
        RemoteCts?.Cancel();
        RemoteCts = new();

        if (realTimeGRPC != null)
        {
            realTimeGRPC.StartControlStream(RemoteCts);
            realTimeGRPC.ControlStreamCallback += RemotePlayInfoCallback;
        }
    }
    [RelayCommand]
    private void CloseAll()
    {
        string str = Application.Current.FindResource("WhetherCloseAllTasksTx").ToString();

        var res = ConfirmDialog.Confirm(Visibility.Visible, Visibility.Hidden, Visibility.Visible,
              Application.Current.FindResource("NoticeTx") as string, str,
              Application.Current.FindResource("BtnOK") as string, "",
              Application.Current.FindResource("BtnCancel") as string);
        // The dialog result is nullable, so both cancel and closing without a choice leave here
        // without sending.
        if (res != true)
            return;


        var request = new RemoteTaskRequest
        {
            TaskId = 0,
            Command = PlayControlCommand.Stop
        };

        realTimeGRPC?.SendControlMessage(request);
    }
    private void CallView()
    {
        OnPropertyChanged(nameof(AllPlayTask));
        OnPropertyChanged(nameof(GroupPlayTask));
        OnPropertyChanged(nameof(TermPlayTask));
    }

    /// <summary>
    /// A play request is sent only after the user confirms for the task's target type. A stop
    /// request drops matching nodes locally right after sending, without waiting for a reply.
    /// </summary>
    private void PlayMediaHandler(RemoteTaskRequest obj)
    {
        if (obj is null)
            return;
        if (obj.Command == PlayControlCommand.Play)
            if (!ConfirmDialog.AboutToPlay(obj.RemoteTaskInfo.TargetType))
                return;

        realTimeGRPC?.SendControlMessage(obj);
        if (obj.Command == PlayControlCommand.Stop)
        {
            // ToList takes a snapshot so nodes can be removed without changing the sequence being
            // enumerated.
            var stoppedTasks = RemotePlayTaskNodes.Where(p => p.TaskId == obj.TaskId).ToList();
            foreach (var stopped in stoppedTasks)
            {
                try
                {
                    RemotePlayTaskNodes.Remove(stopped);
                }
                catch { }
            }
            CallView();
        }
    }

    /// <summary>
    /// Only the flag for the new target type is set to true; the other two keep their current
    /// values.
    /// </summary>
    private void TargetTypeChangeHandler(TargetType targetType)
    {
        TargetType = targetType;
        if (TargetType == TargetType.All)
            AllIsChecked = true;
        if (TargetType == TargetType.Group)
            GroupIsChecked = true;
        if (TargetType == TargetType.Term)
            TermIsChecked = true;
    }

    private void RemotePlayInfoCallback(RemoteTaskReply reply)
    {
        foreach (var state in reply.RemoteTaskStates)
        {
            if (state.IsError)
            {
                // The error text is a JSON map keyed by language. It is parsed off the callback
                // thread and shown through the UI dispatcher, and the state then skips all node
                // handling.
                _ = Task.Run(() =>
                {
                    var messages = JsonHandler.JsonToDictionary(state.Message);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _ = ConfirmDialog.Confirm(messages[XamlLanguageConfigHelper.language].ToString());
                    });
                });
                continue;
            }

            // A task id should map to one node. With duplicates, or on an Error reply, every node
            // for that id is removed, and an Update then adds a single fresh one; an Update for
            // the one node already there updates it.
            var res = RemotePlayTaskNodes.Where(p => p.TaskId == state.TaskId).ToList();
            if (res.Count > 1 || state.RemoteTaskReplyType == RemoteTaskReplyType.Error)
                foreach (var err in res)
                {
                    RemotePlayTaskNodes.Remove(err);
                    CallView();
                }

            if (state.RemoteTaskReplyType == RemoteTaskReplyType.Update && res.Count != 1)
            {
                if (state.RemoteTaskInfo is null)
                {
                    continue;
                }
                PlayTaskNodeRemote taskNodeRemote = new(state);
                RemotePlayTaskNodes.Add(taskNodeRemote);

                // The new node is added and the list re-sorted by task id before Init runs on it.
                RemotePlayTaskNodes.CustomSort(nameof(PlayTaskNodeRemote.TaskId));

                taskNodeRemote.Init();
                CallView();
            }
            else if (!(res.Count > 0))
            {//当任务停止的状态，又接受到了继续生成的任务状态，则直接停止，防抖
                var request = new RemoteTaskRequest
                {
                    TaskId = state.TaskId,
                    Command = PlayControlCommand.AntiShaking
                };
                realTimeGRPC?.SendControlMessage(request);//发送防抖消息
            }
            else
                res[0].UpdateState(state);
        }
        // Runs after every reply, so the shared task count follows the node count even when only
        // errors arrived.
        dataService.TaskCount = RemotePlayTaskNodes.Count();
    }
}
