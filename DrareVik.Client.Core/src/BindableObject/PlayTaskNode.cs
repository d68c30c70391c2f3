/*
 * Runs one playback task. It plays a list of audio files in turn and streams each file's audio,
 * together with control commands, through a gRPC client to a target set at a configured priority.
 * Starting a file opens it at PlayingIndex and builds an MP3 or PCM pipeline. It then starts a
 * sender loop and either plays the audio locally through a WaveOutEvent or reads it on a timed
 * loop. Reader callbacks and commands add AudioData to a shared queue, which SendAllData drains
 * into one request per call. When a file ends or is skipped, the stop handler picks the next index
 * by play mode, releases the player and opens the next file.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Google.Protobuf;
using NAudio.MediaFoundation;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using Prism.Commands;
using DrareVik.Audio;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database.Entity;
using DrareVik.Client.Database.Service;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace DrareVik.Client.Core.BindableObject
{
    public partial class PlayTaskNode : ObservableObject
    {
        private IFilePlayFileService filePlayFileService;
        /// <summary>
        /// Ids sent with every request: group ids for Group targets and term IdAddress values for
        /// Term targets. It stays empty for All.
        /// </summary>
        private List<int> targetIds;

        [ObservableProperty]
        private TargetType targetType;

        /// <summary>
        /// Priority put on each request. Init reads it from the system config for the target type;
        /// it is 0 when the config is missing or empty.
        /// </summary>
        private int priority;

        public Action<string> MessageAction;

        [ObservableProperty]
        private string targetTitle;

        [ObservableProperty]
        private string targetName;

        [ObservableProperty]
        private string targetTypeText;

        [ObservableProperty]
        private Visibility isDebugVis = Visibility.Collapsed;

        [ObservableProperty]
        private List<MediaPlayFile> files;

        /// <summary>
        /// Index into Files of the file OpenFile opens. SetNextFile may move it to Files.Count,
        /// which makes playback stop and resets it to 0.
        /// </summary>
        [ObservableProperty]
        private int playingIndex;

        [ObservableProperty]
        private MediaPlayFile selectedFile;

        [ObservableProperty]
        private MediaPlayFile playingFile;
        private DelegateCommand fileListOpenCmd;
        private bool _filelistVis = false;
        /// <summary>
        /// Set when the open button has just opened the list; hiding the list clears it after a
        /// delay, see FilelistVis.
        /// </summary>
        private bool FileListIsOpen;
        /// <summary>
        /// Set when the next index was already chosen by a list pick or by Prev, so that
        /// SetNextFile keeps that index once instead of applying the play mode.
        /// </summary>
        private bool IsListSelect = false;

        private DelegateCommand fileListDoubleClick;
        /// <summary>
        /// Task aimed at all targets. selectedIndex must be a valid index into files, because the
        /// file at it is read at once. Backing fields are written directly, so no change
        /// notifications fire here.
        /// </summary>
        public PlayTaskNode(List<MediaPlayFile> files, WaveFormat waveFormat, bool usePCM, int selectedIndex, int id)
        {
            this.files = files;
            this.waveFormat = waveFormat;
            this.usePCM = usePCM;
            playingIndex = selectedIndex;
            playingFile = files[selectedIndex];
            Id = id;
            targetType = TargetType.All;
            Init();
        }

        /// <summary>
        /// Task aimed at Group or Term targets. The tree nodes are copied into a new list, which
        /// Init reads for names and ids.
        /// </summary>
        public PlayTaskNode(List<MediaPlayFile> files, WaveFormat waveFormat, bool usePCM, int selectedIndex, int id, ICollection<GroupOrTermTreeNode> treeNodes, TargetType targetType)
        {
            this.files = files;
            this.waveFormat = waveFormat;
            this.usePCM = usePCM;
            playingIndex = selectedIndex;
            playingFile = files[selectedIndex];
            Id = id;
            TreeNodes = treeNodes.ToList();
            this.targetType = targetType;
            Init();
        }

        /// <summary>
        /// Runs unawaited from the constructors. The play mode list and the service lookup go
        /// through the dispatcher, so they run on the UI thread. Code after the config await runs
        /// later, so priority and the reply subscription are only in place once GetSysConfigs
        /// returns.
        /// </summary>
        private async void Init()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                PlayModeData = PlayModeItem.CreatePlayModeItems();
                SelectPlayModeData();
                filePlayFileService = ServiceLocator.GetService<IFilePlayFileService>();
            });
            if (Debugger.IsAttached)
            {
                IsDebugVis = Visibility.Visible;
            }
            var termTitle = Application.Current.FindResource("SelTermTx") as string;
            var groupTitle = Application.Current.FindResource("SelGroupTx") as string;
            var allTitle = Application.Current.FindResource("SelAllTx") as string;
            playHistory = new Stack<MediaPlayFile>();
            targetIds = new List<int>();
            realTimeGRPC = ServiceLocator.GetService<IRealTimeGRPC>();
            var baseConfGRPC = ServiceLocator.GetService<ISysConfGRPC>();
            dataService = ServiceLocator.GetService<MemoryDataService>();
            // Key for All targets; the Group and Term branches replace it with their own key.
            string configName = ConfigName.PriorityRealTimePlaybackToAll;
            if (TargetType == TargetType.All)
            {
                TargetTypeText = allTitle;
            }
            else if (TargetType == TargetType.Group)
            {
                TargetTypeText = groupTitle;
                TargetTitle = (Application.Current.FindResource("TargetGroupText") as string) + ":";
                string[] names = TreeNodes.Select(x => x.Name).ToArray();
                TargetName = string.Join(',', names) ?? "";
                targetIds.AddRange(TreeNodes.Select(t => t.GroupData.Id));
                configName = ConfigName.PriorityRealTimePlaybackToGroup;
            }
            else if (TargetType == TargetType.Term)
            {
                TargetTypeText = termTitle;
                targetIds.AddRange(TreeNodes.Select(t => t.TermInfo.IdAddress));
                TargetTitle = (Application.Current.FindResource("TargetTermText") as string) + ":";
                configName = ConfigName.PriorityRealTimePlaybackToSelectedTerm;
                string[] names = TreeNodes.Select(t => t.Name).ToArray();
                TargetName = string.Join(',', names) ?? "";
            }
            var configs = await baseConfGRPC.GetSysConfigs(configName);
            if (configs == null || configs.Count == 0)
            {
                priority = 0;
            }
            else
            {
                // The first returned config value is taken as the priority and must parse as an
                // integer.
                priority = int.Parse(configs[0].Value);
            }
            // Replies for every task arrive here, and CallBack keeps only those whose TaskId
            // matches Id. ExecuteCloseCmd removes the handler.
            realTimeGRPC.PlayingCallback += CallBack;
        }

        #region

        public int Id { get; }
        public List<GroupOrTermTreeNode> TreeNodes { get; set; }

        /// <summary>
        /// Hiding the list clears FileListIsOpen only after 100 ms. As a result, a click on the
        /// open button in that window only clears the flag in ExecuteFileListOpenCmd instead of
        /// reopening the list.
        /// </summary>
        public bool FilelistVis
        {
            get
            {
                return _filelistVis;
            }

            set
            {
                SetProperty(ref _filelistVis, value);
                if (!value)
                {
                    Task.Run(async () =>
                    {
                        await Task.Delay(100);
                        FileListIsOpen = false;
                    });
                }
            }
        }

        public DelegateCommand FileListOpenCmd => fileListOpenCmd ?? (fileListOpenCmd = new DelegateCommand(ExecuteFileListOpenCmd));

        /// <summary>
        /// If the list was just opened, this clears the flag and does nothing else. Otherwise it
        /// toggles visibility and marks the list as open.
        /// </summary>
        void ExecuteFileListOpenCmd()
        {
            if (FileListIsOpen)
            {
                FileListIsOpen = false;
                return;
            }
            else
            {
                FilelistVis = !FilelistVis;
                FileListIsOpen = true;
                return;
            }
        }

        /// <summary>
        /// Selects the mode at index, the first by default, and restyles every mode item to match.
        /// </summary>
        public void SelectPlayModeData(int index = 0)
        {
            SelectedPlayMode = PlayModeData[index];
            ExecutePlayModeSelectCmd();
        }

        public DelegateCommand FileListDoubleClick => fileListDoubleClick ?? (fileListDoubleClick = new DelegateCommand(ExecuteFileListDoubleClick));

        /// <summary>
        /// IsListSelect makes SetNextFile keep the chosen index. Stop then halts the local player,
        /// whose stopped handler opens the chosen file while playing is set; when idle, nothing
        /// starts.
        /// </summary>
        void ExecuteFileListDoubleClick()
        {
            FilelistVis = false;
            PlayingFile = SelectedFile;
            PlayingIndex = Files.IndexOf(SelectedFile);
            ExecuteNext = false;
            IsListSelect = true;
            Stop();
        }

        #region 播放模式
        public List<PlayModeItem> PlayModeData { get; private set; }

        private DelegateCommand _playModeSelectCmd;
        public DelegateCommand PlayModeSelectCmd =>
            _playModeSelectCmd ?? (_playModeSelectCmd = new DelegateCommand(ExecutePlayModeSelectCmd));

        /// <summary>
        /// Only the item equal to selectedPlayMode gets the highlighted icon and orange name; every
        /// other item gets the normal icon and grey.
        /// </summary>
        void ExecutePlayModeSelectCmd()
        {
            foreach (var item in PlayModeData)
            {
                if (item == selectedPlayMode)
                {
                    item.IsSelected = true;
                    item.PlayModeIconVisibility = Visibility.Collapsed;
                    item.PlayModeOverIconVisibility = Visibility.Collapsed;
                    item.PlayModeOnIconVisibility = Visibility.Visible;
                    item.ModeNameColor = "#EA5B24";
                }
                else
                {
                    item.IsSelected = false;
                    item.PlayModeIconVisibility = Visibility.Visible;
                    item.PlayModeOverIconVisibility = Visibility.Collapsed;
                    item.PlayModeOnIconVisibility = Visibility.Collapsed;
                    item.ModeNameColor = "#CFCFCF";
                }
            }
        }

        /// <summary>
        /// Returns the application-level resource under Key as text.
        /// </summary>
        public static string GetResource(string Key)
        {
            var myResource = Application.Current.Resources;
            return myResource[Key].ToString();
        }

        private PlayModeItem selectedPlayMode;

        public PlayModeItem SelectedPlayMode
        {
            get
            {
                return selectedPlayMode;
            }

            set
            {
                SetProperty(ref selectedPlayMode, value);
            }
        }
        #endregion
        #region 放歌
        private IRealTimeGRPC realTimeGRPC;

        /// <summary>
        /// 后台数据服务
        /// </summary>
        private MemoryDataService dataService;

        /// <summary>
        /// Replaces the list and index without restarting playback. The new index applies when the
        /// next file is opened, and the history is left as it is.
        /// </summary>
        public void SetNewFileLists(List<MediaPlayFile> files, int selectedIndex)
        {
            Files = files;
            PlayingIndex = selectedIndex;
        }

        /// <summary>
        /// Format used for PCM conversion of files opened after this call. Opening an MP3 replaces
        /// it with that file's own format, which later PCM files then use.
        /// </summary>
        public void SetWaveFormat(WaveFormat waveFormat)
        {
            this.waveFormat = waveFormat;
        }

        [ObservableProperty]
        private Visibility startBtnVisbility = Visibility.Visible;

        [ObservableProperty]
        private string playingFileName;

        /// <summary>
        /// 音频输入
        /// </summary>
        private MyWaveFormatConversionProvider conversionProvider;

        /// <summary>
        /// 音频输入
        /// </summary>
        private SwanAudioFileReader audioFileReader;

        private WaveFormat waveFormat;

        /// <summary>
        /// 使用原始数据
        /// </summary>
        [ObservableProperty]
        private bool usePCM = false;

        /// <summary>
        /// 是否播放中
        /// </summary>
        private bool playing = false;

        /// <summary>
        /// 自动播放，开启将直接播放电脑声音
        /// </summary>
        private bool AutoPlay = true;

        /// <summary>
        /// 音频播放器
        /// </summary>
        private IWavePlayer audioPlayer;

        /// <summary>
        /// 音频数据模式
        /// </summary>
        private AudioMode dataMode;

        /// <summary>
        /// 开始发送数据取消标识
        /// </summary>
        private CancellationTokenSource PlayingControlToken;

        /// <summary>
        /// Set by StartOrResume and cleared by a full stop; it stays true while the task moves from
        /// file to file.
        /// </summary>
        public bool Playing => playing;

        private int firstSecondCount;//获取发送数据时第一次发送数据的大小

        private byte[] first;

        /// <summary>
        /// Sequence number stamped on each queued AudioData, audio and commands alike.
        /// StartSendAudio resets it to 0 for each file.
        /// </summary>
        private int key = 0;

        /// <summary>
        /// Filled by reader callbacks and control commands and drained by SendAllData. Enqueueing
        /// and draining lock on this queue object.
        /// </summary>
        [ObservableProperty]
        private Queue<AudioData> audioDataQueue = new Queue<AudioData>();//待发送音频数据队列

        /// <summary>
        /// Format sent with every request. It comes from the output format for PCM and from the MP3
        /// header for MP3.
        /// </summary>
        private WaveFormatInfo audioFomat;//音频格式定义

        /// <summary>
        /// 发送的采样率
        /// </summary>
        private int sampleRate = 44100;

        /// <summary>
        /// 发送的比特数
        /// </summary>
        private int bitDepth = 16;

        /// <summary>
        /// 发送的声道数
        /// </summary>
        private int channel = 2;

        /// <summary>
        /// Marks a skip by Next rather than a natural end. SetNextFile, the stop handler and Stop
        /// read it, and the handler clears it after choosing the next file.
        /// </summary>
        private bool ExecuteNext = false;

        /// <summary>
        /// Scaled by 0.01 for the local player, so 100 is full volume; it is sent unscaled with
        /// SetVolume.
        /// </summary>
        [ObservableProperty]
        private int volume = 0;
        /// <summary>
        /// Files left behind, pushed by SetNextFile and popped by SetPrevFile.
        /// </summary>
        private Stack<MediaPlayFile> playHistory;
        #endregion

        /// <summary>
        /// Drives StartOrResume and the read loop: Playing reads, Paused idles, Stopped ends the
        /// loop.
        /// </summary>
        public PlaybackState PlaybackState { get; private set; }
        /// <summary>
        /// Chooses the next PlayingIndex after a file ends or is skipped and returns false when
        /// playback should stop. A list pick keeps the index already set. Otherwise the current
        /// file goes onto the history and the mode decides. For example, in InOrder with 3 files at
        /// index 2, a natural end gives 3, which fails the final check and stops, while a skip
        /// wraps to 0.
        /// </summary>
        private bool SetNextFile()
        {
            //播放列表选中歌曲
            if (IsListSelect)
            {
                IsListSelect = false;
                return true;
            }
            if (PlayingIndex != -1 && PlayingIndex < Files.Count)
            {
                playHistory.Push(Files[PlayingIndex]);
            }
            // In single play, a natural end returns false and stops; only a skip advances, wrapping
            // at the end.
            if (selectedPlayMode.PlayMode == PlayMode.SingleTx)//单曲播放
            {
                if (ExecuteNext)
                {
                    PlayingIndex++;
                    if (PlayingIndex >= Files.Count)
                        PlayingIndex = 0;
                }
                else
                {
                    return false;
                }
            }
            else if (selectedPlayMode.PlayMode == PlayMode.SingleCycle)//单曲循环
            {
                // In single loop, a natural end keeps the same index so the file repeats; a file
                // that could not be read is skipped as Next does; a negative index is reset to 0.
                if (ExecuteNext || Files.ElementAtOrDefault(PlayingIndex)?.ReadError == true)
                {
                    PlayingIndex++;
                    if (PlayingIndex >= Files.Count)
                        PlayingIndex = 0;
                }
                else if (PlayingIndex < 0)
                {
                    PlayingIndex = 0;
                }
            }
            else if (selectedPlayMode.PlayMode == PlayMode.InOrder)//顺序不循环
            {
                // A natural end may step past the last file here, which the final check turns into
                // a stop.
                PlayingIndex++;
                if (ExecuteNext)
                {
                    if (PlayingIndex >= Files.Count)
                        PlayingIndex = 0;
                }
            }
            else if (selectedPlayMode.PlayMode == PlayMode.CycleTx)//列表循环
            {
                PlayingIndex++;
                if (PlayingIndex >= Files.Count)
                    PlayingIndex = 0;
            }
            else if (selectedPlayMode.PlayMode == PlayMode.RanPlayTx)//全部随机
            {
                // Picks a different index at random. With one file the same index is taken; with
                // an empty list Next(0) gives 0 and the final check returns false.
                var random = new Random();
                int next = random.Next(Files.Count);
                while (next == PlayingIndex && Files.Count > 1)
                {
                    next = random.Next(Files.Count);
                }
                PlayingIndex = next;
            }
            if (PlayingIndex >= Files.Count)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns to the last file in the history, or one index back when the history is empty,
        /// never below 0. IsListSelect then makes SetNextFile keep this choice.
        /// </summary>
        private void SetPrevFile()
        {
            if (playHistory.Count > 0)
            {
                var file = playHistory.Pop();
                // IndexOf returns -1 if the file is no longer in the current list; the first file
                // is taken then.
                PlayingIndex = Math.Max(Files.IndexOf(file), 0);
            }
            else
            {
                PlayingIndex--;
                if (PlayingIndex < 0)
                {
                    PlayingIndex = 0;
                }
            }
            ExecuteNext = false;
            IsListSelect = true;
        }

        /// <summary>
        /// Opens the file at PlayingIndex, then starts sending and playing it. On any failure the
        /// file is marked unreadable, the player released and the stop handler run directly, so the
        /// next file is chosen as for a natural end.
        /// </summary>
        private void OpenFile()
        {
            PlayingFile = Files[PlayingIndex];
            StartBtnVisbility = Visibility.Collapsed;
            PauseBtnVisbility = Visibility.Visible;
            try
            {
                CreateInputStream(PlayingFile.FilePath);
                CurrentTime = 0;
                Files[PlayingIndex].ReadError = false;
                TotalTime = audioFileReader.TotalTime.TotalMilliseconds;
                StartSendAudio();
            }
            catch (Exception e)
            {
                ReadFileError();
                DisposePlayer();
                AudioPlayer_PlaybackStopped(null, null);
            }
        }

        /// <summary>
        /// Shows the read error for 5 s on a background task. When no file in the list is readable,
        /// it stops fully; playing is then false, so the stop handler that follows does not try
        /// another file.
        /// </summary>
        private void ReadFileError()
        {
            Files[PlayingIndex].ReadError = true;
            Task.Run(async () =>
            {
                ErrorVis = Visibility.Visible;
                ErrorMessage = Application.Current.FindResource("ReadFileErrorMsg") as string;
                await Task.Delay(5000);
                ErrorVis = Visibility.Hidden;
            });
            if (!Files.Any(f => !f.ReadError))
            {
                Stop(true);
            }
        }

        /// <summary>
        /// Runs when the local player stops, when the read loop ends, or directly after a failed
        /// open. It does nothing after a full stop because playing is false then. A natural end
        /// first waits overLoadCount*ReadDelay ms: after the read loop has run 81 times,
        /// overLoadCount is 2, so with ReadDelay 1000 the wait is 2000 ms. A skip sends Pass
        /// instead.
        /// </summary>
        private async void AudioPlayer_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (playing)
            {
                if (!ExecuteNext)
                {
                    await Task.Delay(overLoadCount * ReadDelay);
                }
                else
                {
                    SendPlayControlCommand(PlayControlCommand.Pass, 0);
                }
                // Cleared once SetNextFile has read it through the playback mode branches; a later
                // skip sets it again.
                bool ok = SetNextFile();
                ExecuteNext = false;
                // No next file: stop fully and return to the first file for the next Start.
                if (!ok)
                {
                    Stop(true);
                    PlayingIndex = 0;
                    return;
                }
                // Releases the player and cancels the sender, yielding 1 ms each pass, until
                // audioPlayer is null before OpenFile creates new ones.
                while (audioPlayer != null)
                {
                    DisposePlayer();
                    DisposeSender();
                    await Task.Delay(1);
                }
                OpenFile();
            }
        }
        #region 命令

        private DelegateCommand startCmd;
        /// <summary>
        /// 开始播放
        /// </summary>
        public DelegateCommand StartCmd => startCmd ?? (startCmd = new DelegateCommand(ExecuteStartCmd));

        void ExecuteStartCmd()
        {
            StartOrResume();
        }

        private DelegateCommand pauseCmd;

        /// <summary>
        /// 暂停播放
        /// </summary>
        public DelegateCommand PauseCmd => pauseCmd ?? (pauseCmd = new DelegateCommand(ExecutePauseCmd));

        /// <summary>
        /// Shows the Start button, then pauses locally and on the server.
        /// </summary>
        void ExecutePauseCmd()
        {
            StartBtnVisbility = Visibility.Visible;
            PauseBtnVisbility = Visibility.Collapsed;
            Pause();
        }



        private DelegateCommand nextCmd;

        public DelegateCommand NextCmd => nextCmd ?? (nextCmd = new DelegateCommand(ExecuteNextCmd));

        /// <summary>
        /// While playing, this marks a skip and stops the current player; its stopped handler then
        /// sends Pass and moves on. When idle it acts like Start.
        /// </summary>
        void ExecuteNextCmd()
        {
            if (playing)
            {
                ExecuteNext = true;
                Stop();
            }
            else
            {
                ExecuteStartCmd();
            }
        }

        private DelegateCommand prevCmd;
        public DelegateCommand PrevCmd => prevCmd ?? (prevCmd = new DelegateCommand(ExecutePrevCmd));

        /// <summary>
        /// While playing, this picks the previous file first, then stops so that the stop handler
        /// opens it. When idle it starts the current file instead.
        /// </summary>
        void ExecutePrevCmd()
        {
            if (playing)
            {
                SetPrevFile();
                Stop();
            }
            else
            {
                ExecuteStartCmd();
            }
        }

        /// <summary>
        /// With stop false, only the local player stops and the sender is cancelled, and the stop
        /// handler then opens the next file. With stop true, the server gets Stop, playing is
        /// cleared and the player released, so no next file follows. The position resets unless a
        /// skip is in progress.
        /// </summary>
        public void Stop(bool stop = false)
        {
            PlaybackState = PlaybackState.Stopped;
            if (AutoPlay)
            {
                audioPlayer?.Stop();
            }
            if (stop)
            {
                SendPlayControlCommand(PlayControlCommand.Stop, 0);
                playing = false;
                StartBtnVisbility = Visibility.Visible;
                PauseBtnVisbility = Visibility.Collapsed;
                DisposePlayer();
            }
            // Cancelling ends the sender loop, the progress updates and the read loop tied to this
            // token.
            PlayingControlToken?.Cancel();
            if (!ExecuteNext)
                CurrentTime = 0;
        }

        #endregion
        #region 音量控制

        public DelegateCommand CloseCmd => _closeCmd ?? (_closeCmd = new DelegateCommand(ExecuteCloseCmd));
        public Action<PlayTaskNode> CloseAction;

        /// <summary>
        /// Stops fully, stops listening for server replies and hands this node to its owner through
        /// CloseAction.
        /// </summary>
        void ExecuteCloseCmd()
        {
            Stop(true);
            realTimeGRPC.PlayingCallback -= CallBack;
            CloseAction?.Invoke(this);
        }

        private DelegateCommand _closeCmd, _volumeDraged, _volumeDargStart, _volumeChange;
        public DelegateCommand VolumeDraged => _volumeDraged ?? (_volumeDraged = new DelegateCommand(ExecuteVolumeDraged));

        /// <summary>
        /// Only the server gets the value here; the local player takes Volume when a file is
        /// opened.
        /// </summary>
        void ExecuteVolumeDraged()
        {
            SendPlayControlCommand(PlayControlCommand.SetVolume, Volume);
        }


        public DelegateCommand VolumeDargStart => _volumeDargStart ?? (_volumeDargStart = new DelegateCommand(ExecuteVolumeDargStart));

        void ExecuteVolumeDargStart()
        {
        }

        public DelegateCommand VolumeChange => _volumeChange ?? (_volumeChange = new DelegateCommand(ExecuteVolumeChange));

        void ExecuteVolumeChange()
        {
            SendPlayControlCommand(PlayControlCommand.SetVolume, Volume);
        }

        #endregion
        #region 播放

        /// <summary>
        /// From Paused, this resumes the local player and sends Run. From Stopped, it sets playing
        /// and opens the file at PlayingIndex. While Playing, only the buttons change.
        /// </summary>
        private void StartOrResume()
        {
            StartBtnVisbility = Visibility.Collapsed;
            PauseBtnVisbility = Visibility.Visible;
            if (PlaybackState == PlaybackState.Paused)
            {
                if (AutoPlay)
                {
                    audioPlayer.Play();
                }
                PlaybackState = PlaybackState.Playing;
                SendPlayControlCommand(PlayControlCommand.Run, 0);
            }
            else if (PlaybackState == PlaybackState.Stopped)
            {
                playing = true;
                OpenFile();
            }
        }

        /// <summary>
        /// Pauses the local player when there is one, then tells the server to pause as well.
        /// </summary>
        private void Pause()
        {
            if (AutoPlay) audioPlayer?.Pause();
            PlaybackState = PlaybackState.Paused;
            SendPlayControlCommand(PlayControlCommand.Pause, 0);
        }

        /// <summary>
        /// 读取音频文件
        /// </summary>
        /// <param name="fileName">文件名</param>
        private void CreateInputStream(string fileName)
        {
            try
            {
                audioFileReader = new SwanAudioFileReader(fileName);
            }
            catch
            {
                throw;
            }
            if (fileName.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase) && !usePCM)
            {
                dataMode = AudioMode.Mp3;
                waveFormat = audioFileReader.WaveFormat;
            }
            else
            {
                dataMode = AudioMode.Pcm;
                SampleChannel waveChannel = new SampleChannel(audioFileReader, true);
                SampleToWaveProvider16 s2w16 = new SampleToWaveProvider16(waveChannel);
                // Without a format from the caller, 44100 Hz, 16-bit stereo is used.
                if (waveFormat == null) waveFormat = new WaveFormat(sampleRate, bitDepth, channel);
                conversionProvider = new MyWaveFormatConversionProvider(waveFormat, s2w16);
            }
        }

        /// <summary>
        /// Plays the file locally with a WaveOutEvent that pulls from the MP3 reader or from the
        /// PCM conversion, the same objects whose callbacks StartSendAudio hooked. Its stopped
        /// event leads to the next file.
        /// </summary>
        private void AutoPlayAudio()
        {
            // Bytes per second of the format: for example, 16 * 44100 * 2 / 8 = 176400.
            firstSecondCount = waveFormat.BitsPerSample * waveFormat.SampleRate * waveFormat.Channels / 8;
            audioPlayer = new WaveOutEvent();//初始换播放器
            if (dataMode == AudioMode.Mp3)
            {
                audioPlayer.Init(audioFileReader);
            }
            else
            {
                audioPlayer.Init(conversionProvider);
            }

            audioPlayer.PlaybackStopped += AudioPlayer_PlaybackStopped;
            audioPlayer.Volume = Volume * 0.01f;
            ProgressUpdate();
            PlaybackState = PlaybackState.Playing;
            audioPlayer?.Play();
        }

        /// <summary>
        /// Reads without a local player. Every ReadDelay - 20 ms it reads ReadDelay's worth of
        /// bytes, 176400 for 44.1 kHz 16-bit stereo, and updates progress. It ends when a read
        /// returns 0 or the token is cancelled, then runs the stop handler. Every 40 reads adds one
        /// to overLoadCount, the handler's wait in units of ReadDelay.
        /// </summary>
        private void PlayThread()
        {
            int count = waveFormat.BitsPerSample * waveFormat.SampleRate * waveFormat.Channels * (ReadDelay / 1000) / 8;
            int readDelay = ReadDelay - 20;
            PlaybackState = PlaybackState.Playing;
            int overLoad = 0;
            overLoadCount = 0;
            // Keeps this file's token, so that a later StartSendAudio replacing
            // PlayingControlToken leaves this loop bound to its own file.
            var token = PlayingControlToken;
            Task.Run(async () =>
            {
                byte[] buffer = new byte[count * 2];
                audioFileReader.Read(buffer, 0, count);
                while (!token.IsCancellationRequested)
                {
                    if (PlaybackState == PlaybackState.Playing)
                    {
                        int len = 0, readLen = count;
                        if (overLoad == overLoadDefault)
                        {
                            overLoad = 0;
                            overLoadCount++;
                        }
                        if (dataMode == AudioMode.Mp3)
                        {
                            len = audioFileReader.Read(buffer, 0, readLen);
                        }
                        else
                        {
                            //读取的一次的总数据
                            len = conversionProvider.Read(buffer, 0, readLen);
                        }
                        var time = audioFileReader?.CurrentTime ?? TimeSpan.Zero;
                        var total = audioFileReader?.TotalTime ?? TimeSpan.Zero;

                        CurrentTime = time.TotalMilliseconds;
                        // h:mm:ss is used when the file lasts an hour or more, and mm:ss
                        // otherwise.
                        if (TotalTime >= TimeSpan.FromHours(1).TotalMilliseconds)
                            ProgressText = time.ToString(@"h\:mm\:ss") + "/" + total.ToString(@"h\:mm\:ss");
                        else
                            ProgressText = time.ToString(@"mm\:ss") + "/" + total.ToString(@"mm\:ss");

                        overLoad++;
                        if (len == 0)
                        {
                            token.Cancel();
                        }
                        await Task.Delay(readDelay);
                    }
                    else if (PlaybackState == PlaybackState.Stopped)
                    {
                        break;
                    }
                    else if (PlaybackState == PlaybackState.Paused)
                    {
                        await Task.Delay(1);
                    }
                }
                AudioPlayer_PlaybackStopped(null, null);
            });
        }

        /// <summary>
        /// Number of reads that make up one step of overLoadCount.
        /// </summary>
        private int overLoadDefault = 40;
        private int overLoadCount = 0; //计算累计的延时

        /// <summary>
        /// Read loop period in ms and the unit of the stop handler's wait. In PlayThread
        /// ReadDelay/1000 is integer division, so 1000 gives one second of audio per read.
        /// </summary>
        private int ReadDelay = 1000;

        [ObservableProperty]
        private double totalTime = 100;

        [ObservableProperty]
        private double currentTime = 0;

        /// <summary>
        /// 进度更新
        /// </summary>
        private async void ProgressUpdate()
        {
            // Updates progress every 100 ms while AutoPlay plays the file, until the token of that
            // file is cancelled.
            var token = PlayingControlToken;
            while (!token.IsCancellationRequested)
            {
                var time = audioFileReader?.CurrentTime ?? TimeSpan.Zero;
                var total = audioFileReader?.TotalTime ?? TimeSpan.Zero;

                CurrentTime = time.TotalMilliseconds;
                if (TotalTime >= TimeSpan.FromHours(1).TotalMilliseconds)
                    ProgressText = time.ToString(@"h\:mm\:ss") + "/" + total.ToString(@"h\:mm\:ss");
                else
                    ProgressText = time.ToString(@"mm\:ss") + "/" + total.ToString(@"mm\:ss");
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Copies count bytes into a new AudioData with the next key and queues it; null or empty
        /// buffers add nothing.
        /// </summary>
        void OnAudioReaded(byte[] buffer, int count)
        {
            if (buffer == null || count == 0) return;
            AudioData data = new AudioData
            {
                Data = ByteString.CopyFrom(buffer, 0, count),
                Count = count,
                Key = key++,
                IsControlMessage = false
            };

            lock (AudioDataQueue)
            {
                AudioDataQueue.Enqueue(data);
            }

        }
        /// <summary>
        /// Formats bytes as uppercase hex with a 0x prefix, joined by commas with a trailing comma;
        /// {1, 255} gives 0x01,0xFF,.
        /// </summary>
        private string PrintByteMessage(byte[] message)
        {
            string[] values = new string[message.Length];
            for (int i = 0; i < message.Length; i++)
            {
                values[i] = "0x" + Convert.ToString(message[i], 16).PadLeft(2, '0').ToUpper();
            }
            return string.Join(",", values) + ",";
        }

        /// <summary>
        /// Queues the command behind any pending audio and sends the whole queue at once, so
        /// commands keep their key order relative to the data.
        /// </summary>
        private void SendPlayControlCommand(PlayControlCommand cmd, int value)
        {

            AudioData data = new AudioData();
            data.Key = key++;
            data.IsControlMessage = true;
            data.Command = cmd;
            data.CommandValue = value;
            lock (AudioDataQueue) AudioDataQueue.Enqueue(data);
            SendAllData();
        }

        /// <summary>
        /// 开始发送数据
        /// </summary>
        private void StartSendAudio()
        {
            key = 0;
            if (dataMode == AudioMode.Pcm)//如果是PCM则读取waveForm更加方便
            {
                audioFomat = new WaveFormatInfo() { BitDepth = waveFormat.BitsPerSample, SampleRate = waveFormat.SampleRate, Channel = waveFormat.Channels };
                conversionProvider.OnAudioBufferReaded = null;
                conversionProvider.OnAudioBufferReaded += OnAudioReaded;
            }
            else if (dataMode == AudioMode.Mp3)//如果是Mp3则需要读取第一帧获取音频信息
            {

                Mp3WaveFormat fomat = audioFileReader.Mp3WaveFormat;
                // A header value of 0 bits per sample is sent as 16.
                audioFomat = new WaveFormatInfo() { BitDepth = fomat.BitsPerSample == 0 ? 16 : fomat.BitsPerSample, SampleRate = fomat.SampleRate, Channel = fomat.Channels };
                audioFileReader.OnMp3FrameReaded = null;
                audioFileReader.OnMp3FrameReaded += OnAudioReaded;
            }
            var token = PlayingControlToken = new CancellationTokenSource();
            // The loop blocks its own thread with Wait and checks only this file's token, so a new
            // file gets its own loop.
            new Task(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    if (AudioDataQueue.Count <= 0)
                    {
                        Task.Delay(1).Wait();
                    }
                    else
                    {
                        Task.Delay(5).Wait();
                        SendAllData();
                    }
                }
            }).Start();
            SendPlayControlCommand(PlayControlCommand.Start, 0);
            try
            {
                if (AutoPlay) AutoPlayAudio();
                else PlayThread();
            }
            catch (Exception)
            {
                PlayingControlToken.Cancel();
            }
        }

        /// <summary>
        /// Builds one request with format, audio format (parsed from dataMode's name), priority,
        /// Id, target type and target ids, moves every queued item into it and writes it. Write
        /// errors are dropped. It is called both by the sender loop and by each control command, so
        /// either may carry pending audio.
        /// </summary>
        private void SendAllData()
        {

            var request = new AudioPackageRequest() { WaveFormat = audioFomat, AudioFormat = (AudioFormat)Enum.Parse(typeof(AudioFormat), dataMode.ToString()), Priority = priority, TaskId = Id, TargetType = TargetType };
            request.TargetIds.AddRange(targetIds);
            AudioData data;
            // Locked, as the reader's callback and the commands add to the queue from their own
            // threads while the sender loop drains it.
            lock (AudioDataQueue)
            {
                while (AudioDataQueue != null && AudioDataQueue.TryPeek(out data))
                {
                    AudioDataQueue.TryDequeue(out _);
                    if (data != null)
                    {
                        request.Data.Add(data);
                    }
                }
            }
            try
            {
                realTimeGRPC.WritePackage(request);
            }
            catch
            {
                //ignore
            }
        }
        #endregion
        [ObservableProperty]
        private Visibility pauseBtnVisbility = Visibility.Collapsed;

        [ObservableProperty]
        private bool isSendToServer = true;

        [ObservableProperty]
        private string readErrorMessage;

        [ObservableProperty]
        private string progressText;

        private DelegateCommand _progressChange;
        public DelegateCommand ProgressChange => _progressChange ?? (_progressChange = new DelegateCommand(ExecuteProgressChange));

        void ExecuteProgressChange()
        {
            SetProgress();
        }

        private DelegateCommand _dragCompletedCmd, _dragStartCmd;
        public DelegateCommand DragCompletedCmd => _dragCompletedCmd ?? (_dragCompletedCmd = new DelegateCommand(ExecuteDragCompletedCmd));

        void ExecuteDragCompletedCmd()
        {
            IsDragging = false;
            SetProgress();
        }


        public DelegateCommand DragStartCmd => _dragStartCmd ?? (_dragStartCmd = new DelegateCommand(ExecuteDragStartCmd));

        private bool IsDragging;

        void ExecuteDragStartCmd()
        {
            IsDragging = true;
        }

        /// <summary>
        /// Seeks the reader to the position in CurrentTime and tells the server with SetProgress.
        /// Resetting overLoadCount drops the wait built up by the read loop. Nothing happens when
        /// no file is open or the position is unchanged.
        /// </summary>
        private void SetProgress()
        {
            var time = TimeSpan.FromMilliseconds(currentTime);
            if (audioFileReader == null) return;
            if (audioFileReader.CurrentTime != time)
            {
                audioFileReader.CurrentTime = time;
                SendPlayControlCommand(PlayControlCommand.SetProgress, 0);
                overLoadCount = 0;
            }
        }

        [ObservableProperty]
        private Visibility errorVis = Visibility.Hidden;

        /// <summary>
        /// A server reply for this task pauses playback and shows its message, or the default one, for 2 seconds.
        /// </summary>
        private async void CallBack(PlayingReply reply)
        {
            if (reply.TaskId != Id) return;
            ErrorVis = Visibility.Visible;
            if (!string.IsNullOrWhiteSpace(reply.Message))
                ErrorMessage = reply.Message;
            Pause();
            await Task.Delay(2000);
            ErrorVis = Visibility.Hidden;
        }

        /// <summary>
        /// Message CallBack keeps when a reply has no text of its own.
        /// </summary>
        [ObservableProperty]
        private string errorMessage = "ip地址和端口已被占用(IPAddress and Port was occupied)";
        /// <summary>
        /// Cancelling ends the sender loop, the progress updates and the read loop of the current
        /// file.
        /// </summary>
        private void DisposeSender()
        {
            PlayingControlToken?.Cancel();
        }

        /// <summary>
        /// Releases and nulls the player and reader. The null player is what ends the wait loop in
        /// the stop handler.
        /// </summary>
        private void DisposePlayer()
        {

            if (audioPlayer != null)
            {
                audioPlayer?.Dispose();
                audioPlayer = null;
            }
            if (audioFileReader != null)
            {
                audioFileReader.Dispose();
                audioFileReader = null;
            }
        }
        #endregion
    }

}
