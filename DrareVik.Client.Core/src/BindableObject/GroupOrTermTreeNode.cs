/*
 * A view model for one tree entry that wraps either a group (GroupData) or a terminal (TermInfo),
 * chosen by the constructor and recorded in ItemType, with most display properties forwarding to
 * whichever object is set. Group nodes hold terminal nodes in Children and set each one's Parent,
 * while check and select changes are handed to delegates assigned by the owner. Commands adjust
 * volume, delete, edit, flash and stop alarms, upload an image converted to RGB565, open the
 * update dialog and build intercom links, calling gRPC services resolved through ServiceLocator
 * and publishing Prism events. Each node loads MaxVolume from system config when built and follows
 * later changes through WeakReferenceMessenger, and SetStatus derives online state from
 * OnlineTime.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Google.Protobuf;
using Microsoft.Win32;
using Prism.Events;
using Prism.Services.Dialogs;
using Prism.Ioc;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.Events;
using DrareVik.Client.Core.Message;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using DrareVik.Server.Core.Objects;
using Brushes = System.Windows.Media.Brushes;
using CheckBox = System.Windows.Controls.CheckBox;
using MessageBox = System.Windows.MessageBox;
using TreeViewItem = System.Windows.Controls.TreeViewItem;
using Image = System.Drawing.Image;
using System.Threading;
using CommunityToolkit.Mvvm.Messaging;
using System.Drawing;
using System.Threading.Tasks;

namespace DrareVik.Client.Core.BindableObject;

public partial class GroupOrTermTreeNode : ObservableObject, IComparable<GroupOrTermTreeNode>, IDeepCloneable<GroupOrTermTreeNode>
{
    /// <summary>
    /// Shared in-memory data: Delete refreshes terminals through it, Alarm reports to its Alarm
    /// callback, and SetLinkInfo looks up link targets in its tree node lists.
    /// </summary>
    private readonly MemoryDataService memoryDataService;

    [ObservableProperty] private string icon;

    /// <summary>
    /// Decides which backing object is live; the constructor not used leaves the other one null, so
    /// terminal-only members such as SNCode, IPAddress or IsAlarm must be read on term nodes and
    /// Channel on group nodes.
    /// </summary>
    [ObservableProperty] private TargetType itemType;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Channel))]
    [NotifyPropertyChangedFor(nameof(Name))]
    private GroupData groupData;

    /// <summary>
    /// Children is created before anything else so that TermCount and Count can be read at once.
    /// GetMaxVolume is started but not awaited, so MaxVolume stays 0 (and ShowVolume shows 0) until
    /// the config reply arrives.
    /// </summary>
    public GroupOrTermTreeNode(GroupData group)
    {
        Children = new ObservableCollection<GroupOrTermTreeNode>();
        ItemType = TargetType.Group;
        GroupData = group;
        Icon = "Group";
        memoryDataService = ServiceLocator.GetService<MemoryDataService>();
        GetMaxVolume();
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Name))]
    [NotifyPropertyChangedFor(nameof(IdAddress))]
    [NotifyPropertyChangedFor(nameof(IPAddress))]
    [NotifyPropertyChangedFor(nameof(Port))]
    [NotifyPropertyChangedFor(nameof(Volume))]
    [NotifyPropertyChangedFor(nameof(SpeakStatus))]
    [NotifyPropertyChangedFor(nameof(SNCode))]
    private TermInfo termInfo;

    /// <summary>
    /// Icon is left unset here; SetStatus later assigns Online or Offline.
    /// </summary>
    public GroupOrTermTreeNode(TermInfo term)
    {
        Children = new ObservableCollection<GroupOrTermTreeNode>();
        ItemType = TargetType.Term;
        TermInfo = term;
        memoryDataService = ServiceLocator.GetService<MemoryDataService>();
        GetMaxVolume();
    }

    /// <summary>
    /// Takes the first "MaxVolume" entry and parses it with int.Parse, so the value must be an
    /// integer string; an empty result keeps the current MaxVolume. The messenger registration runs
    /// only after the await, so a change published before the fetch completes is not seen; the weak
    /// registration does not keep the node alive.
    /// </summary>
    private async void GetMaxVolume()
    {
        var configGRPC = ServiceLocator.GetService<ISysConfGRPC>();
        var configs = await configGRPC.GetSysConfigs("MaxVolume");
        if (configs != null && configs.Count > 0)
        {
            MaxVolume = int.Parse(configs[0].Value);
        }

        WeakReferenceMessenger.Default.Register<SysConfigChangeMessage>(this, (recipient, message) =>
        {
            if (message.Value.Name == "MaxVolume")
            {
                this.MaxVolume = int.Parse(message.Value.Value);
            }
        });
    }

    public bool IsDebug => Debugger.IsAttached;

    /// <summary>
    /// Used by AddChild to spot duplicates and by CheckChildren to compare against each child's
    /// group id.
    /// </summary>
    public int Id => ItemType == TargetType.Group ? GroupData.Id : TermInfo.Id;

    public int Port => ItemType == TargetType.Group ? GroupData.Port : TermInfo.Port;

    public string Name => ItemType == TargetType.Group ? GroupData.Name : TermInfo.Name;

    public bool IsTerm => ItemType == TargetType.Term;
    /// <summary>
    /// Count label for groups, empty for terms; it is not an observable field, so AddChild,
    /// RemoveChild and CheckChildren raise its change by hand.
    /// </summary>
    public string TermCount => ItemType == TargetType.Group ? $"终端数量：{Children.Count}" : "";

    public int Channel => GroupData.Channel;

    /// <summary>
    /// For group nodes this reports the group's channel, for term nodes the terminal's own address.
    /// </summary>
    public int IdAddress => ItemType == TargetType.Group ? GroupData.Channel : TermInfo.IdAddress;
    public string SNCode => TermInfo.SNCode;

    public string PowerStatus => TermInfo.PowerStatus;

    public int Gain => TermInfo.Gain;


    public int CallPriority => TermInfo.CallPriority;

    public string Version => TermInfo.Version;

    /// <summary>
    /// Unlike its neighbours it uses a null-conditional read, so it yields null on a node without
    /// TermInfo.
    /// </summary>
    public string SpeakStatus => TermInfo?.SpeakStatus;

    /// <summary>
    /// Without a TermInfo the getter returns 0 and the setter does nothing, raising no
    /// notification.
    /// </summary>
    public int DeviceType
    {
        get
        {
            if (TermInfo == null) return 0;
            return TermInfo.DeviceType;
        }
        set
        {
            if (TermInfo == null) return;
            TermInfo.DeviceType = value;
            OnPropertyChanged(nameof(DeviceType));
        }
    }

    /// <summary>
    /// Null when the node has no terminal or the terminal is in no group.
    /// </summary>
    public string GroupName
    {
        get
        {
            if (TermInfo != null && TermInfo.Group != null)
            {
                return TermInfo.Group.Name;
            }

            return null;
        }
    }

    public string IPAddress => TermInfo.IPAddress;

    private void PropertysChanged()
    {
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(IdAddress));
        OnPropertyChanged(nameof(IPAddress));
        OnPropertyChanged(nameof(Port));
        OnPropertyChanged(nameof(Volume));
        OnPropertyChanged(nameof(SpeakStatus));
        OnPropertyChanged(nameof(SNCode));
    }

    private bool isCheckAble = true;
    /// <summary>
    /// For terminals whose DeviceType is MCS1030 any assigned value is replaced by false; group
    /// nodes keep what is assigned.
    /// </summary>
    public bool IsCheckAble
    {
        get
        {
            return isCheckAble;
        }
        set
        {
            if (IsTerm)
            {
                if (TermInfo.DeviceType == DrareVik.Server.Core.Objects.DeviceType.MCS1030)
                {
                    value = false;
                }
            }
            SetProperty(ref isCheckAble, value);
        }
    }
    private bool isChecked;
    /// <summary>
    /// The delegate runs before the field is stored, so a handler reading IsChecked still sees the
    /// old value. It runs on every assignment, even an unchanged one: setting false on an unchecked
    /// node still calls UnCheckDelgate.
    /// </summary>
    public bool IsChecked
    {
        get
        {
            return isChecked;
        }
        set
        {
            if (value)
            {
                CheckDelgate?.Invoke(this);
            }
            else
            {
                UnCheckDelgate?.Invoke(this);
            }

            SetProperty(ref isChecked, value);
        }
    }
    private bool isSelectAble = false;
    /// <summary>
    /// Same MCS1030 rule as IsCheckAble; the default is false, so selection stays off until an
    /// owner enables it.
    /// </summary>
    public bool IsSelectAble
    {
        get
        {
            return isSelectAble;
        }
        set
        {
            if (IsTerm)
            {
                if (TermInfo.DeviceType == DrareVik.Server.Core.Objects.DeviceType.MCS1030)
                {
                    value = false;
                }
            }
            SetProperty(ref isSelectAble, value);
        }
    }
    private bool _isSelect;

    /// <summary>
    /// Like IsChecked, the delegate fires before storing and on every assignment, changed or not.
    /// </summary>
    public bool IsSelect
    {
        get
        {
            return _isSelect;
        }
        set
        {
            if (value)
            {
                SelectDelgate?.Invoke(this);
            }
            else
            {
                UnSelectDelgate?.Invoke(this);
            }

            SetProperty(ref _isSelect, value);
        }
    }

    /// <summary>
    /// Assigned by whoever builds the tree; each may be null, in which case the setters skip it.
    /// </summary>
    public Action<GroupOrTermTreeNode> CheckDelgate;
    public Action<GroupOrTermTreeNode> UnCheckDelgate;
    public Action<GroupOrTermTreeNode> SelectDelgate;
    public Action<GroupOrTermTreeNode> UnSelectDelgate;

    /// <summary>
    /// Each child's UnCheckDelgate fires as its setter runs.
    /// </summary>
    internal void ChildClearCheck()
    {
        foreach (GroupOrTermTreeNode groupOrTerm in Children)
        {
            groupOrTerm.IsChecked = false;
        }
    }

    /// <summary>
    /// Count is announced only when the whole collection is replaced, not when items are added or
    /// removed.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Count))]
    private ObservableCollection<GroupOrTermTreeNode> children;

    [ObservableProperty]
    private GroupOrTermTreeNode parent;

    /// <summary>
    /// Drops term children whose group is null or has another id; for group Id 3 with children in
    /// groups 3, 5 and null, the last two are removed and TermCount is raised once. ToList takes a
    /// snapshot so Children is not changed while being enumerated, and each removal goes through
    /// the dispatcher because the collection is bound to the UI.
    /// </summary>
    public void CheckChildren()
    {
        if (ItemType == TargetType.Group)
        {
            var removeTerms = Children.Where(t => t.TermInfo.Group == null || t.TermInfo.Group.Id != Id).ToList();
            if (removeTerms.Count > 0)
            {
                foreach (var term in removeTerms)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Children.Remove(term);
                    });
                }

                OnPropertyChanged(nameof(TermCount));
            }
        }
    }

    /// <summary>
    /// Ignored on term nodes, for null, or when a child with the same Id exists, so adding term Id
    /// 7 twice keeps one entry. Parent is set before the add, which runs on the UI thread via
    /// Dispatcher.Invoke.
    /// </summary>
    public void AddChild(GroupOrTermTreeNode termTreeNode)
    {
        if (ItemType == TargetType.Term) return;
        if (termTreeNode == null) return;
        GroupOrTermTreeNode sameTerm = Children.FirstOrDefault(t => t.Id == termTreeNode.Id);
        if (sameTerm != null) return;
        termTreeNode.Parent = this;
        Application.Current.Dispatcher.Invoke(() => { Children.Add(termTreeNode); });
        OnPropertyChanged(nameof(TermCount));
    }

    /// <summary>
    /// Removes on the calling thread, unlike AddChild, and leaves the removed node's Parent as it
    /// was.
    /// </summary>
    public void RemoveChild(GroupOrTermTreeNode termTreeNode)
    {
        if (ItemType == TargetType.Term) return;
        Children.Remove(termTreeNode);
        OnPropertyChanged(nameof(Children));
        OnPropertyChanged(nameof(TermCount));
    }

    public int Count => Children.Count;

    /// <summary>
    /// Detaches every current child, clears the list on the calling thread, then adds the given
    /// nodes whose terminal belongs to this group. It reads GroupData.Id, so it needs a group node,
    /// and each passed node must carry a TermInfo.
    /// </summary>
    public void ReflashChild(ICollection<GroupOrTermTreeNode> TermNodes)
    {
        foreach (GroupOrTermTreeNode node in Children)
        {
            node.Parent = null;
        }

        Children.Clear();
        //递归所有终端。往里面加
        foreach (GroupOrTermTreeNode node in TermNodes)
        {
            if (node.TermInfo.Group != null && node.TermInfo.Group.Id == GroupData.Id)
            {
                Children.Add(node);
                node.Parent = this;
            }
        }
    }

    /// <summary>
    /// A terminal counts as online when OnlineTime is at most 10 seconds old: seen 8 s ago gives
    /// Online, 11 s ago gives Offline. Group nodes and nodes without TermInfo are left untouched.
    /// </summary>
    public void SetStatus()
    {
        if (ItemType == TargetType.Term && TermInfo != null)
        {
            if ((DateTime.Now - OnlineTime).TotalSeconds <= 10)
            {
                Online();
            }
            else
            {
                Offline();
            }
        }
    }

    private void Online()
    {
        Icon = "Online";
        Status = "Online";
        OnlineStatus = OnlineStatus.Online;
    }

    private void Offline()
    {
        Icon = "Offline";
        Status = "Offline";
        OnlineStatus = OnlineStatus.Offline;
    }

    [ObservableProperty]
    private DateTime onlineTime;

    /// <summary>
    /// Stored on TermInfo; the setter returns early when nothing changes, so repeated SetStatus
    /// calls within the window publish OnlineStateChangeEvent only on a transition.
    /// </summary>
    public OnlineStatus OnlineStatus
    {
        get => TermInfo.OnlineStatus;
        set
        {
            if (TermInfo.OnlineStatus == value) return;
            TermInfo.OnlineStatus = value;
            OnPropertyChanged(nameof(OnlineStatus));
            ServiceLocator.GetService<IEventAggregator>().GetEvent<OnlineStateChangeEvent>().Publish(this);
        }
    }

    [ObservableProperty]
    private string? status;

    /// <summary>
    /// The copy wraps the same GroupData or TermInfo object but starts with no children, parent,
    /// check state, delegates or OnlineTime, and fetches MaxVolume again.
    /// </summary>
    public GroupOrTermTreeNode Clone()
    {
        if (ItemType == TargetType.Group)
        {
            return new GroupOrTermTreeNode(GroupData);
        }
        else
        {
            return new GroupOrTermTreeNode(TermInfo);
        }
    }

    /// <summary>
    /// Groups sort before terms; groups by ascending id; terms with the online one first, then by
    /// ascending IdAddress. An online term at address 20 against an offline one at 5 returns -1,
    /// and two online terms at 5 and 20 return -15.
    /// </summary>
    public int CompareTo(GroupOrTermTreeNode other)
    {
        if (ItemType == other.ItemType && ItemType == TargetType.Group)
        {
            return GroupData.Id - other.GroupData.Id;
        }
        else if (ItemType == other.ItemType && ItemType == TargetType.Term)
        {
            if (TermInfo.OnlineStatus == other.TermInfo.OnlineStatus)
            {
                return TermInfo.IdAddress - other.TermInfo.IdAddress;
            }
            else if (TermInfo.OnlineStatus == OnlineStatus.Online)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }
        else
        {
            if (ItemType == TargetType.Group)
                return -1;
            return 1;
        }
    }

    /// <summary>
    /// Shown by MouseEnter and hidden by MouseLeave; Hidden keeps the button's layout space.
    /// </summary>
    [ObservableProperty]
    public Visibility btnVisibility = Visibility.Hidden;

    [RelayCommand]
    private void MouseEnter()
    {
        BtnVisibility = Visibility.Visible;
    }

    [RelayCommand]
    private void MouseLeave()
    {
        BtnVisibility = Visibility.Hidden;
    }
    [ObservableProperty]
    int maxVolume;
    /// <summary>
    /// Setting a group's volume also copies it to each terminal in GroupData.TermInfos whose value
    /// differs; nothing reaches the server until SetVolume runs.
    /// </summary>
    public int Volume
    {
        get
        {
            if (ItemType == TargetType.Group)
            {
                return GroupData.Volume;
            }
            else
            {
                return TermInfo.Volume;
            }
        }
        set
        {
            if (ItemType == TargetType.Group)
            {
                GroupData.Volume = value;
                foreach (var term in GroupData.TermInfos)
                {
                    if (term.Volume != value)
                        term.Volume = value;
                }
            }
            else
            {
                TermInfo.Volume = value;
            }
            OnPropertyChanged(nameof(Volume));
            OnPropertyChanged(nameof(ShowVolume));
        }
    }
    /// <summary>
    /// Volume as a whole percentage of MaxVolume, truncated: 15 of 31 gives 100.0 * 15 / 31 =
    /// 48.38, shown as 48; 0 whenever MaxVolume is 0 or less.
    /// </summary>
    public int ShowVolume
    {
        get
        {
            if (MaxVolume <= 0) return 0;
            return (int)(100.0 * Volume / MaxVolume);
        }
    }
    /// <summary>
    /// While true, VolumeChanged sends nothing; VolumeDargStart sets it and VolumeDraged clears it
    /// and sends once, so a drag from 10 to 30 sends one request with 30.
    /// </summary>
    private bool volumeDragging = false;

    [RelayCommand]
    private void VolumeDraged()
    {
        volumeDragging = false;
        SetVolume();
    }

    [RelayCommand]
    private void VolumeDargStart()
    {
        volumeDragging = true;
    }

    [RelayCommand]
    private void VolumeChanged()
    {
        if (volumeDragging) return;
        SetVolume();
    }

    /// <summary>
    /// Sends the whole GroupData or TermInfo to the matching service; the call is not awaited, so
    /// the notification below is raised before any reply.
    /// </summary>
    private void SetVolume()
    {
        if (ItemType == TargetType.Group)
        {
            IGroupGRPC grpc = ServiceLocator.GetService<IGroupGRPC>();
            grpc.SetVolume(GroupData);
        }
        else
        {
            ITermGRPC termGRPC = ServiceLocator.GetService<ITermGRPC>();
            termGRPC.SetVolume(TermInfo);
        }

        OnPropertyChanged(nameof(Volume));
    }

    /// <summary>
    /// Each branch asks for confirmation with localized texts and does nothing on cancel. A group
    /// deletion refreshes terminals before publishing TermChangeEvent so listeners see the updated
    /// data; a terminal deletion only calls the server here.
    /// </summary>
    [RelayCommand]
    private async Task Delete()
    {
        bool? res;
        if (ItemType == TargetType.Group)
        {
            res = ConfirmDialog.Confirm(Visibility.Visible, Visibility.Hidden, Visibility.Visible,
                Application.Current.FindResource("NoticeTx") as string,
                (Application.Current.FindResource("DeleteGroupTx") as string) + GroupData.Name + "?",
                Application.Current.FindResource("BtnOK") as string, "",
                Application.Current.FindResource("BtnCancel") as string, null);
            if (res == true)
            {
                await ServiceLocator.GetService<IGroupGRPC>().DelGroupData(GroupData);
                await memoryDataService.RefreshTerm();
                ServiceLocator.GetService<IEventAggregator>().GetEvent<TermChangeEvent>().Publish();
            }
        }

        if (ItemType == TargetType.Term)
        {
            res = ConfirmDialog.Confirm(Visibility.Visible, Visibility.Hidden, Visibility.Visible,
                Application.Current.FindResource("NoticeTx") as string,
                (Application.Current.FindResource("DeleteTermTx") as string) + TermInfo.Name + "？",
                Application.Current.FindResource("BtnOK") as string, "",
                Application.Current.FindResource("BtnCancel") as string, null);
            if (res == true)
            {
                await ServiceLocator.GetService<ITermGRPC>().DelTermInfo(TermInfo);
            }
        }
    }

    /// <summary>
    /// Only publishes this node; the editing itself is left to subscribers of EditGroupOrTermEvent.
    /// </summary>
    [RelayCommand]
    private async void EditGroupOrTerm()
    {
        IEventAggregator eventAggregator = ServiceLocator.GetService<IEventAggregator>();
        eventAggregator.GetEvent<EditGroupOrTermEvent>().Publish(this);
    }

    [ObservableProperty]
    private string alarmColor = "Transparent";

    /// <summary>
    /// Token of the running flash loop; null or cancelled means no loop is running.
    /// </summary>
    private CancellationTokenSource? alarmCts;

    /// <summary>
    /// Brings the flashing in line with IsAlarm: a new loop starts only when alarming with no live
    /// token, so repeated calls do not start a second loop. Stopping cancels and resets the colour
    /// under the same lock the loop writes in, so no colour lands after the reset. Each call,
    /// whatever the branch, reports TermInfo.IsAlarm to the memory service callback.
    /// </summary>
    public void Alarm()
    {
        if (TermInfo == null) return;
        if (IsAlarm && (alarmCts == null || alarmCts.IsCancellationRequested))
        {
            // The loop keeps its own token in a local, so it checks and locks the token it was
            // started with even if alarmCts is later replaced.
            var cts = alarmCts = new CancellationTokenSource();
            string[] color = new[] { "blue", "red" };
            Task.Run(() =>
            {
                var index = 0;
                while (!cts.IsCancellationRequested)
                {
                    // The index goes 1, 0, 1, ... so the colour switches between red and blue
                    // every 400 ms until this task's own token is cancelled; the colour is written
                    // under the token's lock, so a cancel cannot fall between the check and the write.
                    index = (index + 1) % color.Length;
                    lock (cts) if (!cts.IsCancellationRequested) AlarmColor = color[index];
                    Task.Delay(400).Wait();
                }
            });
        }
        else if (!IsAlarm && alarmCts != null && !alarmCts.IsCancellationRequested)
        {
            lock (alarmCts)
            {
                alarmCts.Cancel();
                AlarmColor = "Transparent";
            }
        }
        memoryDataService?.Alarm?.Invoke(TermInfo.IsAlarm);       
    }

    /// <summary>
    /// Runs only while the terminal is alarming; after confirmation the flag is cleared and
    /// flashing stopped locally before the server call is awaited.
    /// </summary>
    [RelayCommand]
    private async void StopAlarm()
    {
        if (TermInfo == null || !TermInfo.IsAlarm) return;
        bool? res = ConfirmDialog.Confirm("是否关闭终端" + TermInfo.Name + "的警报？");
        if (res == true)
        {
            IsAlarm = false;
            Alarm();
            var termGRPC = ServiceLocator.GetService<ITermGRPC>();
            await termGRPC.StopAlarm(TermInfo);
        }
    }

    /// <summary>
    /// Matched by IsImage with ordinary case-sensitive string equality, so ".PNG" is not in the
    /// list.
    /// </summary>
    private static string[] imageExtensions = new[] { ".png", ".jpg", ".jpeg", ".bmp", ".gif" };
    public bool IsAlarm
    {
        get
        {
            return TermInfo.IsAlarm;
        }
        set
        {
            TermInfo.IsAlarm = value;
            OnPropertyChanged(nameof(IsAlarm));
        }
    }

    [RelayCommand]
    private async void UploadImage()
    {
        OpenFileDialog openFileDialog = new OpenFileDialog()
        {
            Title = "选择一张图片",
            Filter = "PNG|*.png|JPG|*.jpg|JPEG|*.jpeg|BMP|*.bmp|GIF|*.gif|All|*.*",
            RestoreDirectory = true,
            FilterIndex = 1,
            Multiselect = false
        };
        var res = openFileDialog.ShowDialog();
        if (res != true) return;
        FileInfo info = new FileInfo(openFileDialog.FileName);
        // The 4 MiB limit (4,194,304 bytes) is checked only when the extension is in
        // imageExtensions; other files go straight on to decoding.
        if (res == true && IsImage(info.Extension))
        {
            if (info.Length > 4 * 1024 * 1024) return;
        }
        // A file that cannot be read or decoded as an image is reported and not uploaded. The
        // file stays open while the image is read, and is closed after.
        FileStream stream = null;
        Image image;
        try
        {
            stream = info.OpenRead();
            image = Image.FromStream(stream);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
        {
            stream?.Dispose();
            ConfirmDialog.Confirm(Application.Current.FindResource("ReadFileErrorMsg") as string);
            return;
        }
        // The stream and decoded image are disposed when the block ends; the image is copied into
        // a Bitmap so GetPixel can read it.
        using (stream)
        using (Image img = image)
        {
            using (Bitmap bmp = new Bitmap(img))
            {
                var height = bmp.Height;
                var width = bmp.Width;
                // Two bytes per pixel, row by row from the top, so a 240 by 320 image gives
                // 153,600 bytes.
                var buffer = new byte[height * width * 2];
                var offset = 0;
                for (var i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        Color pixelColor = bmp.GetPixel(j, i);
                        // Keeps the top 5, 6 and 5 bits of red, green and blue; pixel (255, 128,
                        // 0) gives r 31, g 32, b 0, packed to 0xFC00 and stored low byte first as
                        // 0x00, 0xFC.
                        int r = (pixelColor.R >> 3) & 0x1f;
                        int g = (pixelColor.G >> 2) & 0x3f;
                        int b = (pixelColor.B >> 3) & 0x1f;
                        ushort color565 = (ushort)((r << 11) | (g << 5) | b);
                        buffer[offset] = (byte)(color565 & 0xFF);
                        buffer[offset + 1] = (byte)(color565 >> 8);
                        offset += 2;
                    }
                }
                var rpc = ServiceLocator.GetService<ITermGRPC>();
                var success = await rpc.SetImageAsync(buffer, height, width, TermInfo.IdAddress);
            }
        }
    }

    private bool IsImage(string extension)
    {
        return imageExtensions.Contains(extension);
    }

    [RelayCommand]
    private void UpdateSoftWave()
    {
        // Passes this node as a one-element array under the "terms" key, with no callback.
        var dialog = ServiceLocator.GetService<IDialogService>();
        dialog.ShowDialog("UpDateTermDialog", new DialogParameters
        {
            { "terms", new GroupOrTermTreeNode[] { this } }
        }, null);
    }

    [RelayCommand]
    void LinkConfig()
    {
        ServiceLocator.GetService<IEventAggregator>().GetEvent<SetIntercomEvent>().Publish(this);
    }

    /// <summary>
    /// Created on first read of LinkedTerms.
    /// </summary>
    public ObservableCollection<GroupOrTermTreeNode> linkedTerms;
    public ObservableCollection<GroupOrTermTreeNode> LinkedTerms
    {
        get
        {
            return linkedTerms ?? (linkedTerms = new ObservableCollection<GroupOrTermTreeNode>());
        }
        set
        {
            SetProperty(ref linkedTerms, value);
        }
    }

    /// <summary>
    /// Rebuilds LinkedTerms from TermInfo.Intercom ordered by Index, matching each TargetId against
    /// the shared tree nodes (terminal id or group id); unmatched targets are skipped. Entries at
    /// Index 2 to group 4 and Index 1 to term 9 give [term 9, group 4], and an empty intercom list
    /// leaves LinkedTerms empty.
    /// </summary>
    public void SetLinkInfo()
    {
        if (TermInfo == null) return;
        LinkedTerms.Clear();
        if (TermInfo.Intercom.Count() <= 0) return;
        var intercoms = TermInfo.Intercom.OrderBy(i => i.Index).ToList();
        foreach (var intercom in intercoms)
        {
            if (intercom.IsTerm)
            {
                var term = memoryDataService.TreeTermNodes.FirstOrDefault(t => t.TermInfo.Id == intercom.TargetId);
                if (term != null) LinkedTerms.Add(term);
            }
            else
            {
                var group = memoryDataService.TreeGroupNodes.FirstOrDefault(t => t.GroupData.Id == intercom.TargetId);
                if (group != null) LinkedTerms.Add(group);
            }
        }
    }
}
