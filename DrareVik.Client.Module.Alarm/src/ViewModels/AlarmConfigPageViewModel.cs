/*
 * Drives the alarm log page: it pages through alarm logs fetched from the terminal gRPC service
 * and lists the terminals whose device type can raise alarms. Both services come from the service
 * locator in the constructor. The Loaded command does the first load of terminals and logs. After
 * that, the logs are re-fetched when the data service raises AlarmAction and whenever a paging
 * command moves the page. The terminal list is rebuilt on each terminal change event.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Prism.Commands;
using Prism.Events;
using DrareVik.Client.Core.Events;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using DrareVik.Server.Core.Objects;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace DrareVik.Client.Module.Alarm.ViewModels
{
    public partial class AlarmConfigPageViewModel : ObservableObject
    {
        [ObservableProperty]
        private MemoryDataService dataService;
        [ObservableProperty]
        private GroupOrTermTreeNode selectedNode;
        [ObservableProperty]
        public List<GroupOrTermTreeNode> terms;
        private readonly ITermGRPC termGRPC;


        private ObservableCollection<AlarmLogDto> alarmLogs;
        public ObservableCollection<AlarmLogDto> AlarmLogs
        {
            get { return alarmLogs ?? (alarmLogs = new ObservableCollection<AlarmLogDto>()); }
            set
            {
                SetProperty(ref alarmLogs, value);
            }
        }

        private AlarmLogDto _selectedLog;
        public AlarmLogDto SelectedLog
        {
            get { return _selectedLog; }
            set
            {
                SetProperty(ref _selectedLog, value);
            }
        }

        [ObservableProperty]
        private int pageIndex = 1;
        [ObservableProperty]
        private int totalPages = 1;

        [ObservableProperty]
        private int targetIndex;

        [ObservableProperty]
        private int pageSize = 20;

        [ObservableProperty]
        private int totalCount;
        [ObservableProperty]
        private List<int> pageSizes;
        public AlarmConfigPageViewModel()
        {
            DataService = ServiceLocator.GetService<MemoryDataService>();
            termGRPC = ServiceLocator.GetService<ITermGRPC>();
            pageSizes = new List<int> { 10, 20, 30, 40 };
            // BeginInvoke queues the reload on the application dispatcher, so the bound collection
            // is changed on that thread and the code raising the event does not wait for the
            // fetch.
            DataService.AlarmAction += () =>
            {
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    GetAlarmLogs();
                });
            };
            // The alarm-capable list follows the terminals as they are added, changed or deleted.
            ServiceLocator.GetService<IEventAggregator>().GetEvent<TermChangeEvent>().Subscribe(LoadTerms);


        }


        /// <summary>
        /// Async void: callers cannot await it, so several page commands in quick succession start
        /// overlapping fetches.
        /// </summary>
        private async void GetAlarmLogs()
        {
            var logs = await termGRPC.GetAlarmLogs(PageIndex, PageSize);
            // If the reply is null or empty, the current rows and paging values stay as they were.
            if (logs != null && logs.TotalCount > 0)
            {
                AlarmLogs.Clear();
                foreach (var item in logs.Items)
                {
                    // Each item arrives packed and is unpacked into an AlarmLogDto.
                    var log = item.Unpack<AlarmLogDto>();
                    alarmLogs.Add(log);
                }
                // The page index reported by the server replaces the requested one.
                PageIndex = logs.PageIndex;
                TotalCount = logs.TotalCount;
                TotalPages = logs.TotalPages;
            }
            // Keeps TotalPages at least 1, so the "jump" clamp never sets PageIndex to 0.
            if (TotalPages == 0)
                TotalPages = 1;
        }


        private DelegateCommand loaded;
        public DelegateCommand Loaded
        {
            get =>
                loaded ?? (loaded = new DelegateCommand(ExecuteLoaded));
        }

        void ExecuteLoaded()
        {
            LoadTerms();
            GetAlarmLogs();
        }

        void LoadTerms()
        {
            // Only terminals of device type MCS1020 or MCS1010 are listed.
            Terms = DataService.TreeTermNodes.Where(x => x.TermInfo.DeviceType == DeviceType.MCS1020 || x.TermInfo.DeviceType == DeviceType.MCS1010).ToList();
        }

        private DelegateCommand<string> _controlCmd;
        public DelegateCommand<string> PageControlCmd
        {
            get =>
                _controlCmd ?? (_controlCmd = new DelegateCommand<string>(ExecuteControlCmd));
        }

        /// <summary>
        /// The parameter names the paging action. Unknown strings do nothing. Each branch that
        /// changes the page then fetches that page.
        /// </summary>
        void ExecuteControlCmd(string parameter)
        {
            switch (parameter)
            {
                case "prev":
                    // On the first page there is no fetch at all.
                    if (pageIndex == 1)
                        return;
                    PageIndex--;
                    if (PageIndex < 1)
                        PageIndex = 1;
                    GetAlarmLogs();
                    break;
                case "next":
                    // On the last page there is no fetch.
                    if (pageIndex == TotalPages)
                        return;
                    PageIndex++;
                    if (PageIndex > TotalPages)
                        PageIndex = TotalPages;
                    GetAlarmLogs();
                    break;
                case "jump":
                    // TargetIndex is clamped to 1..TotalPages before it is used. For example, with
                    // 5 pages a target of 9 becomes 5, and a target of 0 becomes 1.
                    if (TargetIndex < 1)
                    {
                        TargetIndex = 1;
                    }
                    if (TargetIndex > TotalPages)
                    {
                        TargetIndex = TotalPages;
                    }
                    PageIndex = TargetIndex;
                    GetAlarmLogs();
                    break;
                // Re-fetches the current page without moving it.
                case "refresh":
                    GetAlarmLogs();
                    break;
                case "first":
                    {
                        if (PageIndex == 1)
                            return;
                        PageIndex = 1;
                        GetAlarmLogs();
                    }
                    break;
                case "last":
                    {
                        if (pageIndex == TotalPages)
                            return;
                        PageIndex = TotalPages;
                        GetAlarmLogs();
                    }
                    break;
                default:
                    break;
            }

        }
    }
}
