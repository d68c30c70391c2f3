/*
 * Backs a dialog that creates or edits a trigger task and saves it through a gRPC task service.
 * When the dialog opens, the fields are loaded from a passed-in TriggerTaskInfo, and the shared
 * MemoryDataService tree nodes are ticked to match its targets; with no task passed in, the dialog
 * is in create mode. The commands build the ordered media list. Confirm validates the input,
 * writes every field, target and media link into the task, sends it, and closes the dialog with
 * the outcome. The DelayTime/PowerOnTime pair and the OnlyControlPower/Alarm pair each keep a rule
 * between their two values through their setters.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Events;
using Prism.Ioc;
using Prism.Services.Dialogs;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Events;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using DrareVik.Client.Controls.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace DrareVik.Client.Module.Alarm.ViewModels
{
    /// <summary>
    /// 触发任务编辑-ViewModel
    /// </summary>
    public partial class TiggerTaskCreateViewModel : ObservableObject, IDialogAware
    {
        [ObservableProperty]
        public string title;

        [ObservableProperty]
        private MemoryDataService dataService;

        [ObservableProperty]
        private TriggerTaskInfo triggerTask;

        [ObservableProperty]
        private string name;

        private int delayTime;

        [ObservableProperty]
        private int stopTime;

        /// <summary>
        /// 播放结束后停留最后一帧
        /// </summary>
        [ObservableProperty]
        private bool freeze;

        /// <summary>
        /// New tasks start with this default; opening an existing task overwrites it.
        /// </summary>
        [ObservableProperty]
        private int powerOffTime = 2;

        private int powerOnTime;

        /// <summary>
        /// 是否随机播放
        /// </summary>
        [ObservableProperty]
        private bool ramdon;

        private bool _controlPower;
        private bool alarm;


        /// <summary>
        /// Set on every open and read by Confirm to decide between building a new TriggerTaskInfo
        /// and updating the loaded one.
        /// </summary>
        private bool IsCreate = false;

        [ObservableProperty]
        private ObservableCollection<MediaData> fileList;

        [ObservableProperty]
        private ObservableCollection<MediaData> selectedFileList;

        /// <summary>
        /// FileList starts empty so the commands and Confirm can use it in create mode without a
        /// null check.
        /// </summary>
        public TiggerTaskCreateViewModel()
        {
            DataService = ServiceLocator.GetService<MemoryDataService>();

            FileList = new ObservableCollection<MediaData>();
        }

        public event Action<IDialogResult> RequestClose;

        public bool CanCloseDialog()
        {
            // Always true, so the dialog may be closed at any moment, including while Confirm is
            // still awaiting the server.
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // Without the parameter, TriggerTask keeps its previous value, which is null on a new
            // view model, and that leads to create mode below.
            if (parameters.TryGetValue<TriggerTaskInfo>("TriggerTask", out TriggerTaskInfo _triggerTask))
                TriggerTask = _triggerTask;

            if (TriggerTask is not null)
            {
                Name = TriggerTask.Name;
                Ramdon = TriggerTask.Ramdon;
                PowerOffTime = TriggerTask.PowerOffTime;
                // PowerOnTime is set before DelayTime, so its setter may first raise DelayTime.
                // For example, with stored values 3 and 10, DelayTime goes to 3 and then to 10; a
                // stored DelayTime lower than PowerOnTime would pull PowerOnTime back down.
                PowerOnTime = TriggerTask.PowerOnTime;
                // If both flags were stored as true, the Alarm assignment that follows clears
                // OnlyControlPower, so Alarm wins.
                OnlyControlPower = TriggerTask.OnlyControlPower;
                Alarm = TriggerTask.Alarm;
                DelayTime = TriggerTask.DelayTime;
                StopTime = TriggerTask.StopTime;
                Freeze = TriggerTask.Freeze;
                FileList = new ObservableCollection<MediaData>();
                // The media are taken from the task's media links; FileList is rebuilt here so
                // media left from an earlier open are discarded.
                FileList.AddRange(TriggerTask.TaskMedias.Select(m => m.Media));
                if (TriggerTask.TargetType == TargetType.Term)
                {
                    DataService.IsTerm = true;
                    foreach (var item in DataService.TreeTermNodes)
                    {
                        // Every tree node is set explicitly, ticked or unticked, so ticks left in
                        // the shared data service by a previous dialog do not carry over.
                        if (TriggerTask.TaskTerms.Select(t => t.TermId).Contains(item.TermInfo.Id))
                        {
                            item.IsChecked = true;
                        }
                        else
                        {
                            item.IsChecked = false;
                        }
                    }
                }
                else if (TriggerTask.TargetType == TargetType.Group)
                {
                    DataService.IsGroup = true;
                    foreach (var item in DataService.TreeGroupNodes)
                    {
                        if (TriggerTask.TaskGroups.Select(t => t.GroupId).Contains(item.GroupData.Id))
                        {
                            item.IsChecked = true;
                        }
                        else
                        {
                            item.IsChecked = false;
                        }
                    }
                }
                else
                {
                    // Any target type other than Term or Group is treated as all devices, and
                    // every node in both trees is unticked.
                    DataService.IsAll = true;
                    foreach (var item in DataService.TreeGroupNodes)
                    {
                        item.IsChecked = false;
                    }
                    foreach (var item in DataService.TreeTermNodes)
                    {
                        item.IsChecked = false;
                    }
                }
                IsCreate = false;
            }
            else
            {
                IsCreate = true;
            }
        }

        /// <summary>
        /// 播放后延迟时间
        /// </summary>
        public int DelayTime
        {
            get { return delayTime; }
            set
            {
                SetProperty(ref delayTime, value);
                // This runs even when the value is unchanged and keeps PowerOnTime no greater than
                // DelayTime; for example, lowering DelayTime to 2 while PowerOnTime is 8 lowers
                // PowerOnTime to 2.
                if (PowerOnTime > DelayTime)
                {
                    PowerOnTime = DelayTime;
                }
            }
        }

        /// <summary>
        /// 播放前上电通信时间
        /// </summary>
        public int PowerOnTime
        {
            get { return powerOnTime; }
            set
            {
                if (SetProperty(ref powerOnTime, value))
                {
                    // Raising PowerOnTime above DelayTime pushes DelayTime up to match; for
                    // example, 8 over a delay of 5 makes the delay 8. The DelayTime setter then
                    // finds them equal and stops, so the pair does not loop.
                    if (powerOnTime > DelayTime)
                        DelayTime = powerOnTime;
                }
            }
        }

        /// <summary>
        /// 仅控制开关屏
        /// </summary>
        public bool OnlyControlPower
        {
            get { return _controlPower; }
            set
            {
                // The two flags exclude each other; clearing Alarm first means the Alarm setter
                // does not call back into this one.
                if (value) this.Alarm = false;

                SetProperty(ref _controlPower, value);
                // NotPlayTask is computed from both flags, so it is announced by hand whenever
                // either flag is set.
                OnPropertyChanged(nameof(NotPlayTask));
            }
        }

        /// <summary>
        /// 是否是告警
        /// </summary>
        public bool Alarm
        {
            get { return alarm; }
            set
            {
                if (value) OnlyControlPower = false;

                SetProperty(ref alarm, value);
                OnPropertyChanged(nameof(NotPlayTask));
            }
        }

        /// <summary>
        /// 是否不是播放任务
        /// </summary>
        public bool NotPlayTask => !OnlyControlPower && !Alarm;

        /// <summary>
        /// 选择文件
        /// </summary>
        [RelayCommand]
        private void SelectMedia()
        {
            List<MediaData> result = RemoteMediaListDialog.SelectMedia();
            foreach (var item in result)
            {
                // Media are matched by Id, not by reference, so a medium that was picked again is
                // not added twice.
                if (FileList.Any(m => m.Id == item.Id))
                {
                    continue;
                }
                FileList.Add(item);
            }
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        [RelayCommand]
        private void UploadFile()
        {
            var dialogService = ServiceLocator.GetService<IDialogService>();

            dialogService.ShowDialog("UploadFileDialog", result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    if (result.Parameters.TryGetValue("Medias", out List<MediaData> medias) && medias is not null)
                    {
                        // Other listeners are told that the media store changed before the
                        // uploaded media are appended to this task.
                        ServiceLocator.GetService<IEventAggregator>().GetEvent<MediaChangeEvent>().Publish();
                        FileList.AddRange(medias);
                    }
                }
            });
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        [RelayCommand]
        private void DeleteFile(IList items)
        {
            // Matching items are copied out first, so FileList is not changed while items is still
            // being enumerated; entries that are not MediaData are ignored.
            List<MediaData> deleteMedias = new List<MediaData>();
            foreach (var item in items)
            {
                if (item is MediaData media)
                    deleteMedias.Add(media);
            }
            foreach (var item in deleteMedias)
            {
                if (FileList.Contains(item))
                {
                    FileList.Remove(item);
                }
            }
        }

        [RelayCommand]
        private async Task Confirm()
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                ConfirmDialog.Confirm("请输入任务名称");
                return;
            }
            // Media are required only for a play task, that is, when neither OnlyControlPower nor
            // Alarm is set.
            if (!OnlyControlPower && !Alarm && (FileList == null || FileList.Count == 0))
            {
                ConfirmDialog.Confirm(Application.Current.FindResource("SelectAMedia").ToString());
                return;
            }

            // The term and group checks both count the data service's checked nodes, and only the
            // mode that is currently active triggers its message.
            if (DataService.IsTerm && DataService.CheckedTreeNodes.Count <= 0)
            {
                ConfirmDialog.Confirm(Application.Current.FindResource("SelectATerm").ToString());
                return;
            }

            if (DataService.IsGroup && DataService.CheckedTreeNodes.Count <= 0)
            {
                ConfirmDialog.Confirm(Application.Current.FindResource("SelectAGroup").ToString());
                return;
            }

            if (IsCreate)
            {
                // In edit mode the loaded object is updated in place, so the caller that passed it
                // in sees the changes even if saving fails.
                TriggerTask = new TriggerTaskInfo();
            }

            TriggerTask.Alarm = Alarm;
            TriggerTask.DelayTime = DelayTime;
            TriggerTask.StopTime = StopTime;
            TriggerTask.Freeze = Freeze;
            TriggerTask.Ramdon = Ramdon;
            TriggerTask.OnlyControlPower = OnlyControlPower;
            TriggerTask.PowerOffTime = PowerOffTime;
            TriggerTask.PowerOnTime = PowerOnTime;
            TriggerTask.Name = Name;
            // An edited task gets its targets and media anew, not added to the stored ones.
            TriggerTask.TaskTerms.Clear();
            TriggerTask.TaskGroups.Clear();
            TriggerTask.TaskMedias.Clear();

            // TaskTerms and TaskGroups store the same checked nodes, read as terms or as groups
            // depending on the active mode; in the all mode no target links are written.
            if (DataService.IsTerm)
            {
                TriggerTask.TargetType = TargetType.Term;
                foreach (var item in DataService.CheckedTreeNodes)
                {
                    TriggerTask.TaskTerms.Add(new TriggerTaskTerm()
                    {
                        TaskId = TriggerTask.Id,
                        TermId = item.TermInfo.Id
                    });
                }
            }
            else if (DataService.IsGroup)
            {
                TriggerTask.TargetType = TargetType.Group;
                foreach (var item in DataService.CheckedTreeNodes)
                {
                    TriggerTask.TaskGroups.Add(new TriggerTaskGroup()
                    {
                        TaskId = TriggerTask.Id,
                        GroupId = item.GroupData.Id
                    });
                }
            }
            else
            {
                TriggerTask.TargetType = TargetType.All;
            }

            // The position in FileList becomes the playback order and is written both to the
            // MediaData and to its link; three files get indices 0, 1 and 2.
            for (int i = 0; i < FileList.Count; i++)
            {
                FileList[i].Index = i;
                TriggerTask.TaskMedias.Add(new TriggerTaskMedia()
                {
                    MediaId = FileList[i].Id,
                    TaskId = TriggerTask.Id,
                    Index = i
                });
            }

            ITaskGRPC grpc = ServiceLocator.GetService<ITaskGRPC>();

            // The same insert call is used for both new and edited tasks.
            var res = await grpc.InsertTriggerTaskAsync(TriggerTask);

            // A non-null reply closes the dialog with OK and hands back the task object. Otherwise
            // the dialog closes with No, and the caller receives no task.
            if (res is not null)
            {
                var result = new DialogResult(ButtonResult.OK, new DialogParameters()
                {
                    { "TriggerTask", TriggerTask }
                });
                RequestClose?.Invoke(result);
            }
            else
            {
                RequestClose?.Invoke(new DialogResult(ButtonResult.No));
            }
        }
    }
}
