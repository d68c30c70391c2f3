/*
 * Backs a broadcast page that captures audio from the default microphone or the default speaker
 * output through a RecordTaskNode, drives level meters and an endpoint-volume slider, and can save
 * what is captured into a chosen folder. The recorder's DataAvailable events feed
 * WriteAudioHandler, which opens WAV files only while IsSaveRecordFile is set, rolls them over,
 * and hands each finished file (preFilePath) to EncryteToMp3 for MP3 conversion. Capture can be
 * ended by the Stop command, by the recorder's StopDelegate, by a CallRecorderToStopMessage, by a
 * failed gRPC playing reply or by an audio device change. IsCapture, IsSaveRecordFile, writer and
 * the two file paths form the state these paths share. The saved folder is also listed so its
 * files can be opened or deleted.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using DrareVik.Audio;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Message;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database.Entity;
using DrareVik.Client.Database.Service;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace DrareVik.Client.Module.RealTime.ViewModels;


public partial class BroadCastPageViewModel : ObservableObject
{
    readonly ISysConfGRPC baseConfGRPC;
    MemoryDataService DataService;
    /// <summary>
    /// Path of the WAV file the writer is filling; it is copied into preFilePath before a stop or
    /// rollover so that file can be converted.
    /// </summary>
    private string currentFilePath;
    private string preFilePath;

    [ObservableProperty]
    ObservableCollection<FileInfo> recordFiles;

    /// <summary>
    /// -1 means nothing is selected; each change re-evaluates whether DeleteMedia and OpenFile can
    /// run.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(DeleteMediaCommand))]
    [NotifyCanExecuteChangedFor(nameof(OpenFileCommand))]
    int selFileIndex = -1;

    [ObservableProperty]
    string dirPath;

    [ObservableProperty]
    Visibility errorVis = Visibility.Collapsed;

    [ObservableProperty]
    string errorMessage = "ip地址和端口已被占用(IPAddress and Port was occupied)";

    [ObservableProperty]
    bool isSaveRecordFile;

    [ObservableProperty]
    bool isCapture = false;

    [ObservableProperty]
    Visibility recordedTagVis = Visibility.Collapsed;

    [ObservableProperty]
    Visibility recordStatus = Visibility.Collapsed;


    [ObservableProperty]
    bool isTestMode = false;

    [ObservableProperty]
    bool isCaptureFromMic = true;

    ILoginInfoService loginInfoService;
    IRealTimeGRPC realTimeGRPC;

    /// <summary>
    /// Null whenever no file is open; WriteAudioHandler creates it lazily on the first buffer after
    /// saving is switched on.
    /// </summary>
    WaveFileWriter writer;
    DateTime saveStartTime;

    readonly IMediaLibService? mediaLibService = ServiceLocator.GetService<IMediaLibService>();
    //麦克风或扬声器
    [ObservableProperty]
    ObservableCollection<MMDevice> waveInDeviceList;
    [ObservableProperty] int selectedDeviceId;

    NotificationClientImplementation notificationClient;
    MMDeviceEnumerator mMDeviceEnumerator;

    MMDevice selectedDevice;
    MMDevice captureDevice;
    MMDevice renderDevice;

    /// <summary>
    /// The old device's volume event is detached before assignment, so only the current device
    /// updates RecordVolume; Start is re-enabled or disabled because it needs a device.
    /// </summary>
    public MMDevice SelectedDevice
    {
        get => selectedDevice;
        set
        {
            if (selectedDevice is not null)
                selectedDevice.AudioEndpointVolume.OnVolumeNotification -= AudioEndpointVolume_OnVolumeNotification;
            if (SetProperty(ref selectedDevice, value))
            {
                if (selectedDevice is not null)
                    selectedDevice.AudioEndpointVolume.OnVolumeNotification += AudioEndpointVolume_OnVolumeNotification;
                OnPropertyChanged(nameof(RecordVolume));
                StartCommand.NotifyCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Raised when the endpoint volume changes, including from outside the application, so the
    /// bound slider follows it.
    /// </summary>
    void AudioEndpointVolume_OnVolumeNotification(AudioVolumeNotificationData data)
    {
        OnPropertyChanged(nameof(RecordVolume));
    }

    /// <summary>
    /// Maps the endpoint's 0.0–1.0 scalar to 0–100, truncating: a scalar of 0.735 reads as 73, and
    /// setting 50 writes 0.5.
    /// </summary>
    public int RecordVolume
    {
        get
        {
            if (SelectedDevice is null)
                return 0;

            return (int)(SelectedDevice.AudioEndpointVolume.MasterVolumeLevelScalar * 100);
        }
        set
        {
            if (SelectedDevice == null) return;
            SelectedDevice.AudioEndpointVolume.MasterVolumeLevelScalar = value / 100f;
            OnPropertyChanged(nameof(RecordVolume));
        }
    }

    [ObservableProperty] RecordTaskNode recorder;
    [ObservableProperty] float leftVolume;
    [ObservableProperty] float rightVolume;
    [ObservableProperty] string recordedTag;

    private bool canCapture => SelectedDevice is not null;

    /// <summary>
    /// The device list is built before the recorded files are loaded; admins and runs under a
    /// debugger get test mode.
    /// </summary>
    public BroadCastPageViewModel(ISysConfGRPC baseConfGRPC)
    {
        if (DataService is null)
            DataService = ServiceLocator.GetService<MemoryDataService>();
        loginInfoService = ServiceLocator.GetService<ILoginInfoService>();
        realTimeGRPC= ServiceLocator.GetService<IRealTimeGRPC>();
        RecordFiles = new ObservableCollection<FileInfo>();
        WaveInDeviceList = new ObservableCollection<MMDevice>();
        mMDeviceEnumerator = new MMDeviceEnumerator();
        notificationClient = new NotificationClientImplementation();
        this.baseConfGRPC = baseConfGRPC;
        InitDeviceList();
        GetRecordedFiles();
        WeakReferenceMessenger.Default.Register<CallRecorderToStopMessage>(this, (r, m) =>
        {
            RecorderStop(m.Value);
        });
        if (loginInfoService.User.UserType == UserType.Admin || Debugger.IsAttached)
        {
            IsTestMode = true;
        }
    }

    /// <summary>
    /// The initial StateChangeHandler call fills the list once; later endpoint notifications
    /// rebuild it.
    /// </summary>
    void InitDeviceList()
    {
        notificationClient.OnDeviceStateChangedDelegate += StateChangeHandler;
        mMDeviceEnumerator.RegisterEndpointNotificationCallback(notificationClient);
        StateChangeHandler(null, DeviceState.Active);
    }

    /// <summary>
    /// Both arguments are ignored: the list is rebuilt from scratch with at most one entry, the
    /// default Console endpoint for capture or render depending on IsCaptureFromMic. The change
    /// runs on the UI dispatcher because the collection is bound, and any running capture is
    /// stopped since its device may have changed.
    /// </summary>
    private void StateChangeHandler(string? deviceId, DeviceState newState)
    {
        var dataFlow = DataFlow.All;
        if (IsCaptureFromMic)
        {
            dataFlow = DataFlow.Capture;
        }
        else
        {
            dataFlow = DataFlow.Render;
        }

        Application.Current.Dispatcher.Invoke(() =>
        {
            WaveInDeviceList.Clear();
            if (mMDeviceEnumerator.HasDefaultAudioEndpoint(dataFlow, Role.Console))
                WaveInDeviceList.Add(mMDeviceEnumerator.GetDefaultAudioEndpoint(dataFlow, Role.Console));
            SelectedDevice = WaveInDeviceList.FirstOrDefault();
        });
        // Index 0 is the only entry the rebuilt list can hold.
        SelectedDeviceId = 0;
        Stop();
    }
    [RelayCommand]
    private void MicOrSpeakerSelectChange()
    {
        StateChangeHandler(null, DeviceState.Active);
    }

    /// <summary>
    /// The recorder and its three event handlers are set up once and reused; a capture that is
    /// already running is stopped before a new one starts.
    /// </summary>
    [RelayCommand(CanExecute = nameof(canCapture))]
    async void Start()
    {
        if (Recorder == null)
        {
            Recorder = new RecordTaskNode();
            Recorder.StopDelegate += StopHandler;
            Recorder.StreamVolme += AudioRecorder_StreamVolume;
            Recorder.DataAvailable += WriteAudioHandler;
        }
        if (IsCapture)
        {
            Stop();
        }

        try
        {
            realTimeGRPC.PlayingCallback += SendFailHandler;

            var resul = false;
            if (IsCaptureFromMic)
                resul = await Recorder.Start(DataFlow.Capture);
            else
                resul = await Recorder.Start(DataFlow.Render);

            // IsCapture is set only after the recorder reports a successful start; an exception
            // goes through Stop, which does nothing unless a capture was running.
            if (resul)
            {
                IsCapture = true;
                if (!resul) Stop();

            }
        }
        catch
        {
            Stop();
        }
    }
    void AudioRecorder_StreamVolume(object sender, StreamVolumeEventArgs e)
    {

        // The peak sample values are scaled to 0–100 for the meters. A mono stream shows its one
        // channel on both.
        LeftVolume = e.MaxSampleValues[0] * 100;
        RightVolume = e.MaxSampleValues[^1] * 100;
    }
    /// <summary>
    /// Returns early when nothing is being captured. IsCapture is cleared before the recorder is
    /// stopped, and the open file becomes preFilePath so StopSave closes and converts it.
    /// </summary>
    [RelayCommand]
    private void Stop()
    {
        if (!IsCapture)
            return;
        IsCapture = false;

        Recorder?.Stop();

        RecordedTagVis = Visibility.Collapsed;
        preFilePath = currentFilePath;
        IsSaveRecordFile = false;
        StopSave();
    }

    public void RecorderStop(TargetType targetType)
    {
        // Only a running capture is stopped; a recorder that has stopped keeps its old task id,
        // which a newer task may be using.
        if (IsCapture && Recorder.TargetType == targetType)
        {
            // For group and terminal targets the recorder stops only when one of the checked tree
            // nodes is among its targets; other target types stop it whenever the type matches.
            if (targetType == TargetType.Group)
            {
                foreach (var item in DataService.CheckedTreeNodes)
                {
                    if (Recorder.Target?.Select(tg => tg.GroupData).Contains(item.GroupData) == true)
                    {
                        Recorder.Stop();
                    }
                }
            }
            else if (targetType == TargetType.Term)
            {
                foreach (var item in DataService.CheckedTreeNodes)
                {
                    if (Recorder.Target?.Select(tg => tg.TermInfo).Contains(item.TermInfo) == true)
                    {
                        Recorder.Stop();
                    }
                }
            }
            else
            {
                Recorder.Stop();
            }

        }
    }
    /// <summary>
    /// Without a folder the user is asked for one, and cancelling leaves saving off. Saving is also
    /// forced off when nothing is being captured. When saving is turned off during a capture, the
    /// current file is closed and converted; turning it on needs no work here because the next
    /// buffer opens a file.
    /// </summary>
    [RelayCommand]
    private void SaveMedia()
    {
        if (string.IsNullOrEmpty(DirPath))
        {
            IsSaveRecordFile = false;
            if (!SetDirPath())
            {
                return;
            }
            IsSaveRecordFile = true;
        }
        if (!IsCapture)
        {
            IsSaveRecordFile = false;
        }
        else
        {

            if (!IsSaveRecordFile)
            {
                preFilePath = currentFilePath;
                StopSave();
            }
        }
    }


    /// <summary>
    /// The chosen folder is stored in the media library record keyed by LibName and the user id,
    /// updating it or adding a new one. A cancelled dialog still returns true when a folder was set
    /// before.
    /// </summary>
    private bool SetDirPath()
    {
        var dialog = new System.Windows.Forms.FolderBrowserDialog();
        dialog.Description = System.Windows.Application.Current.FindResource("SelectCaptureFolder").ToString() ?? "";
        dialog.UseDescriptionForTitle = true;
        var dialogResult = dialog.ShowDialog();
        if (dialogResult == System.Windows.Forms.DialogResult.OK || dialogResult == System.Windows.Forms.DialogResult.Yes)
        {
            var md = mediaLibService.GetCapturedDirectory(LibName, loginInfoService.User.Id);
            if (md != null)
            {
                md.Path = dialog.SelectedPath;
                mediaLibService.Update(md);
            }
            else
            {
                md = new MediaLib()
                {
                    Name = LibName,
                    Path = dialog.SelectedPath,
                    UserId = loginInfoService.User.Id
                };
                mediaLibService.Add(md);
            }

            DirPath = dialog.SelectedPath;
            return true;
        }
        if (string.IsNullOrWhiteSpace(DirPath)) return false; return true;
    }

    [RelayCommand]
    private void SelectedDir()
    {
        SetDirPath();
    }


    private bool selected => SelFileIndex != -1;
    [RelayCommand(CanExecute = nameof(selected))]
    private void DeleteMedia(object obj)
    {
        if (SelFileIndex == -1 || !RecordFiles[SelFileIndex].Exists) return;
        List<FileInfo> fileInfos = new List<FileInfo>();
        if (obj is not IList<object> items)
            ;
        else
            items?.ToList()?.ForEach(item =>
            {
                if (item is FileInfo fileInfo) fileInfos.Add(fileInfo);
            });
        if (!Delete(fileInfos)) return;
        GetRecordedFiles();
    }

    /// <summary>
    /// A confirmation lists the file names first. A failing delete is skipped so the remaining
    /// files are still tried, and the method returns true once the user confirmed.
    /// </summary>
    bool Delete(List<FileInfo> fileInfos)
    {
        var files = new List<string>();
        foreach (var fileInfo in fileInfos)
        {
            files.Add(fileInfo.Name);

        }
        var result = ConfirmDialog.Confirm(
            Visibility.Visible,
            Visibility.Collapsed,
            Visibility.Visible,
            Application.Current.FindResource("DialogTitle") as string,
            Application.Current.FindResource("DeleteFileTx") as string,
            Application.Current.FindResource("BtnOK") as string,
            null,
            Application.Current.FindResource("BtnCancel") as string,
            files);
        if (result != true) return false;
        foreach (var fileInfo in fileInfos)
        {
            try { fileInfo.Delete(); } catch { }
        }
        return true;
    }


    [RelayCommand(CanExecute = nameof(selected))]
    private void OpenFile()
    {
        try
        {
            if (SelFileIndex == -1) return;
            // Passes the selected file's full path to explorer.
            Process.Start("explorer", RecordFiles[SelFileIndex].FullName);
        }
        catch { }
    }
    [RelayCommand]
    private void OpenDir()
    {
        try
        { Process.Start("explorer", DirPath); }
        catch { }
    }




    /// <summary>
    /// Key of the user's media library record that holds the capture folder.
    /// </summary>
    private string LibName = "CapturedDirectory";
    /// <summary>
    /// With no folder set, the stored one is loaded and created if missing; if there is no record
    /// or creation fails, the list is left unchanged. All files in the folder are listed, not only
    /// audio.
    /// </summary>
    private void GetRecordedFiles()
    {
        if (string.IsNullOrWhiteSpace(DirPath))
        {
            var md = mediaLibService.GetCapturedDirectory(LibName, loginInfoService.User.Id);
            if (md is not null)
            {
                if (!Directory.Exists(md.Path))
                {
                    try { Directory.CreateDirectory(md.Path); } catch { return; }
                }
                DirPath = md.Path;
            }
            else
            {
                return;
            }
        }

        DirectoryInfo dirInfo = new DirectoryInfo(DirPath);
        if (!dirInfo.Exists) return;
        var fileInfos = dirInfo.GetFiles();
        Application.Current.Dispatcher.Invoke(() =>
        {
            RecordFiles.Clear();
            RecordFiles.AddRange(fileInfos);
        });
    }

    /// <summary>
    /// Only a failure reply for the current recorder's task stops capture, but every reply's
    /// message is shown for 20 seconds.
    /// </summary>
    private async void SendFailHandler(PlayingReply reply)
    {
        if (reply.TaskId == Recorder.Id && reply.Type == PlayReplyType.Fail)
        {
            Stop();
        }
        ErrorVis = Visibility.Visible;
        ErrorMessage = reply.Message;
        await Task.Delay(20000);
        ErrorVis = Visibility.Collapsed;
    }

    /// <summary>
    /// Each buffer is written before the rollover check, so it lands in the old file. The check
    /// uses the Minutes component, so 10:59 elapsed gives 10 and continues, while 11:00 gives 11
    /// and starts a new file, then converts the finished one.
    /// </summary>
    private async void WriteAudioHandler(WaveInEventArgs e)
    {
        if (!IsSaveRecordFile) return;
        if (writer == null)
        {
            saveStartTime = DateTime.Now;
            CreateNewFile();
            RecardUIControl();
        }

        var elapsed = DateTime.Now - saveStartTime;
        writer?.Write(e.Buffer, 0, e.BytesRecorded);

        if (elapsed.Minutes > 10)
        {
            saveStartTime = DateTime.Now;
            writer?.Dispose();
            CreateNewFile();
            await EncryteToMp3();
        }
    }

    /// <summary>
    /// Runs every 100 ms while saving. Milliseconds / 100 is 0 only when the millisecond part is
    /// 0–99, so at 3.05 s (50 ms) the indicator toggles and the tag shows 00:03, roughly once per
    /// second. Clearing IsSaveRecordFile ends the loop.
    /// </summary>
    private async void RecardUIControl()
    {
        RecordedTagVis = Visibility.Visible;
        while (IsSaveRecordFile)
        {
            var elapsed = DateTime.Now - saveStartTime;
            if (elapsed.Milliseconds / 100 == 0)
            {
                if (RecordStatus == Visibility.Visible)
                {
                    RecordStatus = Visibility.Collapsed;
                }
                else
                {
                    RecordStatus = Visibility.Visible;
                }

                RecordedTag = " ：" + elapsed.ToString(@"mm\:ss");
            }

            await Task.Delay(100);

        }
        RecordedTagVis = Visibility.Collapsed;
    }

    /// <summary>
    /// The file name comes from the current time, with spaces in place of colons, and the file uses
    /// the recorder's wave format.
    /// </summary>
    private void CreateNewFile()
    {
        preFilePath = currentFilePath;
        currentFilePath = DirPath + "/" + string.Format("{0:yyy-MM-dd HH mm ss}.wav", DateTime.Now);
        writer = new WaveFileWriter(currentFilePath, Recorder?.AudioRecorder.WaveFormat);
    }

    /// <summary>
    /// preFilePath is converted on a worker thread to an MP3 with the same base name in DirPath.
    /// The WAV is then deleted and the list refreshed.
    /// </summary>
    private async Task EncryteToMp3()
    {
        await Task.Run(() =>
        {
            var mp3Path = DirPath + "/" + Path.GetFileNameWithoutExtension(preFilePath) + ".mp3";
            if (!File.Exists(preFilePath)) return;
            using (var reader = new AudioFileReader(preFilePath))
            {
                if (!reader.CanRead)
                {
                    return;
                }
                MediaConverter.MediaToMp3(reader, mp3Path);
            }
        });
        try { File.Delete(preFilePath); } catch { }
        GetRecordedFiles();
    }

    /// <summary>
    /// The writer is disposed first so the WAV file is complete and released before it is read for
    /// conversion.
    /// </summary>
    private async void StopSave()
    {
        writer?.Dispose();
        writer = null;
        await EncryteToMp3();
    }

    private void StopHandler()
    {
        // A stop from outside (a new task on these targets) closes and converts the file as Stop
        // does; Stop itself clears IsCapture before it stops the recorder.
        if (IsCapture) { preFilePath = currentFilePath; StopSave(); }
        // The flags are cleared whether or not a capture was running; clearing IsSaveRecordFile
        // also ends the timer loop in RecardUIControl.
        IsCapture = false;
        RecordedTagVis = Visibility.Collapsed;
        IsSaveRecordFile = false;
    }
}
