/*
 * Loads trigger tasks one page at a time from the task gRPC service into a bindable list. It
 * tracks the selected task and rebuilds that task's control description and group/term tree
 * whenever the selection changes. Construction, Loaded, refresh, create, paging and edit events
 * all go through ReadPage, which clears and refills TaskNodes and takes the page counters from the
 * server. Rebuilding the list drops the selection, so Loaded and the edit-event handler set it
 * again afterwards.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Google.Protobuf.WellKnownTypes;
using Prism.Events;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Client.Module.Alarm.Event;
using DrareVik.Client.Module.Alarm.Views;
using DrareVik.Protobuf;

namespace DrareVik.Client.Module.Alarm.ViewModels;

public partial class AlarmTaskPageViewModel : ObservableObject
{
    /// <summary>
    /// Backing field written by hand because the SelectedTask setter also rebuilds ControlDesc and
    /// GroupOrTerm.
    /// </summary>
    private TriggerTaskNode? _selectedTask;

    [ObservableProperty]
    private int _pageIndex = 1;

    [ObservableProperty]
    private int _totalPages = 1;

    [ObservableProperty]
    private int _pageSize = 20;

    [ObservableProperty]
    private List<int> _pageSizes = new List<int> { 10, 20, 30, 40 };

    [ObservableProperty]
    private ObservableCollection<TriggerTaskNode> _taskNodes;

    [ObservableProperty]
    private string? _controlDesc;

    [ObservableProperty]
    private ObservableCollection<GroupOrTermTreeNode> _groupOrTerm;

    /// <summary>
    /// Page number for the "jump" command; it is clamped into 1..TotalPages before PageIndex takes
    /// it.
    /// </summary>
    [ObservableProperty]
    private int _targetIndex;

    [ObservableProperty]
    private int _totalCount;

    public AlarmTaskPageViewModel()
    {
        GroupOrTerm = new ObservableCollection<GroupOrTermTreeNode>();
        TaskNodes = new ObservableCollection<TriggerTaskNode>();

        ServiceLocator.GetService<IEventAggregator>()
            .GetEvent<EditTaskEvent>()
            .Subscribe(async task =>
            {
                await ReadPage();
                // Matches by Id because ReadPage creates new node objects; the result is null when
                // the edited task is not on the current page.
                SelectedTask = TaskNodes.FirstOrDefault(t => t.TriggerTask.Id == task.Id);
            });

        ServiceLocator.GetService<IEventAggregator>().GetEvent<LanguageChangeEvent>().Subscribe(() =>
        {
            if (SelectedTask is not null)
                ControlDesc = SelectedTask.GetControlDesc();
        });

        // Not awaited because a constructor cannot await.
        _ = ReadPage();
    }

    public TriggerTaskNode? SelectedTask
    {
        get => _selectedTask;
        set
        {
            SetProperty(ref _selectedTask, value);
            // A null selection leaves ControlDesc and GroupOrTerm showing the previous task.
            if (value is null) return;
            ControlDesc = value.GetControlDesc();
            GroupOrTerm.Clear();
            GroupOrTerm.AddRange(value.GetTermList());
        }
    }


    [RelayCommand]
    private async void Loaded()
    {
        // After the reload this is the node object from before, not one of the rebuilt TaskNodes;
        // assigning it again regenerates its description and term tree.
        var sel = SelectedTask;

        await ReadPage();

        if (sel is not null)
        {
            SelectedTask = sel;
        }
    }

    [RelayCommand]
    private async Task CreateTask()
    {
        // Reloads only when EditTask returns true.
        if (TiggerTaskCreate.EditTask(null))
            await ReadPage();
    }

    [RelayCommand]
    private async Task ReFresh()
    {
        await ReadPage();
    }

    [RelayCommand]
    private async Task PageControl(string parameter)
    {
        switch (parameter)
        {
            case "prev":
                if (PageIndex == 1)
                    return;
                PageIndex--;
                if (PageIndex < 1)
                    PageIndex = 1;
                await ReadPage();
                break;
            case "next":
                // For example, "next" on page 3 of 3 returns without reloading.
                if (PageIndex == TotalPages)
                    return;
                PageIndex++;
                if (PageIndex > TotalPages)
                    PageIndex = TotalPages;
                await ReadPage();
                break;
            case "jump":
                // For example, with TotalPages 5, a TargetIndex of 0 becomes 1 and a TargetIndex
                // of 9 becomes 5.
                if (TargetIndex < 1)
                {
                    TargetIndex = 1;
                }

                if (TargetIndex > TotalPages)
                {
                    TargetIndex = TotalPages;
                }
                PageIndex = TargetIndex;
                await ReadPage();
                break;
            case "first":
                if (PageIndex == 1)
                    return;
                PageIndex = 1;
                await ReadPage();
                break;
            case "last":
                if (PageIndex == TotalPages)
                    return;
                PageIndex = TotalPages;
                await ReadPage();
                break;
            case "refresh":
                await ReadPage();
                break;
        }
    }


    private async Task ReadPage()
    {
        var service = ServiceLocator.GetService<ITaskGRPC>();
        var page = await service.GetTaskPageAsync(PageIndex, PageSize, "");

        // The list is cleared before the check, so a null or empty page leaves it empty while
        // TotalCount, TotalPages and PageIndex keep their old values.
        TaskNodes.Clear();

        if (page == null || page.TotalCount <= 0)
            return;

        foreach (var item in page.Items)
        {
            // Each item is unpacked from a packed message as TriggerTaskInfo.
            var task = item.Unpack<TriggerTaskInfo>();
            TaskNodes.Add(new TriggerTaskNode(task));
        }

        TotalCount = page.TotalCount;
        TotalPages = page.TotalPages;
        // The server's page index replaces the requested one.
        PageIndex = page.PageIndex;

        // Keeps TotalPages at least 1 so the paging bounds stay valid.
        if (TotalPages == 0)
            TotalPages = 1;
    }
}
