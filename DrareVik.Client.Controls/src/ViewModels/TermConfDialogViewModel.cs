/*
 * Backs a Prism dialog that edits one terminal's name, group, ID address, volume and EQ bands.
 * OnDialogOpened has to run first. It keeps the passed-in TermInfo in term, edits a clone of it,
 * loads MaxVolume from system config, builds the EQ nodes and fills the group list. Confirm checks
 * the clone, copies IdAddress and Volume into it, and sends it through termGRPC only when it
 * differs from the original. RequestClose tells the dialog host whether the result is OK or
 * Cancel.
 */
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Commands;
using Prism.Regions;
using Prism.Services.Dialogs;
using DrareVik.Client.Core.BaseControl;
using System.Windows;
using Prism.Common;
using System.Diagnostics;
using System.Text;
using System.Reflection;

namespace DrareVik.Client.Controls.ViewModels
{
    public partial class TermConfDialogViewModel : ObservableObject, IDialogAware
    {
        private readonly ITermGRPC termGRPC;
        private readonly MemoryDataService memoryDataService;
        private readonly ILoginInfoService loginInfoService;
        /// <summary>
        /// The unmodified TermInfo received on open. Confirm compares the edited clone against it
        /// to decide whether an update is sent.
        /// </summary>
        private TermInfo term;

        [ObservableProperty]
        private int height;
        [ObservableProperty]
        private TermInfo termInfo;
        [ObservableProperty]
        private ObservableCollection<GroupData> groups;
        [ObservableProperty]
        private GroupData selectedGroup;
        public string Title => Application.Current.FindResource("TermNewTitleTx").ToString() ?? string.Empty;

        private int _idAddress;
        public int IdAddress
        {
            set
            {
                // Values outside 1..65535 become 1.
                if (value > 0xffff || value < 1) value = 1;
                if (value != TermInfo.IdAddress)
                {
                    // Runs only when the value differs from the clone's address. It steps past
                    // addresses held by other tree terminals and past any address whose low byte
                    // is 0, 1 or 255. For example, 256 has low byte 0 and 257 has low byte 1, so
                    // 256 ends at 258 if 258 is free.
                    while (memoryDataService.TreeTermNodes.Select(t => t.TermInfo.IdAddress).Contains(value) || value % 256 == 0 || value % 256 == 1 || value % 256 == 255)
                    {
                        value++;
                    }
                }
                SetProperty(ref _idAddress, value);
            }
            get => _idAddress;
        }
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ShowVolume))]
        int volume;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ShowVolume))]
        private int maxVolume;
        /// <summary>
        /// Volume as a percentage of MaxVolume, truncated to an int: Volume 30 with MaxVolume 60
        /// gives 50.
        /// </summary>
        public int ShowVolume => (int)(100.0 * Volume / MaxVolume);
        [ObservableProperty]
        private EQNode eq1;
        [ObservableProperty]
        private EQNode eq2;
        [ObservableProperty]
        private EQNode eq3;
        [ObservableProperty]
        private EQNode eq4;
        [ObservableProperty]
        private EQNode eq5;
        [ObservableProperty]
        private ObservableCollection<EQNode> eQNodes;
        [ObservableProperty]
        private bool isAdmin;
        [ObservableProperty]
        private Visibility debugMode = Visibility.Collapsed;
        [ObservableProperty]
        private bool isOnline = false;
        public TermConfDialogViewModel()
        {
            TermInfo = new TermInfo();
            Groups = new ObservableCollection<GroupData>();
            EQNodes = new ObservableCollection<EQNode>();
            termGRPC = ServiceLocator.GetService<ITermGRPC>();
            memoryDataService = ServiceLocator.GetService<MemoryDataService>();
            loginInfoService = ServiceLocator.GetService<ILoginInfoService>();

            IsAdmin = loginInfoService.IsAdmin;
            // Debug controls are shown to Normal users, or to anyone while a debugger is attached.
            if (loginInfoService.User.UserType == UserType.Normal || Debugger.IsAttached)
            {
                DebugMode = Visibility.Visible;
            }
            else
            {
                DebugMode = Visibility.Collapsed;
            }

        }
        [RelayCommand]
        private void Reset(object parameter)
        {
            // The command parameter is ignored; every EQ node is reset.
            foreach (var item in EQNodes)
            {
                item.Reset();
            }
        }
        [RelayCommand]
        private void Cancel()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }
        [RelayCommand]
        private async void Confirm()
        {
            if (string.IsNullOrWhiteSpace(TermInfo.Name))
            {
                ConfirmDialog.Confirm(Application.Current.FindResource("TipTermName")as string);
                return;
            }
            // The limit counts UTF-8 bytes, not characters: 14 three-byte characters make 42 bytes
            // and are rejected.
            byte[] bytes = Encoding.UTF8.GetBytes(TermInfo.Name);
            if (bytes.Length > 40)
            {
                ConfirmDialog.Confirm("名称长度过长");
                return;
            }
            // The empty-named entry is the "no group" placeholder added on open, so choosing it
            // clears the group.
            if (SelectedGroup is not null && SelectedGroup.Name != "")
                TermInfo.Group = SelectedGroup;
            else
                TermInfo.Group = null;
            if (TermInfo.IdAddress != IdAddress)
            {
                TermInfo.IdAddress = IdAddress;
            }
            if (TermInfo.Volume != Volume) TermInfo.Volume = Volume;
            // An unchanged terminal closes with Cancel and makes no server call.
            if (!TermInfo.Equals(term))
            {
                // The dialog closes with OK only after the update call has completed.
                await termGRPC.UpdateTermInfo(TermInfo);
                RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
            }
            else
            {
                RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));

            }

        }

        [RelayCommand]
        private void DragCompleted()
        {

        }
        [RelayCommand]
        private void MouseUp()
        {

        }


        public event Action<IDialogResult> RequestClose;


        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public async void OnDialogOpened(IDialogParameters parameters)
        {
            // A missing or null parameter closes the dialog at once with Cancel.
            var found = parameters.TryGetValue("TermInfo", out TermInfo term);
            if (!found || term == null)
            {
                RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
                return;
            }
            var configGRPC=ServiceLocator.GetService<ISysConfGRPC>();
            // Only the first entry is used and parsed as an int. With no entries, MaxVolume keeps
            // its previous value.
            List<SysConfig> configs = await configGRPC.GetSysConfigs("MaxVolume");
            if (configs != null && configs.Count > 0)
                MaxVolume = int.Parse(configs[0].Value);
            this.term = term;
            TermInfo = term.Clone();
            // TermInfo is already the clone at this point, so the setter sees an equal value and
            // keeps the loaded address, apart from range clamping.
            IdAddress = TermInfo.IdAddress;
            if (TermInfo.OnlineStatus == OnlineStatus.Online)
            {
                IsOnline = true;
            }
            Volume = TermInfo.Volume;
            var propertyInfos = this.GetType().GetProperties();

            var eqNames = Enum.GetValues<EQName>();
            foreach (var eqName in eqNames)
            {
                // Bands sharing an EQName are sorted by frequency into one node. The node is
                // assigned by reflection to the property whose name equals the enum member's name,
                // and enum members with no bands are skipped.
                var eqlist = TermInfo.EQ.Where(e => e.Name == eqName).OrderBy(eq => eq.Frequency).ToList();
                if (eqlist.Count == 0)
                {
                    continue;
                }
                var eqnode = new EQNode(eqlist, eqName);
                var prop = propertyInfos.Where(p=>p.Name==eqName.ToString()).FirstOrDefault();
                prop.SetValue(this, eqnode);
                EQNodes.Add(eqnode);
            }
            Groups.Clear();
            // The placeholder comes first so the user can pick no group.
            Groups.Add(new GroupData() { Name = "" });
            Groups.AddRange(from g in memoryDataService.TreeGroupNodes select g.GroupData);
            if (TermInfo.Group != null)
            {
                // Matched by Id because the list holds group objects from memoryDataService, not
                // the terminal's own group instance.
                SelectedGroup = Groups.FirstOrDefault(g=>g.Id==TermInfo.Group.Id);
            }
        }
    }
}
