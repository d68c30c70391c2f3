/*
 * Represents one row of the time-task list. It wraps a server TimeTaskStatus and exposes localized
 * run-status and target-type text, the task's media list, the playing media, and edit and delete
 * commands. Assigning TimeTaskStatus cascades into TimeTask, which re-raises Name, drops the
 * cached Medias and recomputes the localized strings. A LanguageChangeEvent reruns that
 * recomputation. Edit and delete go through TimeTaskData and the gRPC service, and on success call
 * RefreshAction so the owner fetches statuses again. CompareTo puts frozen tasks after unfrozen
 * ones, then orders by name.
 */
using System.Collections.ObjectModel;
using System.Windows;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;

using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Client.Module.TimeTask.Views;
using DrareVik.Protobuf;


namespace DrareVik.Client.Module.TimeTask.ViewModels;

public class TimeTaskNode : BindableBase, IComparable<TimeTaskNode>
{
    private TimeTaskStatus timeTaskStatus;
    private TimeTaskInfo ringTask;

    public string[] RunStatusCollection;

    /// <summary>
    /// Assigning the TimeTask property rather than its field runs SetStatus, so the localized
    /// strings are filled before the row is shown. Exceptions inside the try are swallowed, but the
    /// language subscription below is made either way.
    /// </summary>
    public TimeTaskNode(TimeTaskStatus status, Action<TimeTaskCommand>? CommandDelgate)
    {
        try
        {
            timeTaskStatus = status;
            if (CommandDelgate != null)
                this.CommandDelgate = CommandDelgate;
            taskData = ServiceLocator.GetService<TimeTaskData>();
            TimeTask = TimeTaskStatus.TimeTask;
        }
        catch (Exception)
        {
        }
        // A language switch reruns SetStatus, rebuilding RunStatus and TargetType from the new
        // resources.
        ServiceLocator.GetService<IEventAggregator>().GetEvent<LanguageChangeEvent>().Subscribe(SetStatus);
    }

    public TimeTaskStatus TimeTaskStatus
    {
        get => timeTaskStatus;
        set
        {
            SetProperty(ref timeTaskStatus, value);
            TimeTask = value.TimeTask;
            // With no media, or a FileIndex outside 0 to Count-1, PlayingMedia keeps its previous
            // value; for example, with 3 media, FileIndex 3 changes nothing.
            if (value.TimeTask.TaskMedias.Count > 0
                && value.FileIndex >= 0 
                && value.FileIndex < value.TimeTask.TaskMedias.Count)
                PlayingMedia = value.TimeTask.TaskMedias[value.FileIndex].Media;
        }
    }

    public TimeTaskInfo TimeTask
    {
        get => ringTask;
        set
        {
            // A refresh updates the row in place: its name and media list follow a changed task.
            if (SetProperty(ref ringTask, value))
            {
                RaisePropertyChanged(nameof(Name));
                // Setting null raises change notification for Medias; the getter then rebuilds the
                // list from the new task when the binding reads it again.
                Medias = null;
            }
            // Runs even when the task compares equal, because the run status can change while the
            // task itself does not.
            SetStatus();
        }
    }
    public string[] TargetTypeCollection;
    private void SetStatus()
    {
        // Indexed by the enum's numeric value, so the order must stay 0 Running, 1 Ended, 2
        // Waiting; a value outside 0 to 2 throws. The arrays are rebuilt on every call so they
        // pick up the current language.
        RunStatusCollection = new string[] { ClientUtils.GetResource("Running"), ClientUtils.GetResource("Ended"), ClientUtils.GetResource("Waiting") };
        RunStatus = RunStatusCollection[(int)TimeTaskStatus.RunStatus];

        TargetTypeCollection = new string[] { (Application.Current.FindResource("SelTermTx") as string)!, (Application.Current.FindResource("SelGroupTx") as string)!, (Application.Current.FindResource("SelAllTx") as string)! };
        // Same rule for TargetType: indexes 0, 1 and 2 map to SelTermTx, SelGroupTx and SelAllTx.
        TargetType = TargetTypeCollection[(int)TimeTask.TargetType];
    }
    public string Name => TimeTask.Name;

    // RunStatus
    private string runStatus;
    public string RunStatus
    {
        get => runStatus;
        set
        {
            SetProperty(ref runStatus, value);
        }
    }

    // TargetType
    private string targetType;
    public string TargetType
    {
        get => targetType;
        set
        {
            SetProperty(ref targetType, value);
        }
    }

    private TimeTaskData taskData;

    // TermList
    private ObservableCollection<TermStatus> _termList;
    public ObservableCollection<TermStatus> TermList
    {
        get => _termList ?? (_termList = new ObservableCollection<TermStatus>());
        set
        {
            SetProperty(ref _termList, value);
        }
    }

    // MediaList
    private ObservableCollection<MediaData> medias;
    public ObservableCollection<MediaData> Medias
    {
        get
        {
            // Filled from the task's media on first read, and again after the task changes.
            if (medias == null)
            {
                medias = new ObservableCollection<MediaData>();
                medias.AddRange(TimeTask.TaskMedias.Select(m => m.Media));
            }
            return medias;
        }
        set
        {
            SetProperty(ref medias, value);
        }
    }

    // SelectedMedia
    private MediaData? selectedMedia;
    public MediaData? SelectedMedia
    {
        get => selectedMedia;
        set
        {
            SetProperty(ref selectedMedia, value);
        }
    }

    // PlayingMedia
    private MediaData playingMedia;
    public MediaData? PlayingMedia
    {
        get => playingMedia;
        set
        {
            SetProperty(ref playingMedia, value);
        }
    }

    private bool filelistVis = false;
    public bool FilelistVis
    {
        get => filelistVis;
        set
        {
            SetProperty(ref filelistVis, value);
        }
    }
    private DelegateCommand? filelistVisCmd;

    public Action RefreshAction;

    public DelegateCommand FilelistVisCmd =>
        filelistVisCmd ??= new DelegateCommand(ExecuteFilelistVisCmd);

    void ExecuteFilelistVisCmd()
    {
        FilelistVis = !FilelistVis;
    }

    private DelegateCommand? _editCmd;
    public DelegateCommand EditCmd =>
        _editCmd ?? (_editCmd = new DelegateCommand(ExecuteEditCmd));

    /// <summary>
    /// The editor gets a clone, so this row's task only changes when a later refresh brings new
    /// data.
    /// </summary>
    void ExecuteEditCmd()
    {
        //编辑 打开TaskCreate窗口
        taskData.EdittingTimeTask = TimeTask.Clone();

        // Refreshes only when EditTask returns true.
        if (TaskCreate.EditTask())
            RefreshAction?.Invoke();

    }

    private DelegateCommand? _deleteCmd;
    public DelegateCommand DeleteCmd =>
        _deleteCmd ?? (_deleteCmd = new DelegateCommand(ExecuteDeleteCmd));

    /// <summary>
    /// A null or false answer from the dialog cancels the delete. The refresh runs only when the
    /// service reports that the delete succeeded.
    /// </summary>
    async void ExecuteDeleteCmd()//执行操作DeleteCmd
    {
        //删除前询问
        bool? IsDeleteVerify = ConfirmDialog.Confirm($"{ClientUtils.GetResource("DelTaskTx")}\n{ClientUtils.GetResource("StatusTaskNameTx")}: {TimeTask.Name}");
        if (IsDeleteVerify == true)
        {
          IRingGRPC service = ServiceLocator.GetService<IRingGRPC>();
          
            if (await service.DeleteTaskById(TimeTask.Id))
                RefreshAction?.Invoke();
        }
    }

    public Action<TimeTaskCommand>? CommandDelgate { get; }

    /// <summary>
    /// A null other sorts before this row. Example: a frozen "A" compared with an unfrozen "B"
    /// returns 1, so A goes last despite its name; two unfrozen rows fall through to
    /// string.CompareTo on their names.
    /// </summary>
    public int CompareTo(TimeTaskNode? other)
    {
        if (other == null)
            return 1;
        if (TimeTask.Freeze != other.TimeTask.Freeze)
            return TimeTask.Freeze ? 1 : -1;// Freeze sort to last
        return TimeTask.Name.CompareTo(other.TimeTask.Name);
    }
}
