using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.Utils;
using DrareVik.Protobuf;
using DrareVik.Client.GRPC;
using DrareVik.Client.Module.TimeTask.Views;
using System.Collections.ObjectModel;
using System.Windows;

namespace DrareVik.Client.Module.TimeTask.ViewModels
{
    /// <summary>
    /// Holds terminal, media and task lists for the ring page; the terminal and media lists start
    /// null until assigned, the task list is read from the server.
    /// </summary>
    public class RingPageViewModel : BindableBase
    {
        #region fields
        IRingGRPC ringGRPC;

        private ObservableCollection<TermStatus> _termList;
        private ObservableCollection<MediaData> _mediaList;
        private ObservableCollection<TimeTaskInfo> _taskList = new ObservableCollection<TimeTaskInfo>();
        private TimeTaskInfo _selectedTask;

        private DelegateCommand _createRingCmd;
        private DelegateCommand _editRingCmd;
        private DelegateCommand _createTaskCmd;
        private DelegateCommand _editTaskCmd;


        public RingPageViewModel()
        {
            // Resolved once at construction; the service must be registered before this view model
            // is created.
            this.ringGRPC = ServiceLocator.GetService<IRingGRPC>();
            LoadTasks();

        }

        #region properties


        public ObservableCollection<TermStatus> TermList
        {
            get { return _termList; }
            set
            {
                SetProperty(ref _termList, value);
            }
        }

        public ObservableCollection<MediaData> MediaList
        {
            get { return _mediaList; }
            set
            {
                SetProperty(ref _mediaList, value);
            }
        }


        public ObservableCollection<TimeTaskInfo> TaskList
        {
            get { return _taskList; }
            set
            {
                SetProperty(ref _taskList, value);
            }
        }

        public TimeTaskInfo SelectedTask
        {
            get { return _selectedTask; }
            set
            {
                SetProperty(ref _selectedTask, value);
            }
        }


        //-- 响铃任务
        public DelegateCommand CreateRingCmd
        {
            // Commands are created lazily once and then reused, so bindings always see the same
            // instance.
            get => _createRingCmd ??= new DelegateCommand(ExecuteNewRingCmd);
        }

        void ExecuteNewRingCmd()
        {

        }

        public DelegateCommand EditRingCmd
        {
            get => _editRingCmd ??= new DelegateCommand(ExecuteEditRingCmd);
        }

        void ExecuteEditRingCmd()
        {

        }


        public DelegateCommand CreateTaskCmd
        {
            get => _createTaskCmd ??= new DelegateCommand(ExecuteTaskCreateCmd);
        }

        /// <summary>
        /// Refreshes only when the editor returns an explicit true; cancel or close leaves the list
        /// untouched.
        /// </summary>
        void ExecuteTaskCreateCmd()
        {
            // A task last opened for editing elsewhere must not open here: the editor starts blank.
            ServiceLocator.GetService<TimeTaskData>().EdittingTimeTask = null;
            var taskwin = new TaskCreate();
            var dr = taskwin.ShowDialog();
            if (dr != true) return;
            UpdateView();
        }
        public DelegateCommand EditTaskCmd
        {
            get => _editTaskCmd ??= new DelegateCommand(ExecuteEditTaskCmd);
        }
        void ExecuteEditTaskCmd()
        {

        }
        #endregion

        /// <summary>
        /// Clearing runs on the UI dispatcher because ObservableCollection changes must happen on
        /// its owning thread; the list is then read again from the server.
        /// </summary>
        private void UpdateView()
        {
            var dataserver = ServiceLocator.GetService<MemoryDataService>();
            Application.Current.Dispatcher.Invoke(() =>
            {
                TaskList.Clear();
            });
            LoadTasks();
        }

        /// <summary>
        /// Adds the server's timed tasks to TaskList.
        /// </summary>
        private async void LoadTasks()
        {
            TaskList.AddRange(await ringGRPC.GetAllTask());
        }
        #endregion
    }
}
