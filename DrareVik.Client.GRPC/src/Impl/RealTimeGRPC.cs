/*
 * Runs the real-time RPC channels: an audio stream and a play-control stream, both two-way. Each
 * is kept open by a background loop that reopens the call after it ends or fails, until its
 * CancellationTokenSource is cancelled. Each response is passed to PlayingCallback or
 * ControlStreamCallback. Writers are swapped each time a call is reopened. Audio writes share a
 * semaphore so only one write runs at a time. The class also hands out the smallest free play-task
 * id. The client is rebuilt on login, and later reopens use the new client.
 */
using Prism.Ioc;
using Grpc.Core;
using Grpc.Core.Interceptors;
using DrareVik.Protobuf;

namespace DrareVik.Client.GRPC.Impl
{
    public class RealTimeGRPC : BaseGRPC, IRealTimeGRPC
    {
        private RealTimeRpc.RealTimeRpcClient client;
        private ILoginInfoService loginInfoService;
        public Action<int> WatchSend;
        private Action<PlayingReply> stopAction;
        private readonly Interceptor interceptor;

        private List<int> RunningTask;
        private IClientStreamWriter<AudioPackageRequest> audioStream;
        public RealTimeGRPC(IContainerProvider containerProvider, Interceptor interceptor)
        {
            loginInfoService = containerProvider.Resolve<ILoginInfoService>();
            loginInfoService.LoginDelegate += CreateClient;
            RunningTask = new List<int>();
            this.interceptor = interceptor;
            CreateClient();
        }
        /// <summary>
        /// 创建客户端
        /// </summary>
        public void CreateClient()
        {
            var channel = CreateChannel();

            client = new RealTimeRpc.RealTimeRpcClient(channel.Intercept(interceptor));
        }

        /// <summary>
        /// 返回一个当前活动中最小且未用的任务ID
        /// </summary>
        /// <returns></returns>
        public int GetNewTaskId()
        {
            // Returns the smallest positive id not yet in use and marks it as used. For example,
            // with running ids {1, 2, 4} the loop checks 1 and 2, stops at 3, adds 3 and returns
            // it.
            int id = 1;
            while (RunningTask.Contains(id))
            {
                id++;
            }
            RunningTask.Add(id);
            return id;
        }

        /// <summary>
        /// 移除执行中的播放任务标识
        /// </summary>
        /// <param name="id"></param>
        public void RemoveTaskId(int id)
        {
            // Removing an id that is not present does nothing.
            if (RunningTask.Contains(id))
            {
                RunningTask.Remove(id);
            }
        }

        /// <summary>
        /// 创建水波流
        /// </summary>
        public void CreateAudioStream()
        {
            // Opens a new stream only if none has started or the previous token was cancelled.
            // Calling it while a stream is running does nothing.
            if (AudioStreamCts == null || AudioStreamCts.IsCancellationRequested)
            {
                AudioStreamCts = new CancellationTokenSource();
                StartAudioStream(AudioStreamCts);
            }
        }
        /// <summary>
        /// 播放中的回调
        /// </summary>
        public Action<PlayingReply> PlayingCallback { get; set; }


        /// <summary>
        /// 取消Token
        /// </summary>
        public CancellationTokenSource AudioStreamCts { get; set; }

        /// <summary>
        /// 开启流通道异步接收
        /// </summary>
        public void StartAudioStream(CancellationTokenSource playControl)
        {
            // The first call is opened before this returns, so what is written right after it is not dropped.
            var firstCall = client.AudioStream(cancellationToken: playControl.Token);
            this.audioStream = firstCall.RequestStream;
            Task.Run(async () =>
            {
                while (!playControl.IsCancellationRequested)
                {
                    try
                    {
                        // The first pass uses the call opened above. Later passes open a new call
                        // with the current client and move audioStream to its writer.
                        var streamResponse = firstCall ?? client.AudioStream(cancellationToken: playControl.Token);
                        firstCall = null;
                        this.audioStream = streamResponse.RequestStream;

                        var responseStream = streamResponse.ResponseStream;
                        // When the server ends the stream, MoveNext returns false and the outer
                        // loop reopens it right away. Cancellation or a broken call throws
                        // instead, and the loop waits in the catch.
                        if (responseStream != null)
                            while (!playControl.IsCancellationRequested && await responseStream.MoveNext())
                            {
                                PlayingCallback?.Invoke(responseStream.Current);
                              // Waits 1 ms after each callback before reading the next message.
                              await  Task.Delay(1);
                            }
                    }
                    catch
                    {
                        // Waits half a second before retrying, so an unreachable server is tried
                        // about twice a second until the token is cancelled.
                        await Task.Delay(500);
                    }
                }
            });
        }
        /// <summary>
        /// 单次写入消息
        /// </summary>
        /// <param name="audioPackage"></param>
        public async Task WritePackage(AudioPackageRequest audioPackage)
        {
            // Packages are silently dropped until CreateAudioStream has opened the first stream. A gRPC stream takes one
            // write at a time, so the writes of play tasks, the recorder and commands wait their turn.
            if (audioStream != null)
            {
                await writeLock.WaitAsync();
                try { await audioStream.WriteAsync(audioPackage); }
                finally { writeLock.Release(); }
            }
        }
        /// <summary>
        /// A count of 1 with a maximum of 1 lets one writer in at a time.
        /// </summary>
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// 开启通用的播放控制
        /// </summary>
        public void StartControlStream(CancellationTokenSource playControl)
        {
            // Unlike StartAudioStream, the first call is opened inside the background task.
            // controlStream stays null until that task has run.
            Task.Run(async () =>
            {
                while (!playControl.IsCancellationRequested)
                {
                    try
                    {
                        var streamResponse = client.PlayControlStream(cancellationToken: playControl.Token);
                        this.controlStream = streamResponse.RequestStream;

                        var responseStream = streamResponse.ResponseStream;
                        if (responseStream != null)
                            while (!playControl.IsCancellationRequested && await responseStream.MoveNext())
                            {
                                ControlStreamCallback?.Invoke(responseStream.Current);
                              await  Task.Delay(1);
                            }
                    }
                    catch
                    {
                        await Task.Delay(500);
                    }
                }
            });
        }
        public CancellationTokenSource ControlStreamCts { get; private set; }
        public Action<RemoteTaskReply> ControlStreamCallback { get; set; }

        private IClientStreamWriter<RemoteTaskRequest> controlStream { get; set; }

        /// <summary>
        /// Returns false when the write throws. This includes the case where the control stream is
        /// still null because no call has been opened yet.
        /// </summary>
        public async Task<bool> SendControlMessage(RemoteTaskRequest request)
        {
            try
            {
                await controlStream.WriteAsync(request);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
