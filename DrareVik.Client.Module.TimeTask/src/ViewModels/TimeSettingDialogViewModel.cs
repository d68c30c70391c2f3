/*
 * Edits one timed task in a Prism dialog. OnDialogOpened unpacks the TimeTaskInfo passed under
 * "TimeTask" into bindable fields. The step commands move the start time and duration one unit at
 * a time, with carry and wrap-around. ConfirmCmd validates the fields, writes them back into the
 * same TimeTaskInfo and closes with OK. The [ObservableProperty] fields become generated
 * properties with capitalised names, which is what the commands and the view use. While the dialog
 * is open, the weekdays are seven separate booleans; they are folded into the RepeadWeekDays mask
 * only on confirm.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Prism.Commands;
using Prism.Services.Dialogs;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Client.Module.TimeTask.Models;
using DrareVik.Protobuf;
using System;
using System.Windows;

namespace DrareVik.Client.Module.TimeTask.ViewModels;

public partial class TimeSettingDialogViewModel : ObservableObject, IDialogAware
{
    [ObservableProperty]
    public string title;

    /// <summary>
    /// The task being edited; OnDialogOpened stores the passed-in object here and ExecuteConfirmCmd
    /// writes the edited values into it before returning it.
    /// </summary>
    [ObservableProperty]
    private TimeTaskInfo timeTaskInfo;

    [ObservableProperty]
    private string taskName;

    [ObservableProperty]
    private DateTime? startDate;

    [ObservableProperty]
    private bool notContinue;

    [ObservableProperty]
    private DateTime? stopDate;

    /// <summary>
    /// Start time of day in three parts; the step commands keep hours within 0..23 and minutes and
    /// seconds within 0..59.
    /// </summary>
    [ObservableProperty]
    private int activeHour;

    [ObservableProperty]
    private int activeMinute;

    [ObservableProperty]
    private int activeSecond;

    /// <summary>
    /// Duration parts; together they equal TimeTaskInfo.StopTime in seconds, split on open and
    /// recombined on confirm.
    /// </summary>
    [ObservableProperty]
    private int durationHour;

    [ObservableProperty]
    private int durationMinute;

    [ObservableProperty]
    private int durationSecond;

    [ObservableProperty]
    private bool repeat;

    [ObservableProperty]
    private int repeatTimes = 1;

    [ObservableProperty]
    private bool monday;

    [ObservableProperty]
    private bool tuesday;

    [ObservableProperty]
    private bool wednesday;

    [ObservableProperty]
    private bool thursday;

    [ObservableProperty]
    private bool friday;

    [ObservableProperty]
    private bool saturday;

    [ObservableProperty]
    private bool sunday;

    [ObservableProperty]
    private DateTime startTime;

    [ObservableProperty]
    private DateTime stopTime;

    [ObservableProperty]
    private bool timeLimit;

    [ObservableProperty]
    private int weekdays;

    /// <summary>
    /// Command backing fields; each command is created on the first read of its property and reused
    /// afterwards.
    /// </summary>
    private DelegateCommand _activeHourAddCmd;
    private DelegateCommand _activeHourSubCmd;
    private DelegateCommand _activeMinuteAddCmd;
    private DelegateCommand _activeMinuteSubCmd;
    private DelegateCommand _activeSecondAddCmd;
    private DelegateCommand _activeSecondSubCmd;
    private DelegateCommand _durationHourAddCmd;
    private DelegateCommand _durationHourSubCmd;
    private DelegateCommand _durationMinuteAddCmd;
    private DelegateCommand _durationMinuteSubCmd;
    private DelegateCommand _durationSecondAddCmd;
    private DelegateCommand _durationSecondSubCmd;
    private DelegateCommand _repeatTimesAddCmd;
    private DelegateCommand _repeatTimesSubCmd;
    private DelegateCommand _confirmCmd;
    /// <summary>
    /// Backing field of SelAll, changed through its setter.
    /// </summary>
    private bool selAll;

    public TimeSettingDialogViewModel()
    {
    }

    #region IDialogAware

    public event Action<IDialogResult> RequestClose;

    /// <summary>
    /// No close guard: the dialog may always close.
    /// </summary>
    public bool CanCloseDialog()
    {
        return true;
    }

    public void OnDialogClosed()
    {
    }

    public void OnDialogOpened(IDialogParameters parameters)
    {
        // The window title comes from the application resources under the key TimeSetTx.
        Title = Application.Current.FindResource("TimeSetTx").ToString();

        parameters.TryGetValue("IsCreate", out bool _);
        // The parameter must exist and hold a non-null task; otherwise the else branch cancels.
        if (parameters.TryGetValue("TimeTask", out TimeTaskInfo timeTask) && timeTask is not null)
        {
            TimeTaskInfo = timeTask;
            TaskName = TimeTaskInfo.Name;
            TimeLimit = TimeTaskInfo.TimeLimit;
            // StopTime is a duration in seconds split into parts, e.g. 3725 gives 1 hour
            // (3725/3600), 2 minutes (125/60) and 5 seconds.
            DurationHour = TimeTaskInfo.StopTime / 3600;
            DurationMinute = TimeTaskInfo.StopTime % 3600 / 60;
            DurationSecond = TimeTaskInfo.StopTime % 3600 % 60;
            // Each box is checked when the mask ANDed with its Day value is non-zero; boxes are
            // only set true here, never cleared.
            if ((TimeTaskInfo.RepeadWeekDays & (int)Day.Monday) != 0) //星期一
                Monday = true;
            if ((TimeTaskInfo.RepeadWeekDays & (int)Day.Tuesday) != 0) //星期二
                Tuesday = true;
            if ((TimeTaskInfo.RepeadWeekDays & (int)Day.Wednesday) != 0) //星期三
                Wednesday = true;
            if ((TimeTaskInfo.RepeadWeekDays & (int)Day.Thursday) != 0) //星期四
                Thursday = true;
            if ((TimeTaskInfo.RepeadWeekDays & (int)Day.Friday) != 0) //星期五
                Friday = true;
            if ((TimeTaskInfo.RepeadWeekDays & (int)Day.Saturday) != 0) //星期六
                Saturday = true;
            if ((TimeTaskInfo.RepeadWeekDays & (int)Day.Sunday) != 0) //星期日
                Sunday = true;
            NotContinue = TimeTaskInfo.NotContinue;
            // Runs after the days and NotContinue are loaded; when the mask is 0 the IsRepeated
            // setter clears them again, NotContinue included, whatever the stored value.
            IsRepeated = TimeTaskInfo.RepeadWeekDays > 0;

            // StartTime is a time-of-day string, parsed once per part.
            ActiveHour = Convert.ToDateTime(TimeTaskInfo.StartTime).Hour;
            ActiveMinute = Convert.ToDateTime(TimeTaskInfo.StartTime).Minute;
            ActiveSecond = Convert.ToDateTime(TimeTaskInfo.StartTime).Second;

            StartDate = Convert.ToDateTime(TimeTaskInfo.StartDate);
            StopDate = Convert.ToDateTime(TimeTaskInfo.StopDate);
        }
        else
        {
            // With no task to edit, the dialog asks to close with Cancel and leaves every field at
            // its default.
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
            return;
        }
    }

    #endregion

    #region Time Code

    /// <summary>
    /// 启动时间 + 小时
    /// </summary>
    public DelegateCommand ActiveHourAddCmd => _activeHourAddCmd ?? (_activeHourAddCmd = new DelegateCommand(ExecuteActiveHourAddCmd));

    /// <summary>
    /// The hour wraps from 23 to 0 without carrying further.
    /// </summary>
    private void ExecuteActiveHourAddCmd()
    {
        ActiveHour++;
        if (ActiveHour > 23)
        {
            ActiveHour = 0;
        }
    }

    /// <summary>
    /// 启动时间 - 小时
    /// </summary>
    public DelegateCommand ActiveHourSubCmd => _activeHourSubCmd ?? (_activeHourSubCmd = new DelegateCommand(ExecuteActiveHourSubCmd));

    private void ExecuteActiveHourSubCmd()
    {
        ActiveHour--;
        if (ActiveHour < 0)
        {
            ActiveHour = 23;
        }
    }

    /// <summary>
    /// 启动时间 + 分钟
    /// </summary>
    public DelegateCommand ActiveMinuteAddCmd => _activeMinuteAddCmd ?? (_activeMinuteAddCmd = new DelegateCommand(ExecuteActiveMinuteAddCmd));

    /// <summary>
    /// At 59 the hour is stepped first and then minutes reset, so 10:59 becomes 11:00 and 23:59
    /// becomes 00:00.
    /// </summary>
    private void ExecuteActiveMinuteAddCmd()
    {
        ActiveMinute++;
        if (ActiveMinute > 59)
        {
            ExecuteActiveHourAddCmd();
            ActiveMinute = 0;
        }
    }

    /// <summary>
    /// 启动时间 - 分钟
    /// </summary>
    public DelegateCommand ActiveMinuteSubCmd => _activeMinuteSubCmd ?? (_activeMinuteSubCmd = new DelegateCommand(ExecuteActiveMinuteSubCmd));

    private void ExecuteActiveMinuteSubCmd()
    {
        ActiveMinute--;
        if (ActiveMinute < 0)
        {
            ExecuteActiveHourSubCmd();
            ActiveMinute = 59;
        }
    }

    /// <summary>
    /// 启动时间 + 秒
    /// </summary>
    public DelegateCommand ActiveSecondAddCmd => _activeSecondAddCmd ?? (_activeSecondAddCmd = new DelegateCommand(ExecuteActiveSecondAddCmd));

    /// <summary>
    /// Seconds carry into minutes, which may carry into hours: 23:59:59 plus one second becomes
    /// 00:00:00.
    /// </summary>
    private void ExecuteActiveSecondAddCmd()
    {
        ActiveSecond++;
        if (ActiveSecond > 59)
        {
            ExecuteActiveMinuteAddCmd();
            ActiveSecond = 0;
        }
    }

    /// <summary>
    /// 启动时间 - 秒
    /// </summary>
    public DelegateCommand ActiveSecondSubCmd => _activeSecondSubCmd ?? (_activeSecondSubCmd = new DelegateCommand(ExecuteActiveSecondSubCmd));

    /// <summary>
    /// The borrowing mirror of the add: 00:00:00 minus one second becomes 23:59:59.
    /// </summary>
    private void ExecuteActiveSecondSubCmd()
    {
        ActiveSecond--;
        if (ActiveSecond < 0)
        {
            ExecuteActiveMinuteSubCmd();
            ActiveSecond = 59;
        }
    }

    /// <summary>
    /// 持续时间 + 小时
    /// </summary>
    public DelegateCommand DurationHourAddCmd => _durationHourAddCmd ?? (_durationHourAddCmd = new DelegateCommand(ExecuteDurationHourAddCmd));

    /// <summary>
    /// Wraps to 0 once past 23, as the start hour does.
    /// </summary>
    private void ExecuteDurationHourAddCmd()
    {
        DurationHour++;
        if (DurationHour > 23)
        {
            DurationHour = 0;
        }
    }

    /// <summary>
    /// 持续时间 - 小时
    /// </summary>
    public DelegateCommand DurationHourSubCmd => _durationHourSubCmd ?? (_durationHourSubCmd = new DelegateCommand(ExecuteDurationHourSubCmd));

    private void ExecuteDurationHourSubCmd()
    {
        DurationHour--;
        if (DurationHour < 0)
        {
            DurationHour = 23;
        }
    }

    /// <summary>
    /// 持续时间 + 分钟
    /// </summary>
    public DelegateCommand DurationMinuteAddCmd => _durationMinuteAddCmd ?? (_durationMinuteAddCmd = new DelegateCommand(ExecutedurationMinuteAddCmd));

    private void ExecutedurationMinuteAddCmd()
    {
        DurationMinute++;
        if (DurationMinute > 59)
        {
            ExecuteDurationHourAddCmd();
            DurationMinute = 0;
        }
    }

    /// <summary>
    /// 持续时间 - 分钟
    /// </summary>
    public DelegateCommand DurationMinuteSubCmd => _durationMinuteSubCmd ?? (_durationMinuteSubCmd = new DelegateCommand(ExecutedurationMinuteSubCmd));

    private void ExecutedurationMinuteSubCmd()
    {
        DurationMinute--;
        if (DurationMinute < 0)
        {
            ExecuteDurationHourSubCmd();
            DurationMinute = 59;
        }
    }

    /// <summary>
    /// 持续时间 + 秒
    /// </summary>
    public DelegateCommand DurationSecondAddCmd => _durationSecondAddCmd ?? (_durationSecondAddCmd = new DelegateCommand(ExecutedurationSecondAddCmd));

    /// <summary>
    /// Same carry chain as the start time, applied to the duration parts.
    /// </summary>
    private void ExecutedurationSecondAddCmd()
    {
        DurationSecond++;
        if (DurationSecond > 59)
        {
            ExecutedurationMinuteAddCmd();
            DurationSecond = 0;
        }
    }

    /// <summary>
    /// 持续时间 - 秒
    /// </summary>
    public DelegateCommand DurationSecondSubCmd => _durationSecondSubCmd ?? (_durationSecondSubCmd = new DelegateCommand(ExecutedurationSecondSubCmd));

    private void ExecutedurationSecondSubCmd()
    {
        DurationSecond--;
        if (DurationSecond < 0)
        {
            ExecutedurationMinuteSubCmd();
            DurationSecond = 59;
        }
    }

    /// <summary>
    /// 重复次数 + 1
    /// </summary>
    public DelegateCommand RepeatTimesAddCmd => _repeatTimesAddCmd ?? (_repeatTimesAddCmd = new DelegateCommand(ExecuteRepeatTimesAddCmd));
    /// <summary>
    /// Changes the count by one per call; the field starts at 1.
    /// </summary>
    private void ExecuteRepeatTimesAddCmd()
    {
        RepeatTimes++;
    }

    /// <summary>
    /// 重复次数 - 1
    /// </summary>
    public DelegateCommand RepeatTimesSubCmd => _repeatTimesSubCmd ?? (_repeatTimesSubCmd = new DelegateCommand(ExecuteRepeatTimesSubCmd));

    private void ExecuteRepeatTimesSubCmd()
    {
        RepeatTimes--;
    }

    #endregion

    #region 确定

    public DelegateCommand ConfirmCmd => _confirmCmd ?? (_confirmCmd = new DelegateCommand(ExecuteConfirmCmd));

    /// <summary>
    /// Checks run in order (duration, dates, date order). Each failure shows a message and returns
    /// before anything is written, so TimeTaskInfo changes only when all of them pass.
    /// </summary>
    private void ExecuteConfirmCmd()
    {
        // Adds the Day value of each checked box into one mask; with no box checked it is 0, which
        // OnDialogOpened reads back as not repeated.
        int weekDay = (Monday ? (int)Day.Monday : 0x00) + (Tuesday ? (int)Day.Tuesday : 0x00) + (Wednesday ? (int)Day.Wednesday : 0x00) + (Thursday ? (int)Day.Thursday : 0x00) +
                      (Friday ? (int)Day.Friday : 0x00) + (Saturday ? (int)Day.Saturday : 0x00) + (Sunday ? (int)Day.Sunday : 0x00);

        // Builds a string such as "7:5:9" from the parts and parses it; below it is formatted back
        // as "07:05:09".
        var activeTime = Convert.ToDateTime($"{ActiveHour}:{ActiveMinute}:{ActiveSecond}");
        var duration = (DurationHour * 60 * 60) + (DurationMinute * 60) + DurationSecond;
        // A minimum applies only when TimeLimit is on: 0h 0m 59s gives 59 and is rejected, while
        // 0h 1m 0s gives 60 and passes.
        if (TimeLimit && duration < 60)//如果开启了时间限制
        {
            ConfirmDialog.Confirm("持续时间必须大于1分钟");
            return;
        }

        // A cleared date picker leaves its date null: the start date, and the stop date when the task
        // has one (NotContinue), must be chosen again before the dialog closes.
        if (StartDate == null || (NotContinue && StopDate == null))
        {
            ConfirmDialog.Confirm("请选择日期.");
            return;
        }

        // A stop date equal to the start date gives a zero difference and is accepted; only a stop
        // date before the start is rejected.
        if (NotContinue && (StopDate - StartDate) < TimeSpan.Zero)
        {
            ConfirmDialog.Confirm("结束日期必须大于开始日期.");
            return;
        }

        // Written into the object received on open, which is then returned under the same
        // "TimeTask" key the caller used to pass it in.
        TimeTaskInfo.StartTime = activeTime.ToString("HH:mm:ss");
        // StartDate is set (checked above); an unused stop date left cleared keeps the stored one.
        TimeTaskInfo.StartDate = StartDate.Value.ToString("yyyy-MM-dd");
        TimeTaskInfo.StopDate = StopDate?.ToString("yyyy-MM-dd") ?? TimeTaskInfo.StopDate;
        TimeTaskInfo.TimeLimit = TimeLimit;
        TimeTaskInfo.StopTime = duration;
        TimeTaskInfo.NotContinue = NotContinue;
        TimeTaskInfo.RepeadWeekDays = weekDay;
        // The task is stamped with the id of the user currently logged in, looked up through the
        // service locator.
        TimeTaskInfo.UserId = ServiceLocator.GetService<ILoginInfoService>().User.Id;
        DialogResult res = new DialogResult(ButtonResult.OK, new DialogParameters() { { "TimeTask", TimeTaskInfo } });
        RequestClose?.Invoke(res);
    }

    #endregion

    /// <summary>
    /// Select-all checkbox: setting it pushes the same value to all seven days; checking days one
    /// by one does not update it.
    /// </summary>
    public bool SelAll
    {
        get => selAll;
        set
        {
            SetProperty(ref selAll, value);
            Monday = SelAll;
            Tuesday = SelAll;
            Wednesday = SelAll;
            Thursday = SelAll;
            Friday = SelAll;
            Saturday = SelAll;
            Sunday = SelAll;
        }
    }

    private bool _isRepeated;

    /// <summary>
    /// Turning repetition off clears every day, SelAll and NotContinue before the flag is stored;
    /// turning it on changes nothing else.
    /// </summary>
    public bool IsRepeated
    {
        get => _isRepeated;
        set
        {
            if (!value)
            {
                Monday = value;
                Tuesday = value;
                Wednesday = value;
                Thursday = value;
                Friday = value;
                Saturday = value;
                Sunday = value;
                SelAll = value;
                NotContinue = value;
            }

            // Stored last, so the change notice for IsRepeated is raised after the dependent
            // fields are cleared.
            SetProperty(ref _isRepeated, value);
        }
    }
}
