/*
 * Backs a Prism dialog that creates or edits a timed ring task. It keeps the form fields as
 * observable properties and fills them on load, either from the task being edited in the shared
 * TimeTaskData or from a new TimeTaskInfo; on confirm it writes them back into RingTask. The
 * target terms or groups come from the shared MemoryDataService tree nodes: its IsTerm, IsGroup or
 * IsAll mode and its checked nodes decide the task's target. Media are gathered into FileList from
 * the remote picker or the upload dialog, and list order becomes each TaskMedia Index. Loaded must
 * run before Confirm, because it creates RingTask and sets IsCreate, which chooses between
 * SaveTask and UpdateTask.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareVik.Client.Controls.Views;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Events;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database.Entity.ValueObject;
using DrareVik.Client.GRPC;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using DrareVik.Client.Module.TimeTask.Models;
using DrareVik.Client.Module.TimeTask.Views;
using DrareVik.Protobuf;

namespace DrareVik.Client.Module.TimeTask.ViewModels
{
    public partial class TaskCreateViewModel : ObservableObject, IDialogAware
    {
        private IRingGRPC ringGRPC;
        private IMediaGRPC mediaGRPC;
        private IFileTransferGrpc fileTransfer;

        [ObservableProperty]
        private MemoryDataService dataService;

        /// <summary>
        /// Shared holder whose EdittingTimeTask, when set, switches Loaded into edit mode.
        /// </summary>
        private TimeTaskData taskData;

        private IEventAggregator eventAggregator;

        [ObservableProperty]
        private bool freeze;
        [ObservableProperty]
        private bool onlyControlPower;

        [ObservableProperty]
        private int priority;
        [ObservableProperty]
        private bool ramdon ;
        [ObservableProperty]
        private string taskName;

        [ObservableProperty]
        private ObservableCollection<MediaData> fileList;

        [ObservableProperty]
        private MediaData selectFile;

        [ObservableProperty]
        private int powerOnTime = 30;

        [ObservableProperty]
        private int powerOffTime = 2;
        /// <summary>
        /// Starts at 255 for a new task; Loaded overwrites it with the stored volume when editing.
        /// </summary>
        [ObservableProperty]
        private int volume = 0xff;

        [ObservableProperty]
        private TimeTaskInfo ringTask;
        /// <summary>
        /// True only for a new task; it selects SaveTask over UpdateTask and is passed to
        /// TimeSettingDialog.
        /// </summary>
        private bool IsCreate = false;


        [ObservableProperty]
        private int maxVolume;

        [ObservableProperty]
        private string timeSettingDisc = "";

        /// <summary>
        /// Gate checked by Confirm; a new task stays blocked until the time dialog returns OK,
        /// while an edited task starts as true.
        /// </summary>
        private bool timeOk = false;

        
        /// <summary>
        /// Services are resolved here rather than injected, so the view model can be built with no
        /// constructor arguments.
        /// </summary>
        public TaskCreateViewModel()
        {
            FileList = new ObservableCollection<MediaData>();
            ringGRPC = ServiceLocator.GetService<IRingGRPC>();
            fileTransfer = ServiceLocator.GetService<IFileTransferGrpc>();
            mediaGRPC = ServiceLocator.GetService<IMediaGRPC>();
            DataService = ServiceLocator.GetService<MemoryDataService>();
            taskData = ServiceLocator.GetService<TimeTaskData>();
            eventAggregator = ServiceLocator.GetService<IEventAggregator>();
        }

        public string Title { get; set; }
        public event Action<IDialogResult> RequestClose;

        public bool CanCloseDialog() { return true; }

        public void OnDialogClosed() { }

        public void OnDialogOpened(IDialogParameters keys) { if (keys.TryGetValue("IsCreate", out bool? create)) { } }

        /// <summary>
        /// Runs when the dialog loads. It reads the MaxVolume system config, then either mirrors an
        /// existing task into the form and the tree check states, or starts a blank task dated
        /// today.
        /// </summary>
        [RelayCommand]
        private async void Loaded(object Dialog)
        {
            var configGRPC = ServiceLocator.GetService<ISysConfGRPC>();
            var configs=await configGRPC.GetSysConfigs("MaxVolume");
            // Only the first config entry is used; int.Parse throws if its value is not numeric.
            if (configs!=null&&configs.Count>0){ MaxVolume = int.Parse(configs[0].Value); }

            // Edit mode works on the object returned by Clone, so the form edits RingTask rather
            // than EdittingTimeTask directly.
            if (taskData.EdittingTimeTask != null)
            {
                RingTask = taskData.EdittingTimeTask.Clone();
                TaskName = RingTask.Name;
                Ramdon = RingTask.Ramdon;
                Priority = RingTask.Priority;
                PowerOnTime = RingTask.PowerOnTime;
                PowerOffTime = RingTask.PowerOffTime;
                OnlyControlPower = RingTask.OnlyControlPower;
                Volume = RingTask.Volume;
                Freeze = RingTask.Freeze;
                if (FileList == null) FileList = new();
                // Media are appended in TaskMedias order, which Confirm later turns back into
                // Index values.
                FileList.AddRange(RingTask.TaskMedias.Select(m => m.Media));

                // Each tree node is set explicitly to checked or unchecked, so checks left over
                // from a previous dialog use do not carry into this task's target set.
                if (RingTask.TargetType == TargetType.Term)
                {
                    DataService.IsTerm = true;
                    foreach (var term in DataService.TreeTermNodes)
                    {

                        if (RingTask.TaskTerms.Select(t => t.TermId).Contains(term.TermInfo.Id))
                        {
                            term.IsChecked = true;
                        }
                        else
                        {
                            term.IsChecked = false;
                        }
                    }
                }
                else if (RingTask.TargetType == TargetType.Group)
                {
                    DataService.IsGroup = true;
                    foreach (var group in DataService.TreeGroupNodes)
                    {
                        if (RingTask.TaskGroups.Select(g => g.GroupId).Contains(group.GroupData.Id))
                        {
                            group.IsChecked = true;
                        }
                        else
                        {
                            group.IsChecked = false;
                        }
                    }

                }
                else
                {
                    // An All target clears both trees, so no stale checked nodes remain.
                    DataService.IsAll = true;
                    foreach (var group in DataService.TreeGroupNodes) group.IsChecked = false;
                    foreach (var term in DataService.TreeTermNodes) term.IsChecked = false;
                }


                // An existing task already has a schedule, so its summary is built now and timeOk
                // is set without reopening the time dialog.
                SetTimeSettingDisc();
                IsCreate = false;
                timeOk = true;
            }
            else
            {
                // StartTime gets the full current date-time string, while the start and stop dates
                // both get today in yyyy-MM-dd form.
                RingTask = new TimeTaskInfo();
                var date = DateTime.Now;
                RingTask.StartTime = date.ToString();
                RingTask.StartDate = date.ToString(@"yyyy-MM-dd");
                RingTask.StopDate = date.ToString(@"yyyy-MM-dd");
                IsCreate = true;
            }
        }
        /// <summary>
        /// Removes the media selected in the ListView passed as the command parameter; any other
        /// parameter type removes nothing.
        /// </summary>
        [RelayCommand]
        private void Delete(object parameter)
        {
            var rmfiles = GetSelectedMedia(parameter as ListView);
            foreach (var m in rmfiles)
            {
                if (FileList.Contains(m)) FileList.Remove(m);
            }
        }
        /// <summary>
        /// Items are cast with as, so each selected item that is not a MediaData is added as null.
        /// </summary>
        List<MediaData> GetSelectedMedia(ListView listView)
        {
            if (listView == null) return new List<MediaData>();
            var ret = new List<MediaData>();
            foreach (var selectItem in listView.SelectedItems)
            {
                var media = selectItem as MediaData;
                ret.Add(media);
            }
            return ret;
        }
        [RelayCommand]
        private void SelectMedia()
        {
            var result = RemoteMediaListDialog.SelectMedia();
            foreach (var item in result)
            {
                // Duplicates are skipped by Id, so picking an already listed media leaves a single
                // entry.
                if (FileList.Any(m => m.Id == item.Id))
                {
                    continue;
                }
                FileList.Add(item);
            }
        }
        /// <summary>
        /// Opens UploadFileDialog; on OK, the returned media are announced through MediaChangeEvent
        /// and then appended.
        /// </summary>
        [RelayCommand]
        private void UploadFile()
        {
            IDialogService dialogService = ServiceLocator.GetService<IDialogService>();
            dialogService.ShowDialog("UploadFileDialog", (result) =>
                     {
                         if (result.Result == ButtonResult.OK)
                         {
                             if (result.Parameters.TryGetValue<List<MediaData>>("Medias", out List<MediaData> medias))
                             {
                                 if (medias != null) { 
                                     ServiceLocator.GetService<IEventAggregator>().GetEvent<MediaChangeEvent>().Publish(); 
                                     // These are appended without the Id check that SelectMedia
                                     // applies.
                                     FileList.AddRange(medias);
                                 }
                             }
                         }
                     });
        }
        /// <summary>
        /// Validation runs in this order: name, media (unless the task is power-control only), a
        /// checked term or group in the matching mode, then the time setup. The first failure shows
        /// its message and nothing is saved.
        /// </summary>
        [RelayCommand]
        private async void Confirm(object parameter)
        {
            if (string.IsNullOrWhiteSpace(TaskName))
            {
                ConfirmDialog.Confirm(Application.Current.FindResource("TaskNameTipTx").ToString());
                return;
            }
            //非断电任务时必须添加文件
            if (!OnlyControlPower && (FileList == null || FileList.Count == 0))
            {
                ConfirmDialog.Confirm(Application.Current.FindResource("SelectAMedia").ToString());
                return;
            }

            if (DataService.IsTerm && DataService.CheckedTreeNodes.Count == 0)
            {
                ConfirmDialog.Confirm(Application.Current.FindResource("SelectATerm").ToString());
                return;
            }
            if (DataService.IsGroup && DataService.CheckedTreeNodes.Count == 0)
            {
                ConfirmDialog.Confirm(Application.Current.FindResource("SelectAGroup").ToString());
                return;
            }
            if (!timeOk)
            {
                ConfirmDialog.Confirm(Application.Current.FindResource("ConfigTime").ToString());
                return;
            }
            RingTask.Name = TaskName;
            RingTask.Freeze = Freeze;
            RingTask.OnlyControlPower = OnlyControlPower;
            RingTask.PowerOnTime = PowerOnTime;
            RingTask.Volume = Volume;
            RingTask.Ramdon = Ramdon;
            RingTask.PowerOffTime = PowerOffTime;
            RingTask.Priority = Priority;

            // All three child lists are rebuilt from the current form, so only the active target
            // mode's entries remain.
            RingTask.TaskTerms.Clear();
            RingTask.TaskGroups.Clear();
            RingTask.TaskMedias.Clear();

            if (DataService.IsTerm)
            {
                RingTask.TargetType = TargetType.Term;
                foreach (GroupOrTermTreeNode term in DataService.CheckedTreeNodes)
                {
                    RingTask.TaskTerms.Add(new TaskTerm()
                    {
                        TaskId = this.RingTask.Id,
                        TermId = term.TermInfo.Id
                    });
                }
            }else if (DataService.IsGroup)
            {
                RingTask.TargetType = TargetType.Group;
                foreach (GroupOrTermTreeNode group in DataService.CheckedTreeNodes)
                {
                    RingTask.TaskGroups.Add(new TaskGroup()
                    {
                        TaskId = this.RingTask.Id,
                        GroupId = group.GroupData.Id
                    });
                }
            }
            else
            {
                RingTask.TargetType = TargetType.All;
            }

            // Index follows FileList order. For example, three files give Index values 0, 1 and 2,
            // written to both the MediaData and the TaskMedia.
            for (int i = 0;i< FileList.Count;i++)
            {
                FileList[i].Index = i;
                RingTask.TaskMedias.Add(new TaskMedia()
                {
                    MediaId = FileList[i].Id,
                    TaskId = RingTask.Id,
                    Index=i,
                });
            }

            // IsCreate decides between insert and update.
            bool success = false;
            if (IsCreate)
            {
                success = await ringGRPC.SaveTask(RingTask);
            }
            else
            {
                success = await ringGRPC.UpdateTask(RingTask);
            }
            // The window's DialogResult reports the save result to whoever opened it; a non-Window
            // parameter leaves the dialog open.
            if (parameter is Window window) { window.DialogResult = success; window.Close(); }
        }
        /// <summary>
        /// Builds the localized one-line schedule summary shown in TimeSettingDisc.
        /// </summary>
        private void SetTimeSettingDisc()
        {
            if (RingTask == null) return;
            var settingDisc = new TimeSettingDisc();
            settingDisc.DayNames = getWeeks().ToArray();
            settingDisc.startDate = getstartData();
            settingDisc.stopDate = getstopDate();
            settingDisc.startTime = getstartTime();
            settingDisc.stopTime = getstopTime();
            settingDisc.repeated = getrepeated();
            settingDisc.notRepeated = getnotRepeated();

            var dayNames = settingDisc.DayNames;
            var days= Enum.GetValues(typeof(Day));
            List<string> selectedDays=new List<string>();
            // Day values are matched to dayNames by position, so this relies on the Day enum
            // listing Monday through Sunday in the same order as getWeeks. For example, if the
            // first and third Day values are 1 and 4 and RepeadWeekDays is 5, the first and third
            // names are shown.
            for (int i=0;i<days.Length;i++)
            {
                if (((int)days.GetValue(i) & RingTask.RepeadWeekDays) == 0)
                {
                    //do nothing
                }
                else
                {
                    selectedDays.Add(dayNames[i]);
                }
            }

            var stopTimeHour = RingTask.StopTime / 3600;
            var stopTimeMinu = (RingTask.StopTime % 3600) / 60;
            var stopTimeSec = (RingTask.StopTime % 3600) % 60;

            // StopTime is in seconds and is shown as a TimeSpan, so 5400 appears as 01:30:00.
            var ts = TimeSpan.FromSeconds(RingTask.StopTime);
            var tsStr = ts.ToString();

            // The stop date appears only when NotContinue is set and at least one weekday repeats.
            // The duration appears only when TimeLimit is set. A zero weekday mask shows the
            // not-repeated label.
            TimeSettingDisc = $"{settingDisc.startDate}：{RingTask.StartDate}，{(RingTask.NotContinue&&RingTask.RepeadWeekDays!=0?settingDisc.stopDate + "："+RingTask.StopDate+",":"")}" +
                $"{settingDisc.startTime}：{RingTask.StartTime}，{(RingTask.TimeLimit ? $"{settingDisc.stopTime}：{tsStr}，":"")}" +
                $"{settingDisc.repeated}：{(RingTask.RepeadWeekDays == 0 ? settingDisc.notRepeated : string.Join(',',selectedDays)) ?? ""}";
        }

        /// <summary>
        /// The order must stay Monday to Sunday, because SetTimeSettingDisc indexes this list with
        /// the Day enum position.
        /// </summary>
        public List<string> getWeeks()
        {
            List<string> weeks=new List<string>();
            weeks.Add(Application.Current.FindResource("WeekMonTx") as string);
            weeks.Add(Application.Current.FindResource("WeekTueTx") as string);
            weeks.Add(Application.Current.FindResource("WeekWedTx") as string);
            weeks.Add(Application.Current.FindResource("WeekThurTx") as string);
            weeks.Add(Application.Current.FindResource("WeekFirTx") as string);
            weeks.Add(Application.Current.FindResource("WeekSatTx") as string);
            weeks.Add(Application.Current.FindResource("WeekSunTx") as string);
            return weeks;
        }
        public string getstartData()
        {
            return Application.Current.FindResource("StartDate2Tx") as string;
        }
        public string getstopDate()
        {
            return Application.Current.FindResource("EndDate2Tx") as string;
        }
        public string getstartTime()
        {
            return Application.Current.FindResource("StartTime2Tx") as string;
        }
        /// <summary>
        /// The stop-time label reads the Duration resource, matching the TimeSpan duration that the
        /// summary prints.
        /// </summary>
        public string getstopTime()
        {
            return Application.Current.FindResource("Duration") as string;
        }
        public string getrepeated()
        {
            return Application.Current.FindResource("RepTx") as string;
        }
        public string getnotRepeated()
        {
            return Application.Current.FindResource("NoRepTx") as string;
        }


        /// <summary>
        /// Opens TimeSettingDialog with the current RingTask and mode. On OK, it marks the time as
        /// configured and rebuilds the summary from RingTask's current values.
        /// </summary>
        [RelayCommand]
        private void TimeConf(object dialog)
        {
            IDialogService dialogService = ServiceLocator.GetService<IDialogService>();
            dialogService.ShowDialog("TimeSettingDialog",new DialogParameters()
            {
                { $"IsCreate", IsCreate },
                { $"TimeTask", RingTask }
            }, (r) =>
            {
                if (r.Result == ButtonResult.OK)
                {
                    if (r.Parameters.TryGetValue("TimeTask", out TimeTaskInfo timeTask))
                    {

                    }
                    timeOk = true;
                    this.SetTimeSettingDisc();
                }
            });
        }
    }
}
