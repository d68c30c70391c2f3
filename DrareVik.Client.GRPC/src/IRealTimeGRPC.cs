/*
 * Declares the client contract for real-time broadcasting with two streams, control and audio,
 * each tied to a CancellationTokenSource. Incoming playing and control replies are handed to the
 * settable callbacks, and audio is sent as packages through WritePackage.
 */
using DrareVik.Protobuf;
using System;
using System.Threading;
using System.Threading.Tasks;
namespace DrareVik.Client.GRPC
{
    /// <summary>
    /// 实时广播功能的GRPC接口
    /// </summary>
    public interface IRealTimeGRPC
    {
        /// <summary>
        /// 播放状态数据处理
        /// </summary>
        Action<PlayingReply> PlayingCallback { get; set; }

        void StartControlStream(CancellationTokenSource playControl);
        /// <summary>
        /// Unlike ControlStreamCts, this one can be replaced by callers.
        /// </summary>
        CancellationTokenSource AudioStreamCts { get; set; }
        void StartAudioStream(CancellationTokenSource playControl);
        void CreateAudioStream();
        /// <summary>
        /// Paired with RemoveTaskId, which takes an id back.
        /// </summary>
        int GetNewTaskId();
        void RemoveTaskId(int id);
        /// <summary>
        /// 播放流数据回调
        /// </summary>
        Action<RemoteTaskReply> ControlStreamCallback { get; set; }

        /// <summary>
        /// 播放流控制
        /// </summary>
        CancellationTokenSource ControlStreamCts { get;  }

        Task WritePackage( AudioPackageRequest  audioPackage);

        /// <summary>
        /// 发送控制信息(双向,返回控制结果)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        Task<Boolean> SendControlMessage( RemoteTaskRequest request);
    }
}
