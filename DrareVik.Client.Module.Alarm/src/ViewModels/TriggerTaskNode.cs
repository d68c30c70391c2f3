/*
 * Presents one TriggerTaskInfo as a bindable item for the alarm views. The constructor resolves
 * MemoryDataService and AlarmDatas from the ServiceLocator. Later calls use those services to
 * match the task's target groups or terminals against the in-memory tree nodes. The class also
 * formats a localized summary of the task's control settings and builds a media collection from
 * the task's media entries on first read. The edit and delete commands act on the task through
 * TiggerTaskCreate and ITaskGRPC. When either succeeds, it publishes EditTaskEvent with the same
 * TriggerTaskInfo instance.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Google.Protobuf.Collections;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Client.Module.Alarm.Event;
using DrareVik.Client.Module.Alarm.Views;
using DrareVik.Protobuf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DrareVik.Client.Module.Alarm.ViewModels;

public class TriggerTaskNode : BindableBase, IComparable<TriggerTaskNode>
{
    /// <summary>
    /// Backing field for TriggerTask. Most members dereference TriggerTask without a null check;
    /// only GetControlDesc guards against null.
    /// </summary>
    TriggerTaskInfo task;
    AlarmDatas? taskData;
    /// <summary>
    /// Stays null until the Medias getter first runs. After that it is a snapshot and does not
    /// follow later changes to TriggerTask.TaskMedias unless Medias is assigned again.
    /// </summary>
    ObservableCollection<MediaData>? medias;
    MediaData? selectedMedia;
    MemoryDataService memoryDataService;
    public TriggerTaskNode(TriggerTaskInfo task)
    {
        memoryDataService= ServiceLocator.GetService<MemoryDataService>();
        try
        {
            // Assigning through the property rather than the field makes SetProperty raise
            // PropertyChanged for TriggerTask.
            TriggerTask = task;
            taskData = ServiceLocator.GetService<AlarmDatas>();
        }
        catch (Exception ex)
        {
        }
        ServiceLocator.GetService<IEventAggregator>().GetEvent<LanguageChangeEvent>()
         .Subscribe(() =>
         {
         });
    }
    /// <summary>
    /// Lazy iterator that reads the services and task lists only when enumerated. Nodes come out in
    /// the order of the memory service's lists, not the task's order. For example, with task group
    /// ids {3, 5} and tree nodes with ids 5, 7, 3, it yields node 5 and then node 3. If TargetType
    /// is neither Group nor Term, it yields nothing.
    /// </summary>
    public IEnumerable<GroupOrTermTreeNode> GetTermList()
    {
        if (memoryDataService == null)
            yield break;
        if (TriggerTask.TargetType == TargetType.Group)
        {
            foreach (var node in memoryDataService.TreeGroupNodes)
            {
                // The id projection is rebuilt for every tree node, so the cost grows with tree
                // size times target count.
                if (TriggerTask.TaskGroups.Select(t => t.GroupId).Contains(node.GroupData.Id))
                    yield return node;
            }
        }
        else
        if(TriggerTask.TargetType == TargetType.Term)
        {
            foreach (var node in memoryDataService.TreeTermNodes)
            {
                if (TriggerTask.TaskTerms.Select(t => t.TermId).Contains(node.TermInfo.Id))
                    yield return node;
            }
        }
    }
    /// <summary>
    /// Builds one "label: value" line per setting, with labels taken from localized resources.
    /// Delay, power-on time and power-off time are shown in seconds. StopTime 0 shows "∞" with no
    /// unit, while StopTime 30 shows "30" followed by the minute label.
    /// </summary>
    public string GetControlDesc()
    {
        if (TriggerTask == null)
            return "";
        return $"{ClientUtils.GetResource("DelayTx")}:   {TriggerTask.DelayTime}{ClientUtils.GetResource("SecondTx")}\n" +
            $"{ClientUtils.GetResource("TaskETimeTx")}:  {(TriggerTask.StopTime == 0 ? "∞" : (object)TriggerTask.StopTime)}{(TriggerTask.StopTime == 0 ? "" : ClientUtils.GetResource("MinuteTx"))}\n" +
            $"{ClientUtils.GetResource("FreezeOrNotTx")}:  {(TriggerTask.Freeze ? ClientUtils.GetResource("YES") : ClientUtils.GetResource("NO"))}\n" +
            $"{ClientUtils.GetResource("OnlyPowerTx")}:  {(TriggerTask.OnlyControlPower ? ClientUtils.GetResource("YES") : ClientUtils.GetResource("NO"))}\n" +
            $"{ClientUtils.GetResource("AlarmTx")}:   {(TriggerTask.Alarm ? ClientUtils.GetResource("YES") : ClientUtils.GetResource("NO"))}\n" +
            $"{ClientUtils.GetResource("PlayOrder")}:  {(TriggerTask.Ramdon ? ClientUtils.GetResource("RanPlayTx") : ClientUtils.GetResource("PlayInOrder"))}\n" +
            $"{ClientUtils.GetResource("MainMonTimeTx")}:  {TriggerTask.PowerOnTime}({ClientUtils.GetResource("SecondTx")})\n" +
            $"{ClientUtils.GetResource("PowerOffTx")}:  {TriggerTask.PowerOffTime}({ClientUtils.GetResource("SecondTx")})\n";
    }
    public TriggerTaskInfo TriggerTask
    {
        get => task;
        set
        {
            SetProperty(ref task, value);
        }
    }
    /// <summary>
    /// Reads through to the task on every get. Replacing TriggerTask raises a change notification
    /// only for TriggerTask, not for Name.
    /// </summary>
    public string Name
    {
        get => TriggerTask.Name;
    }
    public ObservableCollection<MediaData> Medias
    {
        get
        {
            if (medias == null)
            {
                medias = new ObservableCollection<MediaData>();
                medias.AddRange(TriggerTask.TaskMedias.Select(tm => tm.Media));
            }
            return medias;
        }
        set
        {
            SetProperty(ref medias, value);
        }
    }
    public MediaData? SelectedMedia
    {
        get
        {
            return selectedMedia;
        }
        set
        {
            SetProperty(ref selectedMedia, value);
        }
    }
    DelegateCommand? _editCmd;
    public DelegateCommand EditCmd =>
        _editCmd ?? (_editCmd = new DelegateCommand(ExecuteEditCmd));

    /// <summary>
    /// Publishes only when EditTask returns true, and the payload is the same TriggerTask object
    /// that was passed to the editor.
    /// </summary>
    void ExecuteEditCmd()
    {
        if (TiggerTaskCreate.EditTask(TriggerTask))
        {
            ServiceLocator.GetService<IEventAggregator>().GetEvent<EditTaskEvent>().Publish(TriggerTask);
        }
    }
    DelegateCommand? _deleteCmd;
    public DelegateCommand DeleteCmd =>
        _deleteCmd ?? (_deleteCmd = new DelegateCommand(ExecuteDeleteCmd));

    /// <summary>
    /// The deletion is confirmed, then sent over gRPC. On success it publishes EditTaskEvent rather
    /// than a separate delete event.
    /// </summary>
    async void ExecuteDeleteCmd()
    {
        var dr = ConfirmDialog.Confirm($"{ClientUtils.GetResource("DelTaskTx")}\n{ClientUtils.GetResource("StatusTaskNameTx")}: {TriggerTask.Name}");
        // Continues only when the dialog result is exactly true.
        if (dr != true) return;
        ITaskGRPC rpc=ServiceLocator.GetService<ITaskGRPC>();
        if ( await rpc.DeleteAsync(TriggerTask))
        {
            ServiceLocator.GetService<IEventAggregator>().GetEvent<EditTaskEvent>().Publish(TriggerTask);
        }
    }
    DelegateCommand? _stopCmd;
    public DelegateCommand StopCmd =>
        _stopCmd ?? (_stopCmd = new DelegateCommand(ExecuteStopCmd));

    async void ExecuteStopCmd()
    {
        try
        {
            var dr = ConfirmDialog.Confirm("是否停止任务:"+TriggerTask.Name+"的运行?");
            if (dr != true) return;
        }
        catch
        {
        }
    }
    DelegateCommand? start;
    public  DelegateCommand Start =>start ?? (start = new DelegateCommand(ExecuteStart));

     void ExecuteStart()
    {
        return;
    }
    DelegateCommand? _stop;
    public  DelegateCommand Stop =>_stop ?? (_stop = new DelegateCommand(ExecuteStop));

    void ExecuteStop()
    {
        return;
    }
    DelegateCommand? _next;
    public DelegateCommand Next =>    _next ?? (_next = new DelegateCommand(ExecuteNext));

     void ExecuteNext()
    {
        return;
    }
    DelegateCommand? _setIndex;
    public DelegateCommand SetIndex =>    _setIndex ?? (_setIndex = new DelegateCommand(ExecuteSetIndex));

     void ExecuteSetIndex()
    {
        return;
    }
    DelegateCommand? _pause;
    public DelegateCommand Pause =>    _pause ?? (_pause = new DelegateCommand(ExecutePause));

     void ExecutePause()
    {
        return;
    }
    DelegateCommand? _resume;
    public DelegateCommand Resume =>    _resume ?? (_resume = new DelegateCommand(ExecuteResume));
     void ExecuteResume()
    {
        return;
    }
    DelegateCommand? _setTime;
    public DelegateCommand SetTime =>_setTime ?? (_setTime = new DelegateCommand(ExecuteSetTime));
     void ExecuteSetTime()
    {
        return;
    }

    /// <summary>
    /// A null other sorts first. A frozen task compares greater than an unfrozen one, so frozen
    /// tasks go after the others. Tasks alike in that order by culture-sensitive name comparison.
    /// </summary>
    public int CompareTo(TriggerTaskNode? other)
    {
       if (other == null)
            return 1;
        if (TriggerTask.Freeze != other.TriggerTask.Freeze)
            return TriggerTask.Freeze ? 1 : -1;
        return TriggerTask.Name.CompareTo(other.TriggerTask.Name);
    }
}
