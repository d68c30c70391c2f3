/*
 * Captures audio from an input device or from playback loopback and streams it as PCM packages
 * over the real-time gRPC stream to the checked terminals, the checked groups, or all terminals.
 * Start runs Init, opens the stream, builds the package header, creates the recorder and then
 * calls CreateSender, which hooks DataHandler and sends a Start control message. Audio chunks and
 * control messages pass through the locked dataQueue, which SendAllData drains into the shared
 * audioPackageRequest. Stop unhooks the recorder, releases the task id and sends End.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using DrareVik.Audio;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.Message;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AudioData = DrareVik.Protobuf.AudioData;
using CommunityToolkit.Mvvm.Messaging;
using NAudio.Wave.SampleProviders;

namespace DrareVik.Client.Core.BindableObject
{
    public partial class RecordTaskNode : ObservableObject
    {
        /// <summary>
        /// 内容提供器
        /// </summary>
        /// 
        public IAudioRecorder AudioRecorder;

        /// <summary>
        /// 音频分包队列
        /// </summary>
        private Queue<AudioData> dataQueue;

        private readonly ISysConfGRPC configGRPC;
        private readonly IRealTimeGRPC realTimeGRPC;
        private readonly MemoryDataService dataservice;

        /// <summary>
        /// Header copy of waveFormat for the protobuf package; priority is parsed from the first
        /// matching system config value in Init.
        /// </summary>
        private WaveFormatInfo audioFomat;
        private int priority;
        /// <summary>
        /// 任务Id
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// 目标终端/分区信息
        /// </summary>
        [ObservableProperty]
        private string senddingGroup;

        /// <summary>
        /// 停止操作
        /// </summary>
        public Action StopDelegate;

        /// <summary>
        /// 包序号
        /// </summary>
        private int key = 0;

        /// <summary>
        /// 目标终端ID
        /// </summary>
        private List<int> targetIds;

        private WaveFormat waveFormat;

        /// <summary>
        /// Attached to the recorder in CreateRecorder, so it must be assigned before Start;
        /// reassigning it later does not reach a recorder that already exists.
        /// </summary>
        public EventHandler<StreamVolumeEventArgs> StreamVolme;
        
        /// <summary>
        /// 发送状态
        /// </summary>
        [ObservableProperty]
        private bool recording = false;
        
        private CancellationTokenSource sendingCts;
        /// <summary>
        /// 播放目标，类型
        /// </summary>
        public ICollection<GroupOrTermTreeNode> Target;
        public TargetType TargetType = TargetType.All;
        /// <summary>
        /// One request object is reused for every write: its header fields stay fixed, and only its
        /// Data list is filled and cleared on each send.
        /// </summary>
        private AudioPackageRequest audioPackageRequest;
        public RecordTaskNode()
        {
            dataQueue = new Queue<AudioData>();
            configGRPC = ServiceLocator.GetService<ISysConfGRPC>();
            realTimeGRPC = ServiceLocator.GetService<IRealTimeGRPC>();
            dataservice = ServiceLocator.GetService<MemoryDataService>();
        }

        /// <summary>
        /// 开启任务，属性初始化，发送数据准备
        /// </summary>
        public async Task<bool> Start(DataFlow dataFlow)
        {
            try
            {
                // Init returns false when nothing is selected in term or group mode, when no
                // priority config exists, or when the user declines the play prompt; the task then
                // ends without opening a stream.
                var state = await Init();
                if (state == false) return false;
                
                realTimeGRPC.CreateAudioStream();
                CreatePackage();
                state = CreateRecorder(dataFlow);
                if (state == false)
                {
                    // No recorder, e.g. no capture device: Stop releases the task id and ends the
                    // task, as after any other failure here.
                    Stop();
                    return false;
                }
                CreateSender();

                return true;
            }
            catch
            {
                // Any exception, including a non-numeric priority value in Init, ends here: Stop
                // is attempted and the failure is reported only as false.
                Stop();
                return false;
            }
        }

        private async Task<bool> Init()
        {
            // Snapshot of the checked nodes, so later changes to the selection do not alter this
            // task's targets.
            Target = dataservice.CheckedTreeNodes.ToList();
            Id = realTimeGRPC.GetNewTaskId();
            targetIds = new List<int>();
            TargetType = TargetType.All;
            var priorityName = ConfigName.PriorityRealTimeCaptureToAll;

            if (dataservice.IsTerm)
            {
                if (!(dataservice.CheckedTreeNodes.Count > 0))
                {
                    ConfirmDialog.Confirm(Application.Current.FindResource("SelectATerm").ToString());
                    return false;
                }
                TargetType = TargetType.Term;
                priorityName = ConfigName.PriorityRealTimeCaptureToSelectedTerm;
                var names = Target?.Select(t => t.TermInfo.Name).ToArray();
                SenddingGroup = names == null ? "" : "目标终端:" + string.Join(',', names);
                // Terminals are addressed by TermInfo.IdAddress and groups below by GroupData.Id;
                // with two terminals named A and B, the label is the prefix followed by A,B.
                Target?.ToList()?.ForEach(item => { targetIds.Add(item.TermInfo.IdAddress); });
            }
            else if (dataservice.IsGroup)
            {
                if (!(dataservice.CheckedTreeNodes.Count > 0))
                {
                    ConfirmDialog.Confirm(Application.Current.FindResource("SelectAGroup").ToString());
                    return false;
                }
                TargetType = TargetType.Group;
                priorityName = ConfigName.PriorityRealTimeCaptureToGroup;
                var names = Target?.Select(t=>t.GroupData.Name).ToArray();
                SenddingGroup = names == null ? "" : "目标分区:" + string.Join(',', names);
                Target?.ToList()?.ForEach(item => { targetIds.Add(item.GroupData.Id); });
            }
            else
            {
                SenddingGroup = "全终端广播";
            }
            var prioritys = await configGRPC.GetSysConfigs(priorityName);
            if (prioritys == null || prioritys.Count == 0)
            {
                return false;
            }
            // Only the first returned value is used; int.Parse throws on a non-numeric value.
            priority = int.Parse(prioritys[0].Value);
            
            if(!ConfirmDialog.AboutToPlay(TargetType))return false;
            var format = await configGRPC.GetWaveFormat();
            // The recorder and the package header both take this server-configured format, so the
            // bytes sent match the SampleRate, BitDepth and Channel that the header states.
            waveFormat = new WaveFormat(format.SampleRate, format.BitDepth, format.Channel);
            audioFomat = new WaveFormatInfo()
            {
                Channel = waveFormat.Channels,
                SampleRate = waveFormat.SampleRate,
                BitDepth = waveFormat.BitsPerSample,
            };

            // Sent only after the user confirms, carrying the target type to recipients on the
            // default messenger.
            WeakReferenceMessenger.Default.Send(new StopExistPlayerMessage(TargetType));

            return true;
        }

        private void CreatePackage()
        {
            audioPackageRequest = new AudioPackageRequest()
            {
                WaveFormat = audioFomat,
                AudioFormat = AudioFormat.Pcm,
                Priority = priority,
                TaskId = Id,
                TargetType = TargetType,
            };
            audioPackageRequest.TargetIds.AddRange(targetIds);
        }

        private bool CreateRecorder(DataFlow dataFlow)
        {
            try
            {
                // Capture records from an input device; any other DataFlow value falls back to
                // loopback capture. A throwing constructor yields false.
                if (dataFlow == DataFlow.Capture)
                {
                    AudioRecorder = new WaveInCapture(waveFormat);
                    AudioRecorder.StreamVolume += StreamVolme;
                    return true;
                }
                AudioRecorder = new LoopbackCapture(waveFormat);
                AudioRecorder.StreamVolume += StreamVolme;
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void CreateSender()
        {
            sendingCts = new CancellationTokenSource();
            // Resets the sequence so the first audio chunk of this run gets Key 0, the next gets
            // 1, and so on.
            key = 0;
            AudioRecorder.DataAvailable += DataHandler;
            // The Start control message goes through the same queue and write path as the audio.
            SendPlayControlCommand(PlayControlCommand.Start);
        }

        public Action<WaveInEventArgs> DataAvailable;

        private void DataHandler(object sender, WaveInEventArgs e)
        {
            DataAvailable?.Invoke(e);
            lock (dataQueue)
            {
                // Only BytesRecorded bytes are copied, since the capture buffer can be larger than
                // the data in it.
                AudioData audioData = new AudioData()
                {
                    Data = Google.Protobuf.ByteString.CopyFrom(e.Buffer, 0, e.BytesRecorded),
                    Count = e.BytesRecorded,
                    Key = key++,
                    IsControlMessage = false
                };
                dataQueue.Enqueue(audioData);
                SendAllData();
            }
        }
        private void SendAllData()
        {
            AudioData? audioData;
            // Peeks first, so an empty queue ends the loop without Dequeue throwing; items move
            // into the request's Data list in queue order, and the nested lock is re-entered by
            // the thread that already holds it.
            while (
                audioPackageRequest != null
                && dataQueue != null
                && dataQueue.TryPeek(out audioData))
            {
                lock (dataQueue)
                {
                    audioData = dataQueue.Dequeue();
                    if (audioData == null)
                    {
                        continue;
                    }
                    audioPackageRequest.Data.Add(audioData);
                }
            }
            // Writes even when nothing was dequeued, then clears Data so each item is sent only
            // once. A copy is written: on a stream still opening the write is serialized later.
            realTimeGRPC.WritePackage(audioPackageRequest.Clone());
            audioPackageRequest?.Data?.Clear();
        }
        private void SendPlayControlCommand(PlayControlCommand cmd)
        {
            AudioData data = new AudioData();
            data.IsControlMessage = true;
            data.Command = cmd;
            // Locked as DataHandler is, since the audio callback thread may be queueing and
            // sending at the same time.
            lock (dataQueue)
            {
                dataQueue?.Enqueue(data);
                SendAllData();
            }
        }
        /// <summary>
        /// 停止任务并回收资源
        /// </summary>
        public void Stop()
        {
            // An exception in any step skips the steps after it and is swallowed, so Stop never
            // throws.
            try
            {
                // Unhooked before the End message is sent, so new recorder callbacks no longer add
                // audio.
                if (AudioRecorder != null)
                    AudioRecorder.DataAvailable -= DataHandler;
                AudioRecorder?.Dispose();
                StopDelegate?.Invoke();
                // Releases the task id taken in Init before the End control message is queued and
                // written.
                realTimeGRPC.RemoveTaskId(Id);
                SendPlayControlCommand(PlayControlCommand.End);
                sendingCts?.Cancel();
            }
            catch
            {
            }
        }
    }
}
