/*
 * Code-behind for the task list page. It takes its TaskPageViewModel from the service locator,
 * runs LoadedCommand whenever the page loads and forwards list selection changes to
 * OnSelectionChanged. Its public helpers open TaskCreate as a modal dialog and ask for
 * confirmation through ConfirmDialog. They also build localized weekday names and a text summary
 * of a task's schedule from application resources.
 */
using Prism.Events;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.Utils;
using DrareVik.Protobuf;
using DrareVik.Client.GRPC;
using Google.Protobuf.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DrareVik.Client.Module.TimeTask.ViewModels;

namespace DrareVik.Client.Module.TimeTask.Views
{
    public partial class TaskPage : UserControl
    {
        public TaskPage()
        {
            InitializeComponent();
            DataContext = ServiceLocator.GetService<TaskPageViewModel>();
            // This runs on every Loaded event, not only the first one.
            Loaded += (s, e) => (DataContext as TaskPageViewModel)?.LoadedCommand.Execute();
        }
        public bool EditTask()
        {
            var diag = new TaskCreate();
            // Any exception from assigning Owner is ignored, so the dialog still opens and keeps
            // the main-window owner set by its constructor.
            try
            {
                diag.Owner = Window.GetWindow(this);
            }
            catch (Exception) { }

            return diag.ShowDialog() == true;
        }
        public bool GreateTask()
        {
            var diag = new TaskCreate();
            // Unlike EditTask, this keeps the application main window as owner.
            return diag.ShowDialog() == true;
        }
        private void TaskLists_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as TaskPageViewModel)?.OnSelectionChanged.Execute();
        }
        /// <summary>
        /// Monday comes first and Sunday last; FindResource throws for a missing key, and an entry
        /// is null when the resource is not a string.
        /// </summary>
        public List<string> getWeeks()
        {
            var weeks = new List<string>();
            weeks.Add(Application.Current.FindResource("WeekMonTx") as string);
            weeks.Add(Application.Current.FindResource("WeekTueTx") as string);
            weeks.Add(Application.Current.FindResource("WeekWedTx") as string);
            weeks.Add(Application.Current.FindResource("WeekThurTx") as string);
            weeks.Add(Application.Current.FindResource("WeekFirTx") as string);
            weeks.Add(Application.Current.FindResource("WeekSatTx") as string);
            weeks.Add(Application.Current.FindResource("WeekSunTx") as string);
            return weeks;
        }
        public string getTimeDesc(TimeTaskInfo SelectedTask, List<string> selectDay)
        {
            // Each part is written as "label:value,". The end-date line appears only when
            // NotContinue is true and RepeadWeekDays is nonzero, and the end-time line only when
            // TimeLimit is true. For example, with RepeadWeekDays 0 and TimeLimit false the result
            // has three lines: start date, start time, and the repeat label followed by the
            // no-repeat text. selectDay is comma-joined only when RepeadWeekDays is nonzero.
            return $"{Application.Current.FindResource("StartDate2Tx") as string}:{SelectedTask.StartDate}," +
                    $"{(SelectedTask.NotContinue == true && SelectedTask.RepeadWeekDays != 0 ? $"\n{Application.Current.FindResource("EndDate2Tx") as string}:{SelectedTask.StopDate}," : "")}\n" +
                    $"{Application.Current.FindResource("StartTime2Tx") as string}:{SelectedTask.StartTime}," +
                    $"{(SelectedTask.TimeLimit ? $"\n{Application.Current.FindResource("EndTime2Tx") as string}:{SelectedTask.StopTime}," : "")}\n" +
                    $"{Application.Current.FindResource("RepTx") as string}:" +
                    $"{(SelectedTask.RepeadWeekDays != 0 ? string.Join(',', selectDay) : Application.Current.FindResource("NoRepTx") as string)}";

        }

        #region 数据变更事件
        public bool isConfirmDel()
        {
            var win = Window.GetWindow(this);
            // Only an explicit true from the dialog counts as confirmation; cancel or null mean
            // no.
            return ConfirmDialog.Confirm(ConfirmDialog.DialogType.DelTask) == true;
        }
        public bool Confirm(string message)
        {
            return ConfirmDialog.Confirm(ConfirmDialog.DialogType.Message, message) == true;
        }

        private void StackPanel_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A copy of the wheel input is raised as a MouseWheel event on the sender with the
            // same delta, so that element and its ancestors receive it. The original preview event
            // is not marked handled and keeps routing.
            var e2 = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            e2.RoutedEvent = MouseWheelEvent;
            e2.Source = sender;
            (sender as FrameworkElement).RaiseEvent(e2);
        }
        #endregion
    }
}
