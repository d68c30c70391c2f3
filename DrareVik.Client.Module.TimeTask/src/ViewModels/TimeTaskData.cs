/*
 * Holds the list of time-task rows the view binds to and keeps it in step with the server.
 * UpdateTaskStatusOnce asks the gRPC service for task status and hands each reply, through the UI
 * dispatcher, to MergeStatus. MergeStatus removes, updates or adds TimeTaskNode rows by task Id
 * and then sorts them. New rows get CommandDelgate, and UpdateTaskStatusOnce as their refresh
 * action, so an edit or delete inside a row triggers another fetch. EdittingTimeTask carries the
 * task copy that the editor works on.
 */
using System.Collections.ObjectModel;
using System.Windows;

using CommunityToolkit.Mvvm.Input;

using Prism.Events;
using Prism.Mvvm;

using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Client.Module.TimeTask.Views;
using DrareVik.Protobuf;
using DrareVik.Server.Core.Utils;


namespace DrareVik.Client.Module.TimeTask.ViewModels;

public class TimeTaskData : BindableBase
{
    #region 属性
    private ObservableCollection<TimeTaskNode>? timeTaskNodes;
    private readonly ILoginInfoService loginInfoService;

    public TimeTaskData(ILoginInfoService loginInfoService, IEventAggregator eventAggregator)
    {
        this.loginInfoService = loginInfoService;
    }
    #endregion

    #region 方法
    /// <summary>
    /// Empties the existing collection instead of replacing it, so views bound to this instance
    /// stay attached.
    /// </summary>
    public void Clear()
    {
        TimeTaskNodes?.Clear();
    }

    public ObservableCollection<TimeTaskNode> TimeTaskNodes
    {
        // Created on first read, so callers never get null; assigning a new collection raises
        // change notification.
        get => timeTaskNodes ??= new ObservableCollection<TimeTaskNode>();
        set => SetProperty(ref timeTaskNodes, value);
    }

    private TimeTaskInfo? _editTimeTask;
    public TimeTaskInfo? EdittingTimeTask
    {
        get => _editTimeTask;
        set => SetProperty(ref _editTimeTask, value);
    }

    public Action<TimeTaskCommand>? CommandDelgate;
    /// <summary>
    /// Fire-and-forget: rows call it through RefreshAction and cannot await it or observe its
    /// errors.
    /// </summary>
    public async void UpdateTaskStatusOnce()
    {
        var ringGRPC = ServiceLocator.GetService<IRingGRPC>();
        await ringGRPC.UpdateTaskStatus(UpdateStatusHandler);
    }

    /// <summary>
    /// Invoke blocks the calling thread until the merge has run, because a bound
    /// ObservableCollection must only be changed on the dispatcher thread.
    /// </summary>
    private void UpdateStatusHandler(TimeTaskControlReply reply)
    {
        // UI线程调用
        Application.Current.Dispatcher.Invoke(() => MergeStatus(reply));
    }

    /// <summary>
    /// Merges a status reply into TimeTaskNodes (on the UI thread): tasks gone from the reply are
    /// removed, known ones updated in place, new ones of this user added; then the list is sorted.
    /// </summary>
    internal void MergeStatus(TimeTaskControlReply reply)
    {
        // 删除TimeTaskNodes中不存在于TimeTaskStatus中的任务
        // Matched by task Id, so a task whose status changed stays the same node (and stays selected).
        var removedStatus = TimeTaskNodes.Select(ttn => ttn.TimeTaskStatus).Where(s => !reply.Status.Any(o => o.TimeTask.Id == s.TimeTask.Id)).ToList();
        // The ToList above snapshots the stale entries first; removing from TimeTaskNodes while
        // its query was still enumerating it would throw.
        foreach (var item in removedStatus)
        {
            TimeTaskNodes.Remove(TimeTaskNodes
                .Where(ttn => ttn.TimeTask.Id == item.TimeTask.Id) .FirstOrDefault());
        }

        //更新TimeTaskNodes中已存在于TimeTaskStatus中的任务的Status
        foreach (var item in reply.Status)
        {
            // Existing rows are updated whatever their owner; only the creation branch below
            // filters by user.
            var TTN = TimeTaskNodes
                .FirstOrDefault(TTN => TTN.TimeTask.Id == item.TimeTask.Id);
            if (TTN != null)
            {
                // 更新TimeTaskNodes中已存在于TimeTaskStatus中的任务的Status
                TTN.TimeTaskStatus = item;

            }
            else
            {
                // 创建TimeTaskNodes中不存在于TimeTaskStatus中的任务
                if (item.TimeTask.UserId == loginInfoService.User.Id)
                {
                    // A task belonging to another user gets no row. If building the row throws,
                    // the task is left out of this merge and is tried again on the next reply.
                    try
                    {
                        var newTTN = new TimeTaskNode(item, CommandDelgate)
                        {
                            RefreshAction = UpdateTaskStatusOnce
                        };
                        TimeTaskNodes.Add(newTTN);
                    }
                    catch (Exception)
                    {
                    }

                }
            }
        }
        // 排序
        TimeTaskNodes.CustomSort();
    }

    #endregion

}
