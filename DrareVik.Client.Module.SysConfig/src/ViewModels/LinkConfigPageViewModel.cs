/*
 * Shows the terminal nodes from the shared MemoryDataService whose TermInfo.Fun matches one of
 * four codes, split into pages of PageSize. LoadPages builds every page up front and returns the
 * view to page 1. It runs at construction and again on each TermChangeEvent. The PageControl
 * command passes a command string to PageHandler, which moves PageIndex, and TurnPage then copies
 * that page into EncodeTerms and syncs the counters. SetIntercomEvent opens the IntercomConfig
 * dialog for the node it carries.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Furion.DatabaseAccessor;
using Prism.Events;
using Prism.Services.Dialogs;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Events;

namespace DrareVik.Client.Module.SysConfig.ViewModels
{
    public partial class LinkConfigPageViewModel : ObservableObject
    {
        private readonly IDialogService dialogService;

        [ObservableProperty]
        private MemoryDataService dataService;

        [ObservableProperty]
        private ObservableCollection<GroupOrTermTreeNode> encodeTerms;

        GroupOrTermTreeNode selectTerm;

        private List<PagedList<GroupOrTermTreeNode>> Pages;

        #region 分页信息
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
        #endregion

        public LinkConfigPageViewModel(MemoryDataService dataService, IDialogService dialogService, IEventAggregator eventAggregator)
        {
            DataService = dataService;

            EncodeTerms = new ObservableCollection<GroupOrTermTreeNode>();

            eventAggregator.GetEvent<SetIntercomEvent>().Subscribe(SetIntercomHandler);
            // Any term change rebuilds all pages from the current data and jumps back to the first
            // page.
            eventAggregator.GetEvent<TermChangeEvent>().Subscribe(LoadPages);

            this.dialogService = dialogService;
            LoadPages();
        }

        private void SetIntercomHandler(GroupOrTermTreeNode obj)
        {
            // The dialog gets the node under the key "SourceTerm".
            var dialogParams = new DialogParameters() { { "SourceTerm", obj } };

            dialogService.ShowDialog("IntercomConfig", dialogParams, (result) =>
            {
            });
        }


        public GroupOrTermTreeNode SelectTerm
        {
            get { return selectTerm; }
            set
            {
                // SetProperty raises the change notification first, then the new node loads its
                // link info; a null selection skips that call.
                SetProperty(ref selectTerm, value);
                selectTerm?.SetLinkInfo();
            }
        }

        /// <summary>
        /// 刷新对讲按钮
        /// </summary>
        private void refreshIntercom(GroupOrTermTreeNode obj)
        {
            Task.Delay(50);
            SelectTerm = obj;
        }

        #region IHandle
        [RelayCommand]
        private void Loaded(object parameter)
        {
        }
        #endregion


        #region 分页控制  
        /// <summary>
        /// 获取机器
        /// </summary>
        private IEnumerable<GroupOrTermTreeNode> GetEncodeTerms()
        {
            // The query is lazy, so each enumeration in LoadPages runs this filter over
            // TreeTermNodes again.
            return DataService.TreeTermNodes.Where(t => t.TermInfo.Fun == 17
                                          || t.TermInfo.Fun == 18
                                          || t.TermInfo.Fun == 19
                                          || t.TermInfo.Fun == 31
                );
        }

        private void LoadPages()
        {
            //此部分可在模型或逻辑层来实现  
            if (Pages == null)
                Pages = new List<PagedList<GroupOrTermTreeNode>>();
            Pages.Clear();

            var terms = GetEncodeTerms();

            int termCount = terms.Count();
            int mod = termCount % PageSize;
            // This rounds up. For example, 45 terms with a page size of 20 give mod 5 and 3 pages,
            // while 40 terms give exactly 2 pages and 0 terms give none.
            int pageCount = mod > 0 ? termCount / PageSize + 1 : termCount / PageSize;
            for (int i = 1; i <= pageCount; i++)
            {
                // Each page i is cut from the full filtered sequence, so each page re-enumerates
                // it.
                Pages.Add(terms.AsQueryable().ToPagedList(i, PageSize));
            }
            PageIndex = 1;
            TurnPage();
        }

        private void PageHandler(string command)
        {
            switch (command)
            {
                case "prev":
                    // 如果上一页命令可用，则跳到上一页码，否则跳到首页.
                    if (PageIndex == 1) return;
                    --PageIndex;
                    // The clamps only matter if PageIndex was already outside 1..TotalPages.
                    if (PageIndex < 1) PageIndex = 1;
                    break;
                case "next":
                    // TotalPages comes from the last TurnPage, so it reflects the page shown most
                    // recently.
                    if (PageIndex == TotalPages) return;
                    ++PageIndex;
                    if (PageIndex > TotalPages) PageIndex = TotalPages;
                    break;
                case "jump":
                    // The clamped value is written back to TargetIndex. For example, a target of 9
                    // with 3 pages becomes 3 before the jump.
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
                // PageControl still calls TurnPage afterwards, so "refresh" and any unknown
                // command redraw the current stored page without rebuilding the pages.
                case "refresh":
                    return;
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
            PageHandler(parameter);
            TurnPage();
        }

        private void TurnPage()
        {

            //此部分需要在UI线程中执行  
            EncodeTerms.Clear();
            // When there are no pages, the list stays empty and TotalCount and TotalPages keep
            // their old values.
            if (Pages == null || Pages.Count < PageIndex)
                return;
            var page = Pages[PageIndex - 1];

            // The counters are taken from the page itself, so the bound pager shows that page's
            // own figures.
            this.PageIndex = page.PageIndex;
            this.TotalCount = page.TotalCount;
            this.TotalPages = page.TotalPages;
            this.EncodeTerms.AddRange(page.Items);
        }
        #endregion

    }
}
