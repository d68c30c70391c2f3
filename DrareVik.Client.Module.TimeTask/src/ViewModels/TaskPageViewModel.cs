/*
 * Backs the timed-task page. It shows the task list held in the shared TimeTaskData. For the
 * selected task it builds a schedule text, a control-settings text and the list of target groups
 * or terminals taken from MemoryDataService. Selection changes, in-place updates of the selected
 * node's task and language-change events all rerun the same builders. Create, refresh, delete and
 * page-load end in TaskData.UpdateTaskStatusOnce. Delete first calls the gRPC service and
 * refreshes only when it reports success, while editing is handed to the selected node's own
 * command.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database.Entity.ValueObject;
using DrareVik.Client.GRPC;
using DrareVik.Client.Module.TimeTask.Models;
using DrareVik.Client.Module.TimeTask.Views;
using DrareVik.Protobuf;
using DrareVik.Client.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace DrareVik.Client.Module.TimeTask.ViewModels
{
    public class TaskPageViewModel : BindableBase
    {
        private IRingGRPC? ringGRPC;
        private TimeTaskData taskData;
        private MemoryDataService memroyData;

        private ObservableCollection<GroupOrTermTreeNode>? groupOrTerm;

        private string _timeDesc;
        private TimeTaskNode _selectedTask;
        private MediaData selectedMedia;
        private TermInfo selectedTerm;
        private DelegateCommand _onSelectionChanged;
        private DelegateCommand _createTaskCmd;
        private DelegateCommand _reFreshCmd;
        private DelegateCommand _editTaskCmd;
        private DelegateCommand _delTaskCmd;
        private DelegateCommand _loadedCommand;
        private DelegateCommand _unloadedCommand;
        private string _controlDesc;
        private readonly IDialogService dialogService;

        public TaskPageViewModel(IDialogService dialogService, IRingGRPC ringGRPC,
            TimeTaskData taskData, MemoryDataService memoryData,IEventAggregator eventAggregator)
        {
            this.memroyData = memoryData;

            // Both description texts are assembled from resource strings at build time, so a
            // language switch must rebuild them; the group/terminal list holds no text and is left
            // as is.
            eventAggregator.GetEvent<LanguageChangeEvent>().Subscribe(() =>
            {
                SetTimeSettingDisc();
                SetControlDesc();
            });

            this.dialogService = dialogService;

            this.ringGRPC = ringGRPC;
            TaskData = taskData;
        }

        public TimeTaskData TaskData 
        {
            get => taskData;
            set => SetProperty(ref taskData, value);
        }

        public ObservableCollection<GroupOrTermTreeNode> GroupOrTerm
        {
            // Created on first read so SetTermList can call Clear before anything was ever
            // assigned.
            get => groupOrTerm ??= new ObservableCollection<GroupOrTermTreeNode>();
            set => SetProperty(ref groupOrTerm, value);

        }

        public string TimeDesc
        {
            get => _timeDesc;
            set => SetProperty(ref _timeDesc, value);
        }

        public TimeTaskNode SelectedTask
        {
            get => _selectedTask;
            set
            {
                // A refresh keeps the selected row and updates its task in place: the descriptions follow it.
                if (_selectedTask != null) _selectedTask.PropertyChanged -= SelectedTaskChanged;
                // The old node is unhooked before the swap, so only the current selection can
                // trigger a rebuild.
                SetProperty(ref _selectedTask, value);
                if (_selectedTask != null) _selectedTask.PropertyChanged += SelectedTaskChanged;
            }
        }

        private void SelectedTaskChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a replacement of the node's TimeTask matters; other property changes on the
            // node leave the descriptions alone.
            if (e.PropertyName == nameof(TimeTaskNode.TimeTask)) ExecuteOnSelectionChanged();
        }

        public MediaData SelectedMedia
        {
            get => selectedMedia;
            set => SetProperty(ref selectedMedia, value);
        }

        public TermInfo SelectedTerm
        {
            get => selectedTerm;
            set => SetProperty(ref selectedTerm, value);
        }

        #region 选中的任务
        public DelegateCommand OnSelectionChanged =>
            _onSelectionChanged ??= new DelegateCommand(ExecuteOnSelectionChanged);

        /// <summary>
        /// Shared by the selection command, the node hook and the language event. An exception in
        /// one step skips the steps after it and is discarded, so earlier texts stay built.
        /// </summary>
        void ExecuteOnSelectionChanged()
        {
            try 
            {
                SetTimeSettingDisc();
                SetControlDesc();
                SetTermList();
            } catch { }
        }

        /// <summary>
        /// 设置选中任务的分组或终端列表
        /// </summary>
        void SetTermList() 
        {
            // Cleared first, so no selection, or a target type other than Group or Term, leaves an
            // empty list.
            GroupOrTerm.Clear();
            if (SelectedTask == null) return;
            if (SelectedTask.TimeTask.TargetType == TargetType.Group)
            {
                foreach (GroupOrTermTreeNode groupNode in memroyData.TreeGroupNodes) 
                {
                    // Keeps the order of memroyData.TreeGroupNodes, not the order of the task's
                    // TaskGroups; ids with no matching tree node are silently left out.
                    if (SelectedTask.TimeTask.TaskGroups.Select(g => g.GroupId).Contains(groupNode.GroupData.Id))
                        GroupOrTerm.Add(groupNode);
                }
                return;
            }
            else if (SelectedTask.TimeTask.TargetType == TargetType.Term) 
            {
                foreach (GroupOrTermTreeNode termNode in memroyData.TreeTermNodes) 
                {
                    // Same matching as for groups, by TermId against each tree node's TermInfo.Id.
                    if (SelectedTask.TimeTask.TaskTerms.Select(t => t.TermId).Contains(termNode.TermInfo.Id))
                        GroupOrTerm.Add(termNode);
                }
            }
        }
        #endregion

        #region 任务操作按钮
        /// <summary>
        /// 任务创建按钮命令
        /// </summary>
        public DelegateCommand CreateTaskCmd =>
            _createTaskCmd ??= new DelegateCommand(ExecuteTaskCreateCmd);

        /// <summary>
        /// 任务创建按钮命令
        /// </summary>
        void ExecuteTaskCreateCmd()
        {
            //无法创建
            var loginService = ServiceLocator.GetService<ILoginInfoService>();
            // In test mode, creation stops once two or more tasks exist, e.g. with 2 tasks the
            // message shows and no dialog opens; an attached debugger lifts the limit.
            if (loginService.IsTestMode && TaskData.TimeTaskNodes.Count >= 2
                && !Debugger.IsAttached)
            {
                ConfirmDialog.Confirm((string)Application.Current.FindResource("IsTestModeMessage3"));
                return;
            }
            // Clears any task left over from an earlier edit before the creation dialog opens.
            TaskData.EdittingTimeTask = null;
            GreateTask();
        }

        /// <summary>
        /// 任务界面创建中任务
        /// </summary>
        void GreateTask()
        {
            var parameters = new DialogParameters { { "IsCreate", true } };
            // Modal; only a true result refreshes, so cancelling or closing the window leaves the
            // list untouched.
            var taskEditor = new TaskCreate();
            //调用时使用ShowDialog方法，用以限制用户必须在当前页面进行查看
            if (taskEditor.ShowDialog() == true)
                UpdateView();
        }

        /// <summary>
        /// 刷新按钮命令
        /// </summary>
        public DelegateCommand ReFreshCmd =>
            _reFreshCmd ??= new DelegateCommand(ExecuteReFreshCmd);

        /// <summary>
        /// 刷新按钮执行代码
        /// </summary>
        void ExecuteReFreshCmd()
        {
            UpdateView();
        }

        //编辑任务
        public DelegateCommand EditTaskCmd =>
            _editTaskCmd ??= new DelegateCommand(ExecuteEditTaskCmd);

        /// <summary>
        /// 任务按钮编辑命令
        /// </summary>
        void ExecuteEditTaskCmd()
        {
            if (TaskData.TimeTaskNodes.Count == 0) return;
            // With nothing selected the first task is chosen, which also hooks its change handler
            // and updates the page's selection.
            if (SelectedTask == null) SelectedTask = TaskData.TimeTaskNodes[0];
            int Selectidx = TaskData.TimeTaskNodes.IndexOf(SelectedTask);
            SelectedTask.EditCmd.Execute();
        }

        //删除任务
        public DelegateCommand DelTaskCmd =>
            _delTaskCmd ??= new DelegateCommand(ExecuteDelTaskCmd);

        /// <summary>
        /// 删除任务
        /// </summary>
        async void ExecuteDelTaskCmd()
        {
            if (SelectedTask == null) 
                return;
            // Nothing is deleted unless the dialog returns exactly true; null and false both
            // abort.
            var confirmResult = ConfirmDialog.Confirm(DrareVik.Client.Core.BaseControl.ConfirmDialog.DialogType.DelTask, null);
            if (confirmResult != true) return;
            // The id is read before the await, so the task that was selected when the user
            // confirmed is the one deleted.
            if (await ringGRPC!.DeleteTaskById(SelectedTask.TimeTask.Id))
                UpdateView();
        }

        //窗口载入执行
        public DelegateCommand LoadedCommand =>
            _loadedCommand ??= new DelegateCommand(ExecuteLoadedCommand);

        void ExecuteLoadedCommand()
        {
            UpdateView();
        }

        //窗口关闭执行
        public DelegateCommand UnloadedCommand =>
            _unloadedCommand ??= new DelegateCommand(ExecuteUnloadCommand);

        void ExecuteUnloadCommand()
        {
        }



        //窗口视图更新
        private void UpdateView()
        {
            // Every refresh path (load, refresh button, successful create and delete) ends here.
            TaskData.UpdateTaskStatusOnce();
        }

        #endregion

        #region 任务安排更新
        private void SetTimeSettingDisc()
        {
            // Reset first so a null selection shows an empty text rather than the previous task's
            // schedule.
            TimeDesc = "";
            if (SelectedTask == null)
                return;

            List<string> weeks = GetWeeks();

            var daysofWeek = Enum.GetValues(typeof(Day));
            List<string> daynames = new List<string>();

            for (int i = 0; i < daysofWeek.Length; i++)
            {
                // RepeadWeekDays is treated as a bit mask. The i-th value from Enum.GetValues
                // picks the i-th name from GetWeeks, so Day's values must sort in Monday-to-Sunday
                // order. For example, a mask holding the first and third Day bits yields the
                // Monday and Wednesday texts.
                if (((int)daysofWeek.GetValue(i) & SelectedTask.TimeTask.RepeadWeekDays) != 0)
                {
                    daynames.Add(weeks[i]);
                }
            }
            TimeDesc = GetTimeDesc(daynames);
        }

        private List<string> GetWeeks()
        {
            List<string> weeks = new List<string>();
            // Order is fixed Monday to Sunday and must match the index pairing in
            // SetTimeSettingDisc; a missing or non-string resource adds null.
            weeks.Add(Application.Current.FindResource("WeekMonTx") as string);
            weeks.Add(Application.Current.FindResource("WeekTueTx") as string);
            weeks.Add(Application.Current.FindResource("WeekWedTx") as string);
            weeks.Add(Application.Current.FindResource("WeekThurTx") as string);
            weeks.Add(Application.Current.FindResource("WeekFirTx") as string);
            weeks.Add(Application.Current.FindResource("WeekSatTx") as string);
            weeks.Add(Application.Current.FindResource("WeekSunTx") as string);
            return weeks;
        }

        private string GetTimeDesc(List<string> selectDay)
        {
            // StopTime is in seconds and is shown as a duration, e.g. 5400 becomes 01:30:00.
            TimeSpan sTime = TimeSpan.FromSeconds(SelectedTask.TimeTask.StopTime);
            // The end-date line appears only when NotContinue is set and some weekday repeats.
            // Duration appears only when TimeLimit is set. A zero mask shows the no-repeat text
            // instead of day names.
            return $"{Application.Current.FindResource("StartDate2Tx") as string}: {SelectedTask.TimeTask.StartDate}," +
                $"{((!SelectedTask.TimeTask.NotContinue || SelectedTask.TimeTask.RepeadWeekDays == 0) ? "" : $"\n{Application.Current.FindResource("EndDate2Tx") as string}: {SelectedTask.TimeTask.StopDate},")}" +
                $"\n{Application.Current.FindResource("StartTime2Tx") as string}: {SelectedTask.TimeTask.StartTime}," +
                $"{(SelectedTask.TimeTask.TimeLimit ? $"\n{Application.Current.FindResource("Duration") as string}: {sTime}," : "")}" +
                $"\n{Application.Current.FindResource("RepTx") as string}: {(SelectedTask.TimeTask.RepeadWeekDays != 0 ? string.Join(',', selectDay) : Application.Current.FindResource("NoRepTx") as string)}";
        }
        #endregion


        public string ControlDesc
        {
            get => _controlDesc;
            set => SetProperty(ref _controlDesc, value);
        }

        private void SetControlDesc()
        {
            ControlDesc = "";
            if (SelectedTask == null)
                return;
            // PowerOnTime is labelled in seconds and PowerOffTime in minutes; the boolean flags
            // become the localized yes/no texts, and Ramdon picks random or in-order play.
            ControlDesc = $"{ClientUtils.GetResource("FreezeOrNotTx")}:  {(SelectedTask.TimeTask.Freeze ? ClientUtils.GetResource("YES") : ClientUtils.GetResource("NO"))}\n{ClientUtils.GetResource("OnlyPowerTx")}:  {(SelectedTask.TimeTask.OnlyControlPower ? ClientUtils.GetResource("YES") : ClientUtils.GetResource("NO"))}\n{ClientUtils.GetResource("PlayOrder")}:  {(SelectedTask.TimeTask.Ramdon ? ClientUtils.GetResource("RanPlayTx") : ClientUtils.GetResource("PlayInOrder"))}\n{ClientUtils.GetResource("MainMonTimeTx")}:  {SelectedTask.TimeTask.PowerOnTime}({ClientUtils.GetResource("SecondTx")})\n{ClientUtils.GetResource("PowerOffTx")}:  {SelectedTask.TimeTask.PowerOffTime}({ClientUtils.GetResource("MinuteTx")})\n";
        }
    }
}
