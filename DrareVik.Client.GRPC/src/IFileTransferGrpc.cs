/*
 * Declares the client contract for uploading a list of media files with a mark and gRPC call
 * metadata, returning a transfer result, and for raising progress events.
 */
using Grpc.Core;
using DrareVik.Protobuf;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DrareVik.Client.GRPC
{
    /// <summary>
    /// 用于传输文件
    /// </summary>
    public interface IFileTransferGrpc
    {
        Task<TransferResult<List<MediaData>>> FileUpload(List<MediaData> FileInfos, string mark, Metadata
            metadata, CancellationToken cancellationToken = default);
        public event ProgressDelegate ProgressEvent;
    }

    /// <summary>
    /// Handler type for ProgressEvent; each invocation receives one ProgressArgs.
    /// </summary>
    public delegate void ProgressDelegate(ProgressArgs args);
}
