/*
 * Presents one remote playback task for display and control, built from a RemoteTaskState whose
 * RemoteTaskInfo supplies the task type, targets, media list and play mode. The constructor stores
 * the info, state and current time and subscribes SetInformation to language changes; Init must
 * run next, because it builds the play-mode items, target tree nodes, debug flags, localized texts
 * and playing file that later calls read. Every user action goes through commandHandler, which
 * builds a RemoteTaskRequest carrying the task id plus the one value that command needs and
 * publishes it on PlayMediaEvent. UpdateState applies each new state from the remote side, leaving
 * CurrentTime alone while the progress bar is being dragged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Google.Protobuf.Collections;
using Prism.Commands;
using Prism.Events;
using DrareVik.Audio;
using DrareVik.Client.Core.Events;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace DrareVik.Client.Core.BindableObject
{
    public partial class PlayTaskNodeRemote : ObservableObject
    {
        /// <summary>
        /// Comes from the service locator and serves both the language-change subscription and the
        /// PlayMediaEvent publishing.
        /// </summary>
        private IEventAggregator eventAggregator;
        /// <summary>
        /// Sent only with SetWaveFormat; the SampleRate setter and SetWaveFormat are the only
        /// places that assign it.
        /// </summary>
        private WaveFormatInfo waveFormat;
        /// <summary>
        /// Backing field of UsePCM; commandHandler reads it as this.usePCM because a local of the
        /// same name hides it there.
        /// </summary>
        private bool usePCM;

        /// <summary>
        /// SetInformation reads TreeNodes, which only SetTarget assigns, so Init should run before
        /// the first LanguageChangeEvent for group or term targets.
        /// </summary>
        public PlayTaskNodeRemote(RemoteTaskState state)
        {
            Info = state.RemoteTaskInfo;
            this.State = state;
            CurrentTime = state.CurrentTime;
            eventAggregator = ServiceLocator.GetService<IEventAggregator>();
            eventAggregator.GetEvent<LanguageChangeEvent>().Subscribe(SetInformation);
        }
        /// <summary>
        /// The order matters: SetInformation joins the names of the TreeNodes that SetTarget has
        /// just built.
        /// </summary>
        public void Init()
        {
            InitPlayModeData();
            SetTarget();
            DebugMode();
            SetInformation();
            InitMedias();
        }
        private void InitMedias()
        {
            // A State.Index outside Files leaves no playing file, as SetTarget does.
            PlayingFile = Files.ElementAtOrDefault(State.Index);
        }

        /// <summary>
        /// Debug controls show for any task type other than Regular, and for every type when a
        /// debugger is attached, so a Regular task run under the debugger still shows them.
        /// </summary>
        private void DebugMode()
        {
            if (Info.TaskType == TaskType.Regular)
            {
                IsDebugMode = false;
                IsDebugVis = Visibility.Collapsed;
            }
            else
            {
                IsDebugMode = true;
                IsDebugVis = Visibility.Visible;
            }
            if (Debugger.IsAttached)
            {
                IsDebugMode = true;
                IsDebugVis = Visibility.Visible;
            }
        }

        [ObservableProperty]
        private Visibility _isDebugVis = Visibility.Collapsed;
        /// <summary>
        /// Together with bitDepth and channel, this is copied into waveFormat by the SampleRate
        /// setter; nothing in this class changes bitDepth or channel, so they stay 16 and 2.
        /// </summary>
        private int sampleRate = 44100;

        private int bitDepth = 16;
        private int channel = 2;

        [ObservableProperty]
        private List<int> sampleRates = new List<int>() { 8000, 16000, 22050, 32000, 44100, 48000 };

        /// <summary>
        /// Starts true; SetInformation sets it false for Regular tasks and no code here sets it
        /// back.
        /// </summary>
        [ObservableProperty]
        private bool controlVis = true;

        /// <summary>
        /// Rebuilds TreeNodes from scratch: Group targets list Info.Groups, while Term and every
        /// other target type list Info.Terms. IsNotBroadcast is false only for that last,
        /// other-type case.
        /// </summary>
        private void SetTarget()
        {
            TreeNodes = new List<GroupOrTermTreeNode>();
            // PlayingFile is set only when Files exists and holds more entries than State.Index;
            // otherwise it keeps its earlier value.
            if (Files is not null && Files.Count > State.Index)
            {
                PlayingFile = Files[State.Index];
            }
            if (Info.TargetType == TargetType.Group)
            {
                foreach (var group in Info.Groups)
                {
                    TreeNodes.Add(new GroupOrTermTreeNode(group));
                }
                IsNotBroadcast = true;
            }
            else if (Info.TargetType == TargetType.Term)
            {
                foreach (var term in Info.Terms)
                {
                    TreeNodes.Add(new GroupOrTermTreeNode(term));
                }
                IsNotBroadcast = true;
            }
            else
            {
                foreach (var term in Info.Terms)
                {
                    TreeNodes.Add(new GroupOrTermTreeNode(term));
                }
                IsNotBroadcast = false;
            }
        }

        [ObservableProperty]
        private bool isNotBroadcast;

        [ObservableProperty]
        private bool termVis;

        /// <summary>
        /// Runs at Init and again on every LanguageChangeEvent, so all texts are looked up afresh
        /// from the current application resources; the as-string casts give null for a resource
        /// that is not a string.
        /// </summary>
        private void SetInformation()
        {
            string termTx = Application.Current.FindResource("SelTermTx") as string;
            string groupTx = Application.Current.FindResource("SelGroupTx") as string;
            string allTx = Application.Current.FindResource("SelAllTx") as string;

            // Regular and Text get their own names; every other task type is shown as on-demand.
            if(Info.TaskType == TaskType.Regular)
            {
                TaskName = Application.Current.FindResource("MainCourseask") as string;
                ControlVis = false;
            }
            else if (Info.TaskType == TaskType.Text)
            {
                TaskName = Application.Current.FindResource("MainRTtask") as string;
            }
            else
            {
                TaskName = Application.Current.FindResource("OnDemand") as string;
            }


            if (Info.TargetType == TargetType.Group)
            {
                TargetTypeText = groupTx;
                TargetTitle = Application.Current.FindResource("TargetGroupText") as string + ":";
                // Names are joined with commas, e.g. nodes "A" and "B" give "A,B"; an empty
                // TreeNodes gives an empty string.
                var names = TreeNodes.Select(x => x.Name).ToArray();
                TargetName = string.Join(',',names) ?? "";
            }
            else if (Info.TargetType == TargetType.Term)
            {
                TargetTypeText = termTx;
                TargetTitle = Application.Current.FindResource("TargetTermText") as string + ":";

                var names = TreeNodes.Select(x => x.Name).ToArray();
                TargetName = string.Join(',', names) ?? "";
            }
            else
            {
                // For other target types TargetTitle and TargetName are not assigned, so they keep
                // whatever they held before.
                TargetTypeText = allTx;
            }
        }

        public int SampleRate
        {
            get { return sampleRate; }
            // The format is rebuilt and sent on every set, even when the value is unchanged,
            // because the result of SetProperty is not checked. The send is not awaited and is
            // dropped if another command is still in flight.
            set
            {
                SetProperty(ref sampleRate, value);
                waveFormat = new WaveFormatInfo()
                {
                    SampleRate = sampleRate,
                    BitDepth = bitDepth,
                    Channel = channel,
                };
                _ = commandHandler(PlayControlCommand.SetWaveFormat);
            }
        }

        /// <summary>
        /// Files and TargetType read straight through Info, so replacing it raises change
        /// notifications for both.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Files))]
        [NotifyPropertyChangedFor(nameof(TargetType))]
        private RemoteTaskInfo info;

        /// <summary>
        /// Sends SetUsePcm with the value set, on every set.
        /// </summary>
        public bool UsePCM
        {
            get { return usePCM; }
            set
            {
                SetProperty(ref usePCM, value);
                // Not awaited; like every command it is skipped if another one is still in flight.
                _ = commandHandler(PlayControlCommand.SetUsePcm);
            }
        }

        /// <summary>
        /// Only stores the format without sending anything; the next SampleRate set replaces it
        /// with a format built from its own fields.
        /// </summary>
        public void SetWaveFormat(WaveFormatInfo waveFormat)
        {
            this.waveFormat = waveFormat;
        }

        /// <summary>
        /// TaskId, IsPlaying and TotalTime read straight through State. CurrentTime is a separate
        /// field, so its notification fires here but its value changes only where it is assigned.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(TaskId))]
        [NotifyPropertyChangedFor(nameof(IsPlaying))]
        [NotifyPropertyChangedFor(nameof(TotalTime))]
        [NotifyPropertyChangedFor(nameof(CurrentTime))]
        private RemoteTaskState state;


        [ObservableProperty]
        private string targetTitle;

        [ObservableProperty]
        private string taskName;

        [ObservableProperty]
        private string targetName;

        [ObservableProperty]
        private string targetTypeText;

        /// <summary>
        /// Replaced with a new list on each SetTarget call.
        /// </summary>
        public List<GroupOrTermTreeNode> TreeNodes { get; set; }

        public TargetType TargetType { get => Info.TargetType; }

        public RepeatedField<MediaData> Files { get => Info.MediaDatas; }

        /// <summary>
        /// Id
        /// </summary>
        public int TaskId { get => State.TaskId; }

        public bool IsPlaying { get => State.IsPlaying; }

        public double TotalTime { get => State.TotalTime; }

        [RelayCommand]
        private async Task Next()
        {
            await commandHandler(PlayControlCommand.Next);
        }

        [RelayCommand]
        private async Task Prev()
        {
            await commandHandler(PlayControlCommand.Prev);
        }

        private DelegateCommand fileListOpenCmd;
        public DelegateCommand FileListOpenCmd => fileListOpenCmd ?? (fileListOpenCmd = new DelegateCommand(ExecuteFileListOpenCmd));

        private bool FileListIsOpen;
        /// <summary>
        /// A click while FileListIsOpen is set only clears the flag. Since the FilelistVis setter
        /// clears that flag 100 ms after the list is hidden, a click arriving within those 100 ms
        /// does not reopen the list; a later click toggles the list and sets the flag.
        /// </summary>
        void ExecuteFileListOpenCmd()
        {
            if (FileListIsOpen)
            {
                FileListIsOpen = false;
            }
            else
            {
                FilelistVis = !FilelistVis;
                FileListIsOpen = true;
            }

        }

        private DelegateCommand fileListDoubleClick;
        public DelegateCommand FileListDoubleClick => fileListDoubleClick ?? (fileListDoubleClick = new DelegateCommand(ExecuteFileListDoubleClick));

        /// <summary>
        /// Hides the list first, then sends SelectFile, which reads SelectedFile.Index, so
        /// SelectedFile must be set before this runs.
        /// </summary>
        async void ExecuteFileListDoubleClick()
        {
            FilelistVis = false;
            await commandHandler(PlayControlCommand.SelectFile);
        }

        [ObservableProperty]
        public MediaData selectedFile;
        private bool _filelistVis = false;
        public bool FilelistVis
        {
            get { return _filelistVis; }
            set
            {
                SetProperty(ref _filelistVis, value);
                if (!value)
                {
                    // The flag is reset on a thread-pool thread after the delay, not on the UI
                    // thread.
                    Task.Run(async () =>
                    {
                        await Task.Delay(100);
                        FileListIsOpen = false;
                    });
                }
            }
        }

        [ObservableProperty]
        private MediaData playingFile;

        [ObservableProperty]
        public int playingIndex;

        /// <summary>
        /// The guard makes this run once per instance. If no item has State.PlayMode,
        /// SelectedPlayMode is null and PlayModeViewChange shows every item unselected.
        /// </summary>
        private void InitPlayModeData()
        {
            if (PlayModeData is not null) return;
            PlayModeData = PlayModeItem.CreatePlayModeItems();
            SelectedPlayMode = PlayModeData.FirstOrDefault(d => d.PlayMode == this.State.PlayMode);
            PlayModeViewChange();
        }

        public List<PlayModeItem> PlayModeData { get; private set; }

        [ObservableProperty]
        private PlayModeItem selectedPlayMode;

        /// <summary>
        /// The view changes locally before the command is sent, not after the remote side confirms.
        /// </summary>
        [RelayCommand]
        private async Task PlayModeSelect()
        {
            PlayModeViewChange();
            await commandHandler(PlayControlCommand.SelectPlayMode);
        }

        /// <summary>
        /// Only the item equal to SelectedPlayMode gets the "on" icon and the highlight color; all
        /// the others get the plain icon and grey. The hover icon is collapsed on every item.
        /// </summary>
        private void PlayModeViewChange()
        {
            foreach (var p in PlayModeData)
            {
                if (p == SelectedPlayMode)
                {
                    p.IsSelected = true;
                    p.PlayModeIconVisibility = Visibility.Collapsed;
                    p.PlayModeOverIconVisibility = Visibility.Collapsed;
                    p.PlayModeOnIconVisibility = Visibility.Visible;
                    p.ModeNameColor = "#EA5B24";
                }
                else
                {
                    p.IsSelected = false;
                    p.PlayModeIconVisibility = Visibility.Visible;
                    p.PlayModeOverIconVisibility = Visibility.Collapsed;
                    p.PlayModeOnIconVisibility = Visibility.Collapsed;
                    p.ModeNameColor = "#CFCFCF";
                }
            }
        }

        [RelayCommand]
        private async Task Start()
        {
            await commandHandler(PlayControlCommand.Start);
        }

        [RelayCommand]
        private async Task Pause()
        {
            await commandHandler(PlayControlCommand.Pause);
        }

        /// <summary>
        /// Starts collapsed, while the Start button starts as Visible, the default Visibility
        /// value; UpdateState sets both from IsPlaying.
        /// </summary>
        private Visibility _pauseBtnVisbility = Visibility.Collapsed;
        public Visibility PauseBtnVisbility
        {
            get { return _pauseBtnVisbility; }
            set
            {
                SetProperty(ref _pauseBtnVisbility, value);
            }
        }

        private Visibility _startBtnVisbility;

        public Visibility StartBtnVisbility
        {
            get { return _startBtnVisbility; }
            set
            {
                SetProperty(ref _startBtnVisbility, value);
            }
        }

        [RelayCommand]
        private async Task Close()
        {
            await commandHandler(PlayControlCommand.Close);
        }

        /// <summary>
        /// Kept apart from State so that a drag can move it without the next state report pulling
        /// it back; each change also refreshes ProgressText.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ProgressText))]
        private double currentTime;

        [RelayCommand]
        private async Task ProgressChange()
        {
            await commandHandler(PlayControlCommand.SetProgress);
        }

        [RelayCommand]
        private async Task DragCompleted()
        {
            await commandHandler(PlayControlCommand.SetProgress);
        }

        /// <summary>
        /// While this flag is set, UpdateState leaves CurrentTime alone. The next commandHandler
        /// run that actually sends clears it.
        /// </summary>
        [RelayCommand]
        private void DragStart()
        {
            isSetProgress = true;
        }

        private bool isSetProgress = false;

        /// <summary>
        /// The format is picked by TotalTime: at an hour or more, TotalTime 3725 s with CurrentTime
        /// 65 s gives "0:01:05/1:02:05"; below it, 245 s with 65 s gives "01:05/04:05".
        /// </summary>
        public string ProgressText
        {
            get
            {
                var total = TimeSpan.FromSeconds(TotalTime);
                var curr = TimeSpan.FromSeconds(CurrentTime);
                if(TotalTime >= TimeSpan.FromHours(1).TotalSeconds)
                    return $"{curr.ToString("h\\:mm\\:ss")}/{total.ToString("h\\:mm\\:ss")}";
                else
                    return $"{curr.ToString("mm\\:ss")}/{total.ToString("mm\\:ss")}";
            }
        }

        /// <summary>
        /// Starts at 0 until the bound control sets it; both volume commands send this value.
        /// </summary>
        [ObservableProperty]
        private int volume = 0;

        private DelegateCommand _volumeDraged;
        public DelegateCommand VolumeDraged => _volumeDraged ?? (_volumeDraged = new DelegateCommand(ExecuteVolumeDraged));

        async void ExecuteVolumeDraged()
        {
            await commandHandler(PlayControlCommand.SetVolume);
        }

        private DelegateCommand _volumeChange;
        public DelegateCommand VolumeChange => _volumeChange ?? (_volumeChange = new DelegateCommand(ExecuteVolumeChange));

        async void ExecuteVolumeChange()
        {
            await commandHandler(PlayControlCommand.SetVolume);
        }


        
        /// <summary>
        /// Stays set across the config fetch, the publish and the 100 ms pause after it; commands
        /// arriving in that time are dropped, not queued.
        /// </summary>
        private bool isSenddingCommand = false;
        /// <summary>
        /// Every request carries the command and State.TaskId. The switch adds the one field that
        /// command needs, so Next, Prev, Start, Pause and Close carry nothing more.
        /// </summary>
        async Task commandHandler(PlayControlCommand command)
        {
            if (isSenddingCommand)
            {
                return;
            }
            isSenddingCommand = true;
            var message = new RemoteTaskRequest();
            message.Command = command;
            message.TaskId = TaskId;
            message.PlayRequestInfo = new PlayRequestInfo();

            bool usePCM = false;
            // The UsePCM system setting is fetched again for every command. If no entry comes
            // back, or its value is not "True" or "False" (ignoring case), it counts as false.
            var configs = await ServiceLocator.GetService<ISysConfGRPC>().GetSysConfigs("UsePCM");
            if (configs?.Count > 0)
            {
                bool.TryParse(configs[0].Value, out usePCM);
            }

            switch (command)
            {
                case PlayControlCommand.SelectFile:
                    message.PlayRequestInfo.Index = SelectedFile.Index;
                    break;
                case PlayControlCommand.SelectPlayMode:
                    // With no mode selected, SingleCycle is sent.
                    message.PlayRequestInfo.PlayMode = SelectedPlayMode?.PlayMode ?? PlayMode.SingleCycle;
                    break;
                case PlayControlCommand.SetVolume:
                    message.PlayRequestInfo.Volume = Volume;
                    break;
                case PlayControlCommand.SetProgress:
                    message.PlayRequestInfo.CurrentTime = CurrentTime;
                    break;
                case PlayControlCommand.SetWaveFormat:
                    message.PlayRequestInfo.WaveFormat = waveFormat;
                    break;
                case PlayControlCommand.SetUsePcm:
                    // Sends the field set through UsePCM, not the setting fetched above.
                    message.PlayRequestInfo.UsePCM = this.usePCM;
                    break;
                default:
                    break;
            }
            eventAggregator.GetEvent<PlayMediaEvent>().Publish(message);
            // Keeps the busy flag set for 100 ms after publishing, so rapid slider or button
            // events within that time are discarded.
            await Task.Delay(100);
            isSenddingCommand = false;
            // Clearing this lets UpdateState sync CurrentTime from the remote side again.
            isSetProgress = false;
        }

        [ObservableProperty]
        public bool isDebugMode;

        /// <summary>
        /// A null state is ignored. PlayModeData is only set by Init, so Init must have run before
        /// the first call.
        /// </summary>
        public void UpdateState(RemoteTaskState state)
        {
            if (state is null) return;
            this.State = state;
            // The Pause button shows while playing and the Start button otherwise, so only one of
            // them is visible.
            if(this.State.IsPlaying)
            {
                PauseBtnVisbility = Visibility.Visible;
                StartBtnVisbility = Visibility.Collapsed;
            }
            else
            {
                PauseBtnVisbility = Visibility.Collapsed;
                StartBtnVisbility = Visibility.Visible;
            }
            // A reported index outside Files leaves no playing file.
            PlayingFile = Files.ElementAtOrDefault(State.Index);
            // If no mode matches, the previous selection stays; otherwise the matched item is
            // shown selected and the others not.
            var data = PlayModeData.FirstOrDefault(pm => pm.PlayMode == State.PlayMode);
            if (data is not null)
            {
                data.IsSelected = true;
                this.SelectedPlayMode = data;
                PlayModeViewChange();
            }
            // While the user drags the progress bar, the reported time is ignored so the thumb is
            // not pulled back.
            if(!isSetProgress)
            {
                CurrentTime = state.CurrentTime;
            }
        }
    }
}
