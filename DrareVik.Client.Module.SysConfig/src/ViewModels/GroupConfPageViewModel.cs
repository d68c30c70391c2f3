/*
 * Shows the groups held by MemoryDataService as a searchable, paged list. LoadPage filters the
 * group nodes by SearchKey, sorts them and splits the result into fixed-size pages cached in
 * Pages. PageTurn then copies the page at PageIndex into the bound Groups collection. Paging
 * commands only move PageIndex before PageTurn runs, while a search or a term change event
 * rebuilds the cache from the first page. Adding or editing a group goes through GroupConfDialog,
 * and a successful dialog triggers a term refresh on the data service.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Furion.DatabaseAccessor;
using Prism.Events;
using DrareVik.Client.Controls.Views;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Events;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using DrareVik.Server.Core.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;


namespace DrareVik.Client.Module.SysConfig.ViewModels
{
    public partial class GroupConfPageViewModel : ObservableObject
    {
        [ObservableProperty] private MemoryDataService dataService;
        [ObservableProperty] private GroupOrTermTreeNode selectedGroupDataNode;
        [ObservableProperty] private int selectedIndex;
        [ObservableProperty] private ObservableCollection<GroupOrTermTreeNode> groups;
        [ObservableProperty] private string searchKey;

        /// <summary>
        /// PageIndex is 1-based; PageTurn reads Pages[PageIndex - 1].
        /// </summary>
        [ObservableProperty] private int pageIndex = 1;
        [ObservableProperty] private int totalPages = 1;
        [ObservableProperty] private int targetIndex;
        [ObservableProperty] private int totalCount;
        /// <summary>
        /// Number of groups per cached page; LoadPage derives the page count from it.
        /// </summary>
        [ObservableProperty] private int pageSize = 20;

        public GroupConfPageViewModel(MemoryDataService dataService, IEventAggregator eventAggregator)
        {
            DataService = dataService;
            Groups = new ObservableCollection<GroupOrTermTreeNode>();

            // Groups and Pages must exist before LoadPage runs below, since it clears and fills
            // both.
            Pages = new List<PagedList<GroupOrTermTreeNode>>();


            // 监听修改期数事件
            eventAggregator.GetEvent<TermChangeEvent>().Subscribe(TermChangeHandler);

            // 监听修改QM组信息
            eventAggregator.GetEvent<EditGroupOrTermEvent>().Subscribe(EditGroupHandler);
            LoadPage();
        }

        private void TermChangeHandler()
        {
            LoadPage();
        }

        /// <summary>
        /// Only group nodes are handled here; any other item type is ignored. A true result from
        /// the dialog triggers a term refresh on the data service.
        /// </summary>
        private async void EditGroupHandler(GroupOrTermTreeNode groupOrTerm)
        {
            if (groupOrTerm.ItemType != TargetType.Group) return;
            if (GroupConfDialog.EditOrCreateGroup(groupOrTerm))
            {
                await DataService?.RefreshTerm();
            }
        }

        private void LoadPage()
        {
            Pages.Clear();
            var matches = Match(DataService.TreeGroupNodes,  SearchKey).ToList();
            matches.CustomSort();
            var total = matches.Count();
            // Ceiling division: 45 matches with PageSize 20 give 45 / 20 = 2 plus 1 for the
            // remainder of 5, so 3 pages; 40 matches give exactly 2.
            var pagemax = total % PageSize > 0 ? total / PageSize + 1 : total / PageSize;
            for (int i = 1; i <= pagemax; ++i)
            {
                // Every page is built up front from the same sorted list, so later page turns read
                // from this cache instead of filtering again.
                Pages.Add(matches.AsQueryable().ToPagedList(i, PageSize));
            }

            // A rebuild always returns to the first page; with no matches Pages is empty and
            // PageTurn leaves Groups empty.
            PageIndex = 1;
            PageTurn();
        }


        [RelayCommand]
        private async Task AddGroup()
        {
            var srv = ServiceLocator.GetService<ILoginInfoService>();
            // In test mode, once two groups exist, creating another is refused with a message from
            // application resources, unless a debugger is attached.
            if (srv.IsTestMode && DataService.TreeGroupNodes.Count >= 2 && !Debugger.IsAttached)
            {
                ConfirmDialog.Confirm((System.Windows.Application.Current.FindResource("IsTestModeMessage2") as string)!);
                return;
            }
            if (CreateGroup())
            {
                await DataService?.RefreshTerm();
            }
        }


        private bool CreateGroup()
        {
            return GroupConfDialog.EditOrCreateGroup(null);
        }

        [RelayCommand]
        private void Search()
        {
            LoadPage();
        }

        /// <summary>
        /// The search key is matched as plain text within the name, both lowercased so matching
        /// ignores case; an empty or null key yields every group.
        /// </summary>
        private IEnumerable<GroupOrTermTreeNode> Match(IList<GroupOrTermTreeNode> groupNodes, string key)
        {
            foreach (var group in groupNodes)
            {
                if (string.IsNullOrEmpty(key))
                {
                    yield return group;
                }
                else if (Regex.IsMatch(group.Name.ToLower(), Regex.Escape(key.ToLower())))
                    yield return group;
            }
        }


        private List<PagedList<GroupOrTermTreeNode>> Pages { get; set; }

        /// <summary>
        /// Only adjusts PageIndex, and TargetIndex for jumps; the caller reloads Groups afterwards.
        /// An early return at a boundary still lets PageTurn redisplay the current page.
        /// </summary>
        private void PageHandler(string command)
        {
            switch (command)
            {
                case "prev":
                    if (PageIndex == 1)
                        return;
                    PageIndex--;
                    if (PageIndex < 1)
                        PageIndex = 1;
                    break;
                case "next":
                    if (PageIndex == TotalPages)
                        return;
                    PageIndex++;
                    if (PageIndex > TotalPages)
                        PageIndex = TotalPages;
                    break;
                case "jump":
                    // The target is clamped into 1..TotalPages and written back, so a requested 0
                    // becomes 1, and 9 with 3 pages becomes 3.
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
                // Leaves PageIndex unchanged so PageTurn reloads the cached page; unrecognised
                // commands behave the same.
                case "refresh":
                    break;
                case "first":
                    if (PageIndex == 1)
                        return;
                    PageIndex = 1;
                    break;
                case "last":
                    if (PageIndex == TotalPages)
                        return;
                    PageIndex = TotalPages;
                    break;
            }
        }

        [RelayCommand]
        private void PageControl(string parameter)
        {
            PageHandler(parameter);
            PageTurn();
        }

        private void PageTurn()
        {
            Groups.Clear();
            if (Pages.Count < PageIndex)
                return;
            var page = Pages[PageIndex - 1];
            // The counters are taken from the cached page, so the view shows the values the paged
            // list computed.
            PageIndex = page.PageIndex;
            TotalCount = page.TotalCount;
            TotalPages = page.TotalPages;
            Groups.AddRange(page.Items);
        }
    }
}
