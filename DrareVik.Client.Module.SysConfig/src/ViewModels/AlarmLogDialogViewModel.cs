/*
 * Shows the alarm log one page at a time, loaded over gRPC, and handles the pager buttons of that
 * list. The constructor resolves the shared data service and the gRPC client from the service
 * locator, then loads page 1 at once. Each pager command first moves PageIndex and then reloads.
 * The reload replaces the collection contents and overwrites the paging totals with the values the
 * server returns. Loads are async void and not awaited, so a command returns before its data
 * arrives.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Prism.Commands;
using Prism.Mvvm;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DrareVik.Client.Module.SysConfig.ViewModels
{
    public class AlarmLogDialogViewModel : BindableBase
    {
        public AlarmLogDialogViewModel()
        {
            DataService = Core.Utils.ServiceLocator.GetService<MemoryDataService>();
            termGRPC = Core.Utils.ServiceLocator.GetService<ITermGRPC>();
            GetAlarmLogs();
        }

        private MemoryDataService? dataService;

        private ITermGRPC termGRPC;

        public MemoryDataService? DataService
        {
            get { return dataService; }
            set { SetProperty(ref dataService, value); }
        }

        #region 报警记录

        private ObservableCollection<AlarmLogDto> alarmLogs;
        
        public ObservableCollection<AlarmLogDto> AlarmLogs
        {
            get
            {
                return alarmLogs ?? (alarmLogs = new ObservableCollection<AlarmLogDto>());
            }

            set { SetProperty(ref alarmLogs, value); }
        }

        private AlarmLogDto? _selectedLog;

        public AlarmLogDto? SelectedLog
        {
            get { return _selectedLog; }
            set { SetProperty(ref _selectedLog, value); }
        }
        /// <summary>
        /// Fetches the page given by the current PageIndex and PageSize. It only touches the list
        /// and totals when the reply is non-null and reports at least one record. Otherwise the
        /// previous page stays shown.
        /// </summary>
        private async void GetAlarmLogs()
        {
            var logs=await termGRPC.GetAlarmLogs(PageIndex,PageSize);
            if (logs is not null && logs.TotalCount>0)
            {
                // Clearing through the property creates the backing collection if needed, so the
                // direct field use in the loop below never sees null.
                AlarmLogs.Clear();
                foreach (var item in logs.Items)
                {
                    // Each item comes as a packed protobuf Any and is unpacked to AlarmLogDto.
                    alarmLogs.Add(item.Unpack<AlarmLogDto>());
                }
                PageIndex = logs.PageIndex;
                TotalCount = logs.TotalCount;
                TotalPages = logs.TotalPages;

            }
            // Keeps TotalPages at least 1, so the prev, next, last and jump comparisons always
            // have a valid page to land on.
            if (TotalPages == 0)
                TotalPages = 1;
        }

        #endregion

        #region 分页器控制 

        private int _pageIndex = 1;

        public int PageIndex
        {
            get { return _pageIndex; }
            set { SetProperty(ref _pageIndex, value); }
        }

        private int _totalPages = 1;

        public int TotalPages
        {
            get { return _totalPages; }
            set { SetProperty(ref _totalPages, value); }
        }

        private int _targetIndex;

        public int TargetIndex
        {
            get { return _targetIndex; }
            set { SetProperty(ref _targetIndex, value); }
        }

        private int _totalCount;

        public int TotalCount
        {
            get { return _totalCount; }
            set { SetProperty(ref _totalCount, value); }
        }

        private int _pageSize = 20;

        public int PageSize
        {
            get { return _pageSize; }
            set { SetProperty(ref _pageSize, value); }
        }

        private List<int>? _pageSizes;

        public List<int>? PageSizes
        {
            get { return _pageSizes ?? (_pageSizes = new List<int> { 15,30 }); }
            set { SetProperty(ref _pageSizes, value); }
        }
        private DelegateCommand<string>? _controlCmd;

        public DelegateCommand<string>? PageControlCmd =>
            _controlCmd ?? (_controlCmd = new DelegateCommand<string>(ExecuteControlCmd));

        /// <summary>
        /// Takes a string from the view. Unknown strings do nothing. Commands that would not change
        /// the page return early without reloading.
        /// </summary>
        private void ExecuteControlCmd(string parameter)
        {
            switch (parameter)
            {
                case "prev":
                    if (PageIndex == 1)
                        return;
                    PageIndex--;
                    if (PageIndex < 1)
                        PageIndex = 1;
                    GetAlarmLogs();
                    break;
                case "next":
                    // On the last page, "next" stops here. The clamp below still bounds PageIndex
                    // if TotalPages shrank after a reload.
                    if (PageIndex == TotalPages)
                        return;
                    PageIndex++;
                    if (PageIndex > TotalPages)
                        PageIndex = TotalPages;
                    GetAlarmLogs();
                    break;
                // Clamps the requested page into 1..TotalPages before loading. For example, with 5
                // pages a target of 9 becomes 5, and a target of 0 becomes 1.
                case "jump":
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
                // Reloads the current page without moving the index.
                case "refresh":
                    GetAlarmLogs();
                    break;
                case "first":
                    if (PageIndex == 1)
                        return;
                    PageIndex = 1;
                    GetAlarmLogs();
                    break;
                case "last":
                    if (PageIndex == TotalPages)
                        return;
                    PageIndex = TotalPages;
                    GetAlarmLogs();
                    break;
            }
        }

        #endregion
    }
}
