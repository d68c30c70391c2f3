// Stands in for the system's server (not rebuilt): upload and download of media files in blocks.
// Block -3 asks whether the file exists, 1..n carry data, 0 ends a file, -1 aborts it, -2 ends the transfer.
using DrareVik.Protobuf;
using Google.Protobuf;
using Grpc.Core;

namespace StubServer.Services;

public class FileTransferService(ServerState state) : FileTransfer.FileTransferBase
{
    private const int BlockSize = 1048576;

    /// <summary>Stores each finished file as a new medium and answers with it; the client never completes its
    /// stream, so the call ends on block -2.</summary>
    public override async Task FileUpload(IAsyncStreamReader<FileData> requestStream, IServerStreamWriter<FileReturn> responseStream, ServerCallContext context)
    {
        MemoryStream bytes = null;
        while (await requestStream.MoveNext())
        {
            var data = requestStream.Current;
            switch (data.Block)
            {
                case -3:
                    MediaData existing;
                    lock (state.Lock)
                        existing = state.Medias.FirstOrDefault(m => Path.GetFileName(m.FilePath) == data.FileName && state.Files.ContainsKey(m.FilePath)
                            && m.MD5 == (data.MediaData?.MD5 ?? ""))?.Clone();
                    bytes = new MemoryStream();
                    await responseStream.WriteAsync(new FileReturn { Mark = data.Mark, IsExist = existing != null, MediaData = existing });
                    break;
                case 0:
                    var media = data.MediaData?.Clone() ?? new MediaData();
                    lock (state.Lock)
                    {
                        media.Id = state.NextId();
                        media.FilePath = state.Files.ContainsKey(data.FileName) ? media.Id + "_" + data.FileName : data.FileName;
                        if (string.IsNullOrEmpty(media.MediaName))
                            media.MediaName = Path.GetFileNameWithoutExtension(data.FileName);
                        state.Files[media.FilePath] = bytes?.ToArray() ?? Array.Empty<byte>();
                        state.Medias.Add(media);
                    }
                    bytes = null;
                    await responseStream.WriteAsync(new FileReturn { Mark = data.Mark, MediaData = media.Clone() });
                    break;
                case -1:
                    bytes = null;
                    break;
                case -2:
                    return;
                default:
                    bytes ??= new MemoryStream();
                    data.Data.WriteTo(bytes);
                    break;
            }
        }
    }

    /// <summary>Sends each named file (a medium's FilePath) in 1 MiB blocks and block 0, -1 for an unknown name, then -2.</summary>
    public override async Task FileDownload(FileRequest request, IServerStreamWriter<FileData> responseStream, ServerCallContext context)
    {
        foreach (string name in request.FileNames)
        {
            byte[] bytes;
            lock (state.Lock)
                bytes = state.Files.GetValueOrDefault(name);
            string fileName = Path.GetFileName(name);
            if (bytes == null)
            {
                await responseStream.WriteAsync(new FileData { FileName = fileName, Mark = request.Mark, Block = -1 });
                continue;
            }
            for (int offset = 0, block = 1; offset < bytes.Length; offset += BlockSize, block++)
                await responseStream.WriteAsync(new FileData { FileName = fileName, Mark = request.Mark, Block = block, Data = ByteString.CopyFrom(bytes, offset, Math.Min(BlockSize, bytes.Length - offset)) });
            await responseStream.WriteAsync(new FileData { FileName = fileName, Mark = request.Mark, Block = 0 });
        }
        await responseStream.WriteAsync(new FileData { Mark = request.Mark, Block = -2 });
    }
}
