/*
 * Builds the group and term lists shown for selection from the tree nodes in MemoryDataService.
 * Both lists are filtered by a case-insensitive search key, and terms are also filtered by online
 * state and by two excluded device types. The lists are rebuilt in full on a search, on a term
 * change event or when OnlyOnline changes. An online state event only adds or removes one term,
 * and only while the view shows online terms alone.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Events;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Events;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using DrareVik.Server.Core.Objects;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace DrareVik.Client.Controls.ViewModels
{
    public partial class TermListViewModel : ObservableObject
    {
        [ObservableProperty]
        private MemoryDataService dataService;

        [ObservableProperty]
        public bool intercomOnly;


        [ObservableProperty]
        private string searchKey;
        [ObservableProperty]
        private ObservableCollection<GroupOrTermTreeNode> groups;
        [ObservableProperty]
        private ObservableCollection<GroupOrTermTreeNode> terms;
        [ObservableProperty]
        private GroupOrTermTreeNode selectItem;
        private bool _onlyOnline=true;

        /// <summary>
        /// Resolved through the service locator on every read rather than held, so it follows the
        /// login service's current answer.
        /// </summary>
        public bool IsAdmin => DrareVik.Client.Core.Utils.ServiceLocator.GetService<ILoginInfoService>().IsAdmin;

        public TermListViewModel(MemoryDataService dataService, IEventAggregator eventAggregator)
        {

            DataService = dataService;
            eventAggregator.GetEvent<TermChangeEvent>().Subscribe(TermChangeHandler);
            eventAggregator.GetEvent<OnlineStateChangeEvent>().Subscribe(OnlineStateHandler);
            // The backing fields are set directly, since LoadGroupsAndTerms clears and fills these
            // collections and they must exist before it runs.
            terms = new ObservableCollection<GroupOrTermTreeNode>();
            groups = new ObservableCollection<GroupOrTermTreeNode>();
            LoadGroupsAndTerms();
        }

        private void OnlineStateHandler(GroupOrTermTreeNode term)
        {
            // While all terms are shown, an offline term stays in the list, so there is nothing to
            // change.
            if (!OnlyOnline) return;
            if (term.OnlineStatus == OnlineStatus.Offline)
            {
                Terms.Remove(term);
            }
            else
            {
                // Skips a term that is already listed, so repeated online events do not add
                // duplicates.
                if (Terms.Contains(term)) return;

                //不添加oas和sos
                if (term.DeviceType == DrareVik.Server.Core.Objects.DeviceType.MCS1030 || term.DeviceType == DrareVik.Server.Core.Objects.DeviceType.MCS1090)
                    return;

                //全部没有搜索条件或者名称必须匹配关键词   
                if (string.IsNullOrEmpty(this.SearchKey))
                {
                    Terms.Add(term);
                } else if (Regex.IsMatch(term.Name.ToLower(), Regex.Escape(SearchKey.ToLower())))
                {
                    Terms.Add(term);
                }
            }

        }
        public bool OnlyOnline
        {
            get => _onlyOnline; set
            {
                // The field is set before the reload because LoadGroupsAndTerms reads _onlyOnline
                // to decide whether offline terms are skipped.
                SetProperty(ref _onlyOnline, value);
                LoadGroupsAndTerms();
            }
        }

        [RelayCommand]
        private void Search()
        {
            LoadGroupsAndTerms();
        }

        private void TermChangeHandler()
        {
            LoadGroupsAndTerms();
        }

        private void LoadGroupsAndTerms()
        {
            // Groups are filtered by the search key only. Online state and device type do not
            // apply to them.
            Groups.Clear();
            Groups.AddRange(Match(DataService.TreeGroupNodes, SearchKey));

            var termGroups = Match(DataService.TreeTermNodes, SearchKey);
            Terms.Clear();
            foreach (var term in termGroups)
            {
                if (_onlyOnline)
                {
                    //在线查询，但设备未在线
                    if (term.OnlineStatus == OnlineStatus.Offline)
                        continue;
                }
                //不展示SOS和oas
                if (term.DeviceType == DrareVik.Server.Core.Objects.DeviceType.MCS1030 || term.DeviceType == DrareVik.Server.Core.Objects.DeviceType.MCS1090)
                    continue;
                Terms.Add(term);
            }
        }
        /// <summary>
        /// Lazy, yielding matches in source order, so the key is applied while the caller
        /// enumerates.
        /// </summary>
        private IEnumerable<GroupOrTermTreeNode> Match(IList<GroupOrTermTreeNode> groupOrTerm, string key)
        {
            foreach (var item in groupOrTerm)
            {
                // A null or empty key passes every item. Otherwise the key is matched as plain
                // text anywhere in the name (escaped, so "(" or "\" is searched for as typed), and
                // both sides are lowercased to ignore case, so "a" matches names holding "a" or "A".
                if (string.IsNullOrEmpty(key))
                {
                    yield return item;
                }
                else if (Regex.IsMatch(item.Name.ToLower(), Regex.Escape(key.ToLower())))
                {
                    yield return item;
                }
            }
        }

        [RelayCommand]
        private void SelectNode(GroupOrTermTreeNode selectedNode)
        {
            // A node that can be both checked and selected flips both flags, and each toggles its
            // own current state. A null node is ignored.
            if (selectedNode!=null && selectedNode.IsCheckAble)
                selectedNode.IsChecked = !selectedNode.IsChecked;
            if (selectedNode != null && selectedNode.IsSelectAble)
                selectedNode.IsSelect = !selectedNode.IsSelect;

        }
    }
}
