/*
 * Backs a dialog for picking terminals, with two lists: Terms holds the ones still available and
 * SelectedTerms holds the chosen ones. Nodes mirrors the data service's terminal nodes, limited to
 * the online-status filter that is chosen, and Terms is rebuilt as Nodes minus SelectedTerms.
 * Changing the filter or opening the dialog runs FilterChange, which calls RefreshNodes and then
 * rebuilds Terms. The add and remove commands move nodes between the two lists, and Confirm
 * returns SelectedTerms under the "TermList" key.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Services.Dialogs;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using DrareVik.Server.Core.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DrareVik.Client.Controls.ViewModels
{
    public partial class TermSelectDialogViewModel : ObservableObject, IDialogAware
    {
        private ITermGRPC termGRPC;
        private MemoryDataService dataService;
        /// <summary>
        /// The collections must exist before InitFilters runs, because setting SelectedFilter there
        /// triggers FilterChange, which reads Nodes, Terms and SelectedTerms.
        /// </summary>
        public TermSelectDialogViewModel()
        {
            termGRPC = ServiceLocator.GetService<ITermGRPC>();
            dataService = ServiceLocator.GetService<MemoryDataService>();
            terms = new ObservableCollection<GroupOrTermTreeNode>();
            selectedTerms = new ObservableCollection<GroupOrTermTreeNode>();
            nodes = new ObservableCollection<GroupOrTermTreeNode>();
            filters = new ObservableCollection<OnlineStatusFilter>();
            InitFilters();
        }

        /// <summary>
        /// 选择的筛选
        /// </summary>
        public OnlineStatusFilter? SelectedFilter
        {
            get { return selectedFilter; }
            set 
            {
                this.SetProperty(ref selectedFilter, value);
                // Setting the filter to null stores it but does not refresh the lists.
                if (value != null)
                    FilterChange();
            }
        }



        [ObservableProperty]
        private ObservableCollection<GroupOrTermTreeNode> terms;
        [ObservableProperty]
        private ObservableCollection<GroupOrTermTreeNode> selectedTerms;
        [ObservableProperty]
        private ObservableCollection<GroupOrTermTreeNode> nodes;
        [ObservableProperty]
        private ObservableCollection<OnlineStatusFilter> filters;
        private OnlineStatusFilter? selectedFilter;

        #region IDialogAware
        public event Action<IDialogResult>? RequestClose;

        /// <summary>
        /// Reads the title from the application resources, falling back to an empty string.
        /// </summary>
        public string Title => Application.Current.FindResource("GroupTitleListTx").ToString() ?? "";

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {

        }
        public void OnDialogOpened(IDialogParameters parameters)
        {
            // A missing or empty "TermList" parameter leaves SelectedTerms as it was; a non-empty
            // one replaces it.
            if (parameters.TryGetValue("TermList",out List<GroupOrTermTreeNode>? terms))
            {
                if (terms !=null && terms.Count>0)
                {
                    SelectedTerms.Clear();
                    SelectedTerms.AddRange(terms);
                }
            }
            // Always refreshes, so Terms leaves out whatever is now preselected.
            FilterChange();
        }
        #endregion

        [RelayCommand]
        private void Confirm()
        {
            DialogParameters param = new DialogParameters();
            // Uses the same "TermList" key that OnDialogOpened reads, so the result can be passed
            // back in to preselect the same terminals.
            param.Add("TermList", SelectedTerms.ToList());
            RequestClose?.Invoke(new DialogResult(ButtonResult.OK, param));
        }

        /// <summary>
        /// 检测在线状态变化
        /// </summary>
        private void FilterChange()
        {
            RefreshNodes();
            Terms.Clear();
            // Selected nodes are kept even when the current filter hides them; only the available
            // list follows the filter.
            Terms.AddRange(Nodes.Where(t => !SelectedTerms.Contains(t)));
            Terms.CustomSort();
        }

        [RelayCommand()]
        private void  Remove(ListView selectedView)
        {
            var selectedItems=new List<GroupOrTermTreeNode>();
            foreach (var item in selectedView.SelectedItems)
            {
                selectedItems.Add(item as GroupOrTermTreeNode);
            }
            foreach (var item in selectedItems)
            {
                
                if (SelectedTerms.Contains(item))
                {
                    SelectedTerms.Remove(item);
                }

                // A removed node goes back to the available list only if it is still in Nodes,
                // that is, still present and matching the filter.
                if (Nodes.Contains(item))
                {
                    Terms.Add(item);
                }

            }
            Terms.CustomSort();
        }

        [RelayCommand]
        private void RemoveAll()
        {
            // Rebuilds the available list from Nodes, so deselected nodes that the filter hides do
            // not appear.
            SelectedTerms.Clear();
            Terms.Clear();
            foreach (var item in Nodes)
            {
                Terms.Add(item);
            }
            Terms.CustomSort();
        }

        [RelayCommand]
        private void Add(ListView termView)
        {

            foreach (var item in termView.SelectedItems)
            {
                var node = item as GroupOrTermTreeNode;
                if (node == null) continue;
                
                // The Contains check keeps a node from being selected twice when it is already
                // chosen.
                if (!selectedTerms.Contains(node))
                {
                    SelectedTerms.Add(node);
                }
            }
            // Prunes the available list in a second pass, after the selection is complete.
            foreach (var item in SelectedTerms)
            {
                if(Terms.Contains(item))
                    Terms.Remove(item);
            }

        }

        [RelayCommand]
        private void AddAll()
        {

            foreach (var item in Terms)
            {
                if (!SelectedTerms.Contains(item))
                {
                    SelectedTerms.Add(item);
                }
            }

            // As in Add, nodes that are now selected are taken out of Terms only after every
            // available node has been copied.
            foreach (var item in SelectedTerms)
            {
                if (Terms.Contains(item))
                    Terms.Remove(item);
            }
        }

        /// <summary>
        /// 刷新节点
        /// </summary>
        private void RefreshNodes()
        {
            // Both sides are a set difference: new nodes from the service and nodes the service no
            // longer has. For example, with Nodes {A online} and the service holding {A online, B
            // offline}, switching to an Offline filter adds B and removes A, leaving {B}.
            List<GroupOrTermTreeNode> addTerms = dataService.TreeTermNodes.Except(Nodes).ToList();
            List<GroupOrTermTreeNode> removeTerms = Nodes.Except(dataService.TreeTermNodes).ToList();
            // All means no filtering: every new terminal from the data service is
            // added.
            if (SelectedFilter == null ||SelectedFilter.Status == OnlineStatus.All)
            {
                Nodes.AddRange(addTerms);
            }
            else
            {
                Nodes.AddRange(addTerms.Where(t => t.OnlineStatus == SelectedFilter.Status));
                // Under a specific status, nodes already held that don't match it are also queued
                // for removal, which is how a stricter filter shrinks the list.
                removeTerms.AddRange(Nodes.Where(t => t.OnlineStatus != SelectedFilter.Status));
            }
            if (removeTerms.Count() > 0)
            {
                foreach (var item in removeTerms)
                {
                    Nodes.Remove(item);
                }
            }
            Nodes.Distinct();
            Nodes.CustomSort();
        }

        private void InitFilters()
        {
            // Creates one filter per OnlineStatus member, with display text looked up from
            // resources by the member's name.
            var enumNames = Enum.GetNames(typeof(OnlineStatus));
            foreach (var item in enumNames)
            {
                var display = ClientUtils.GetResource(item);
                Enum.TryParse(item, out OnlineStatus status);
                var obj = new OnlineStatusFilter()
                {
                    Status = status,
                    Display = display,
                };
                Filters.Add(obj);
            }
            // Selecting All here goes through the property setter, so it also fills the lists for
            // the first time.
            if (Filters.Count > 0)
                SelectedFilter = Filters.FirstOrDefault(f => f.Status == OnlineStatus.All);
        }

    }
}
