/*
 * Backs a paged, filterable list of terminals. RefreshPages takes the terminal nodes from the
 * shared memory data service and keeps those whose name contains the search key and whose online
 * status matches the selected filter. It then sorts them and splits them into the cached Pages
 * list, and GetNodePage copies one cached page into Nodes for display. Search, filter, sort and
 * page-size changes reset PageIndex to 1 before rebuilding, while page navigation only moves
 * PageIndex and rereads the cache. Subscribed events rebuild the pages or open edit and
 * firmware-update dialogs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Furion.DatabaseAccessor;
using Prism.Events;
using Prism.Services.Dialogs;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Events;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Client.Module.SysConfig.Views;
using DrareVik.Protobuf;
using DrareVik.Server.Core.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace DrareVik.Client.Module.SysConfig.ViewModels;

public partial class TermPageViewModel : ObservableObject
{
    [ObservableProperty] private MemoryDataService dataService;

    [ObservableProperty] private GroupOrTermTreeNode selectedNode;

    [ObservableProperty] private int selectedIndex;

    /// <summary>
    /// Holds only the items of the page currently shown, not the whole result set.
    /// </summary>
    [ObservableProperty] private ObservableCollection<GroupOrTermTreeNode> nodes = [];

    /// <summary>
    /// Every page of the current filtered and sorted result, rebuilt as a whole by RefreshPages.
    /// </summary>
    private List<PagedList<GroupOrTermTreeNode>> Pages = [];
    private PagedList<GroupOrTermTreeNode> currentPage;

    /// <summary>
    /// Applied only when RefreshPages runs, for example through the Search command, not on each
    /// keystroke.
    /// </summary>
    [ObservableProperty] private string searchKey;

    [ObservableProperty] private ObservableCollection<OnlineStatusFilter> filters = [];
    private OnlineStatusFilter selectedFilter;
    private CancellationTokenSource cts;

    [ObservableProperty] private bool debugMode = false;

    [ObservableProperty] public System.Windows.Visibility scanBtnVis = System.Windows.Visibility.Visible;

    [ObservableProperty] public System.Windows.Visibility scaningUi = System.Windows.Visibility.Collapsed;

    [ObservableProperty] private int targetIndex;

    [ObservableProperty] private int totalCount;

    /// <summary>
    /// "Status" selects the parameterless CustomSort; any other key is passed to CustomSort as the
    /// sort key.
    /// </summary>
    private string _sortKey = "Status";
    private ILoginInfoService loginInfoService;

    [ObservableProperty] private int pageIndex = 1;

    [ObservableProperty] private int totalPages = 1;

    private int _pageSize = 20;

    [ObservableProperty] private List<int> pageSizes = [12, 20, 30, 40];

    public TermPageViewModel(IEventAggregator eventAggregator, MemoryDataService memoryDataService)
    {
        // Must be assigned before InitFilters runs, because selecting the default filter calls
        // RefreshPages, which reads DataService.
        dataService = memoryDataService;
        loginInfoService = ServiceLocator.GetService<ILoginInfoService>();

        // 订阅刷新事件
        eventAggregator.GetEvent<TermChangeEvent>().Subscribe(RefreshPages);
        // 订阅添加和删除回话事件
        eventAggregator.GetEvent<EditGroupOrTermEvent>().Subscribe(EditTermHandler);
        // 更新终端固件事件
        eventAggregator.GetEvent<UpdateTermEvent>().Subscribe(UpdateHandler);
        eventAggregator.GetEvent<OnlineStateChangeEvent>().Subscribe(OnlineStateHandler);
        InitFilters();
    }

    private void OnlineStateHandler(GroupOrTermTreeNode term)
    {
        // With no filter or the All filter every terminal is listed regardless of status, so
        // status changes never alter the page set.
        if (SelectedFilter is null || SelectedFilter.Status == OnlineStatus.All)
        {
            return;
        }

        if (term.OnlineStatus == SelectedFilter.Status)
        {
            // The term now matches the filter; rebuilding is needed only if it is not already on
            // some page.
            if (Pages.Select(p => p.Items).Any(items => items.Contains(term)))
            {
                return;
            }

            RefreshPages();
        }
        else
        {
            // The term no longer matches the filter, so it must be dropped from the pages if it is
            // listed on any of them.
            if (Pages.Select(p => p.Items).Any(items => items.Contains(term)))
            {
                RefreshPages();
            }
        }
    }

    private async void EditTermHandler(GroupOrTermTreeNode groupOrTerm)
    {
        // 排除会话设备
        if (groupOrTerm.ItemType != TargetType.Term)
            return;
        IDialogService dialog = ServiceLocator.GetService<IDialogService>();

        dialog.ShowDialog("TermConfDialog", new DialogParameters()
                                            {
                                                { "TermInfo", groupOrTerm.TermInfo }
                                            }, result =>
                                            {
                                            });
    }

    /// <summary>
    /// 按页面分离数据
    /// </summary>
    private void RefreshPages()
    {
        // 根据搜索结果做分页
        Pages.Clear();
        var searchResultsTerms = Match(DataService.TreeTermNodes, SearchKey).ToList();
        if (SelectedFilter is not null && SelectedFilter.Status is not OnlineStatus.All)
        {
            searchResultsTerms =
                searchResultsTerms.Where(t => t.OnlineStatus == SelectedFilter.Status).ToList();
        }

        if (_sortKey == "Status")
            searchResultsTerms.CustomSort(); // 告警判断排序
        else
            searchResultsTerms.CustomSort(_sortKey);

        int nodes_count = searchResultsTerms.Count();
        // Rounds up, for example 45 nodes at page size 20 give 45 / 20 + 1 = 3 pages, while 40
        // nodes give exactly 2.
        int page_count = nodes_count % PageSize > 0 ? nodes_count / PageSize + 1 : nodes_count / PageSize;
        for (int i = 1; i <= page_count; i++)
        {
            Pages.Add(searchResultsTerms.AsQueryable().ToPagedList(i, PageSize));
        }

        GetNodePage();
    }

    private void GetNodePage()
    {
        Nodes.Clear();
        if (Pages.Count < 1)
            // 按键盘单位数被删除时可能会出现此空值
            return;
        // Keeps the index valid when the result shrinks, for example page 3 of a list that now has
        // 2 pages falls back to page 1.
        if (Pages.Count < PageIndex)
            PageIndex = 1;
        var page = Pages[PageIndex - 1];
        // Syncs the bound index and totals with the values the paged list reports.
        PageIndex = page.PageIndex;
        TotalCount = page.TotalCount;
        TotalPages = page.TotalPages;

        Nodes.AddRange(page.Items);
    }

    [RelayCommand]
    private void Search()
    {
        // 每次查询都置零分页再查询
        PageIndex = 1;
        RefreshPages();
    }

    /// <summary>
    /// 模糊匹配的方法
    /// </summary>
    /// <param name="tersm"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    private IEnumerable<GroupOrTermTreeNode> Match(IList<GroupOrTermTreeNode> tersm, string key)
    {
        foreach (var term in tersm)
        {
            // A null or empty key lets every terminal through.
            if (string.IsNullOrEmpty(key))
            {
                yield return term;
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(term.Name.ToLower(), System.Text.RegularExpressions.Regex.Escape(key.ToLower())))
                yield return term;
        }
    }

    [RelayCommand]
    private void Loaded()
    {
        // Creates a fresh token source when there is none or the previous one was cancelled.
        if (cts is null || cts.IsCancellationRequested)
            cts = new CancellationTokenSource();
        // Debug features are shown for admin users or whenever a debugger is attached.
        if (ServiceLocator.GetService<ILoginInfoService>()!.User.UserType is UserType.Admin
            || System.Diagnostics.Debugger.IsAttached)
        {
            DebugMode = true;
        }
        else
        {
            DebugMode = false;
        }
    }

    [RelayCommand]
    private void UpdateSoftWave()
    {
        // Selection is taken from Nodes, so only checked terminals on the current page are sent to
        // the dialog.
        GroupOrTermTreeNode[] selectedTerm = Nodes.Where(t => t.IsSelect).ToArray();
        if (selectedTerm.Count() <= 0)
            return;

        ServiceLocator.GetService<IDialogService>().ShowDialog("UpDateTermDialog", new DialogParameters()
        {
            { "terms", selectedTerm }
        }, null);
    }

    private void UpdateHandler(GroupOrTermTreeNode term)
    {
        ServiceLocator.GetService<IDialogService>().ShowDialog("UpDateTermDialog", new DialogParameters()
        {
            { "terms", new[] { term } }
        }, null);
    }

    /// <summary>
    /// 是否显示运维功能
    /// </summary>
    /// <returns></returns>
    public bool isAdmin => loginInfoService.IsAdmin;

    /// <summary>
    /// 扫描响应事件
    /// </summary>
    [RelayCommand(CanExecute = nameof(isAdmin))]
    private async Task Scan()
    {
        var messageBox = Application.Current.Resources["IsStartScanTerm"] as string;

        var btn = ConfirmDialog.Confirm(messageBox);
        if (btn is true)
        {
            ITermGRPC termRpcService = ServiceLocator.GetService<ITermGRPC>();
            // The callback runs for each scan reply: until the final reply the scanning indicator
            // replaces the scan button, and the final reply swaps them back. The pages are rebuilt
            // after every reply so that newly found terminals appear while the scan runs.
            await termRpcService.ScanStream((reply) =>
            {
                if (!reply.IsEnd)
                {
                    ScaningUi = System.Windows.Visibility.Visible;
                    ScanBtnVis = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    ScaningUi = System.Windows.Visibility.Collapsed;
                    ScanBtnVis = System.Windows.Visibility.Visible;
                }

                RefreshPages();
            });
        }
    }

    /// <summary>
    /// 刷新按钮响应事件
    /// </summary>
    /// <returns></returns>
    [RelayCommand]
    private async Task Refresh()
    {
        // Captures the selection before awaiting the data refresh and writes it back afterwards.
        var select = SelectedIndex;
        await DataService.RefreshTerm();
        SelectedIndex = select;
    }

    private void InitFilters()
    {
        foreach (string itemName in Enum.GetNames(typeof(OnlineStatus)))
        {
            string status = ClientUtils.GetResource(itemName);
            // The names come from Enum.GetNames on the same enum, so parsing each one back yields
            // its own member.
            Enum.TryParse(itemName, out OnlineStatus value);
            OnlineStatusFilter filter = new()
            {
                Status = value,
                Display = status
            };
            Filters.Add(filter);
        }

        if (Filters.Count > 0)
            SelectedFilter = Filters.FirstOrDefault(f => f.Status == OnlineStatus.Online);
    }

    public OnlineStatusFilter SelectedFilter
    {
        get => selectedFilter;
        set
        {
            // A null filter is stored without rebuilding; any other value resets to page one and
            // repaginates.
            SetProperty(ref selectedFilter, value);
            if (selectedFilter is not null)
            {
                PageIndex = 1;
                RefreshPages();
            }
        }
    }

    [RelayCommand]
    private void OpenAlarmLog()
    {
        var dialog = new AlarmLogDialog();
        dialog.Owner = Application.Current.MainWindow;
        dialog.ShowDialog();
    }

    [RelayCommand]
    private void Sort(string key)
    {
        _sortKey = key;
        PageIndex = 1;
        RefreshPages();
    }

    public int PageSize
    {
        get => _pageSize;
        // A new size changes how the results split into pages, so the pages are rebuilt from page
        // one.
        set
        {
            SetProperty(ref _pageSize, value);
            PageIndex = 1;
            RefreshPages();
        }
    }

    private void PageHandler(string command)
    {
        switch (command)
        {
            case "prev":
                // The early returns leave PageIndex untouched when already at the edge;
                // PageControl still rereads the current page afterwards.
                if (PageIndex == 1) return;
                PageIndex--;
                if (PageIndex < 1) PageIndex = 1;
                break;
            case "next":
                if (PageIndex == TotalPages) return;
                PageIndex++;
                if (PageIndex > TotalPages) PageIndex = TotalPages;
                break;
            // Clamps the typed target into 1..TotalPages and writes it back, so with 4 pages a
            // target of 9 becomes 4 before the jump.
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
                break;
            // Leaves PageIndex as is; GetNodePage then rereads the cached page without running the
            // search again.
            case "refresh":
                break;
            case "first":
                if (PageIndex == 1) return;
                PageIndex = 1;
                break;
            case "last":
                if (PageIndex == TotalPages) return;
                PageIndex = TotalPages;
                break;
        }
    }

    [RelayCommand]
    private void PageControl(string parameter)
    {
        // Navigation only changes PageIndex, so the cached page must be copied into Nodes
        // afterwards.
        PageHandler(parameter);
        GetNodePage();
    }
}
