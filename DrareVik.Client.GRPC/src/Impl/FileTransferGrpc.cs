/*
 * Moves files between client and server over gRPC streams and reports each outcome as a
 * TransferResult with a user-facing message. An upload uses one duplex stream for the whole batch.
 * For each file it sends a probe, then numbered data blocks, then an end block, and the server's
 * replies decide whether the file counts as present or stored. A download reads one server stream,
 * caches the blocks of each file and writes them to disk in block order. The client is built in
 * the constructor and rebuilt whenever the login service raises LoginDelegate, so later calls use
 * the address current at that time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using Grpc.Core.Interceptors;
using Prism.Ioc;

using DrareVik.Protobuf;

namespace DrareVik.Client.GRPC.Impl;

public class FileTransferGrpc : BaseGRPC, IFileTransferGrpc
{
    private FileTransfer.FileTransferClient client;

    private ILoginInfoService loginInfoService;

    private readonly Interceptor interceptor;

    public event ProgressDelegate ProgressEvent;

    public FileTransferGrpc(IContainerProvider containerProvider, Interceptor interceptor)
    {
        loginInfoService = containerProvider.Resolve<ILoginInfoService>();
        // Subscribing here and also calling CreateClient below means a client exists from
        // construction and is replaced on each later login event.
        loginInfoService.LoginDelegate += CreateClient;
        this.interceptor = interceptor;
        CreateClient();
    }

    public void CreateClient()
    {
        var channel = CreateChannel();
        // Wrapping the channel with the injected interceptor makes every call on this client pass
        // through it.
        client = new FileTransfer.FileTransferClient(channel.Intercept(interceptor));
    }

    public async Task<TransferResult<List<MediaData>>> FileUpload(List<MediaData> FileInfos, string mark, Metadata metadata, CancellationToken cancellationToken = default(CancellationToken))
    {
        // One ProgressArgs instance serves the whole batch; files counts down before each file is
        // handled, so with 3 files it reads 2, 1 and 0 while those files are in progress.
        var progressArgs = new ProgressArgs();
        progressArgs.files = FileInfos.Count;
        TransferResult<List<MediaData>> result = new TransferResult<List<MediaData>>
        {
            Message = "没有文件需要下载"
        };
        // An empty list returns at once with IsSuccessful false and Tag left at its default null.
        if (FileInfos.Count == 0)
        {
            return await Task.Run(() => result);
        }
        // This message stays only if no later branch overwrites it, i.e. when the call fails
        // before any completion or cancel handling.
        result.Message = "未能连接到服务器。";
        List<MediaData> successFiles = new List<MediaData>();
        // 1048576 bytes (1 MiB) per read, also used as the FileStream buffer, so each data block
        // carries at most this many bytes.
        int bufferSize = 1048576;
        byte[] buffer = new byte[bufferSize];
        // Declared outside the loop so the catch and finally blocks can reach whichever file was
        // open when a failure happened.
        FileStream fileStream = null;
        DateTime startTime = DateTime.Now;
        try
        {
            using AsyncDuplexStreamingCall<FileData, FileReturn> stream = client.FileUpload(metadata, null, cancellationToken);
            // Because one stream serves all files, the message order per file matters: probe,
            // server reply, data blocks, end block, server reply.
            foreach (MediaData info in FileInfos)
            {
                // Decremented before the cancel and existence checks, so skipped files still count
                // down.
                progressArgs.files--; 
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                string filePath = info.FilePath;
                FileData fileData = new FileData
                {
                    FileName = Path.GetFileName(filePath),
                    Mark = mark,
                    MediaData = info
                };
                // A missing file is skipped without any message to the server and is left out of
                // successFiles, so it shows in the final count as not uploaded.
                if (!File.Exists(filePath))
                {
                    continue;
                }
                fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize, useAsync: true);

                progressArgs.fileSzie = fileStream.Length;
                progressArgs.progress = fileStream.Position;

                int readTimes = 0;
                // Block -3 marks a probe that carries only the name, mark and media data, so the
                // server can answer whether it already holds the file.
                fileData.Block = -3;
                await stream.RequestStream.WriteAsync(fileData);

                await stream.ResponseStream.MoveNext(cancellationToken);
                FileReturn current = stream.ResponseStream.Current;
                // The reply counts only when its Mark matches this batch's mark; otherwise the
                // file is sent in full.
                if (current != null && current.Mark == mark)
                {
                    if (current.IsExist)
                    {
                        // A file the server already has is counted as done with the server's
                        // MediaData, and none of its data blocks are sent.
                        successFiles.Add(current.MediaData);
                        fileStream.Close();
                        continue;
                    }
                }

                while (true)
                {
                    // A cancel seen mid-file sends block -1 with empty data and leaves the file;
                    // the check at the top of the next iteration then ends the batch.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        fileData.Block = -1;
                        fileData.Data = ByteString.Empty;
                        await stream.RequestStream.WriteAsync(fileData);
                        break;
                    }
                    // Block numbers start at 1 and rise by one per read: a 2621440-byte file gives
                    // blocks 1, 2 and 3 of 1048576, 1048576 and 524288 bytes, then block 0.
                    int readSize = fileStream.Read(buffer, 0, buffer.Length);
                    if (readSize > 0)
                    {
                        fileData.Block = ++readTimes;
                        // CopyFrom copies the bytes, so the next read can refill the shared buffer
                        // without changing a block already handed to the stream.
                        fileData.Data = ByteString.CopyFrom(buffer, 0, readSize);
                        await stream.RequestStream.WriteAsync(fileData);
                        progressArgs.progress = fileStream.Position;

                        // Handlers receive the same ProgressArgs instance each time, so one that
                        // keeps the reference sees later values.
                        ProgressEvent?.Invoke(progressArgs);
                    }
                    else
                    {
                        // Block 0 with empty data ends the file; the following reply is counted as
                        // a success only when its mark matches.
                        fileData.Block = 0;
                        fileData.Data = ByteString.Empty;
                        await stream.RequestStream.WriteAsync(fileData);
                        await stream.ResponseStream.MoveNext(cancellationToken);
                        if (stream.ResponseStream.Current != null && stream.ResponseStream.Current.Mark == mark)
                        {
                            successFiles.Add(stream.ResponseStream.Current.MediaData);
                        }
                        break;
                    }
                }
                fileStream?.Close();
            }
            // An uncancelled run ends the batch with block -2 and completes the request stream;
            // IsSuccessful is then true even if some files were skipped or unconfirmed, which the
            // count in the message shows, e.g. 2/3.
            if (!cancellationToken.IsCancellationRequested)
            {
                result.IsSuccessful = true;
                result.Message = $"完成文件上传。共计【{successFiles.Count}/{FileInfos.Count}】，耗时:{DateTime.Now - startTime}";
                await stream.RequestStream.WriteAsync(new FileData
                {
                    Block = -2,
                    Mark = mark
                });
                await stream.RequestStream.CompleteAsync();
            }
        }
        catch (Exception ex)
        {
            // A cancel that surfaces as an exception is reported as a user cancel with the
            // progress made so far; any other exception leaves IsSuccessful false.
            if (cancellationToken.IsCancellationRequested)
            {
                fileStream?.Close();
                result.IsSuccessful = false;
                result.Message = $"用户取消了上传文件。已完成【{successFiles.Count}/{FileInfos.Count}】，耗时:{DateTime.Now - startTime}";
            }
            else
            {
                result.Message = $"文件上传发生异常({ex.GetType()})：{ex.Message}";
            }
        }
        finally
        {
            fileStream?.Dispose();
        }
        // Tag holds the MediaData that the server returned for files confirmed as stored or
        // already present, in send order.
        result.Tag = successFiles;
        return result;
    }

    public async Task<TransferResult<List<string>>> FileDownload(List<string> fileNames, string mark, string saveDirectoryPath, CancellationToken cancellationToken = default(CancellationToken))
    {
        TransferResult<List<string>> result = new TransferResult<List<string>>
        {
            Message = "文件保存路径不正确：" + saveDirectoryPath
        };
        // A missing save directory or an empty name list returns before any call, with Tag left
        // null.
        if (!Directory.Exists(saveDirectoryPath))
        {
            return await Task.Run(() => result);
        }
        if (fileNames.Count == 0)
        {
            result.Message = "未包含任何文件";
            return await Task.Run(() => result);
        }
        result.Message = "未能连接到服务器";
        FileRequest request = new FileRequest
        {
            Mark = mark
        };
        request.FileNames.AddRange(fileNames);
        List<string> successFiles = new List<string>();
        // Empty means no file is open; the first data block of a file opens one, and its end or
        // failure block clears this again.
        string ?savePath = string.Empty;
        FileStream fs = null;
        DateTime startTime = DateTime.Now;
        try
        {
            using AsyncServerStreamingCall<FileData> call = client.FileDownload(request);
            // Blocks wait here and are written sorted by Block in batches of up to 20, so blocks
            // arriving out of order within one batch still land in order.
            List<FileData> dataCache = new List<FileData>();
            IAsyncStreamReader<FileData> reaponseStream = call.ResponseStream;
            // Reading with the token can end in an exception on cancellation, which the catch
            // reports; the check below covers a cancel noticed between messages.
            while (await reaponseStream.MoveNext(cancellationToken))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                // Block -2 ends the whole batch and is the only place that sets IsSuccessful to
                // true.
                if (reaponseStream.Current.Block == -2)
                {
                    result.Message = $"完成下载任务【{successFiles.Count}/{fileNames.Count}】，耗时：{DateTime.Now - startTime}";
                    result.IsSuccessful = true;
                    break;
                }
                // Block -1 marks the current file as failed: cached blocks are dropped and the
                // partial file deleted, and reading continues with the next file.
                if (reaponseStream.Current.Block == -1)
                {
                    Console.WriteLine("文件【" + reaponseStream.Current.FileName + "】传输失败！");
                    dataCache.Clear();
                    fs?.Close();
                    if (!string.IsNullOrEmpty(savePath) && File.Exists(savePath))
                    {
                        File.Delete(savePath);
                    }
                    savePath = string.Empty;
                    continue;
                }
                // Block 0 ends a file: the remaining cached blocks are flushed in order and the
                // name is counted. A file that sent only block 0 never opened a stream here, so no
                // file is created for it.
                if (reaponseStream.Current.Block == 0)
                {
                    if (dataCache.Any())
                    {
                        (from c in dataCache
                         orderby c.Block
                         select c).ToList().ForEach(delegate (FileData c)
                         {
                             c.Data.WriteTo(fs);
                         });
                        dataCache.Clear();
                    }
                    successFiles.Add(reaponseStream.Current.FileName);
                    fs?.Close();
                    savePath = string.Empty;
                    continue;
                }
                // The first data block of each file opens its target through GetSavePath, and
                // FileMode.Create replaces any existing file of that name.
                if (string.IsNullOrEmpty(savePath))
                {
                    savePath = GetSavePath(saveDirectoryPath, reaponseStream.Current.FileName);
                    fs = new FileStream(savePath, FileMode.Create, FileAccess.ReadWrite);
                }
                dataCache.Add(reaponseStream.Current);
                // Flushing at 20 cached blocks caps how many blocks wait in memory for one file.
                if (dataCache.Count() >= 20)
                {
                    (from c in dataCache
                     orderby c.Block
                     select c).ToList().ForEach(delegate (FileData c)
                     {
                         c.Data.WriteTo(fs);
                     });
                    dataCache.Clear();
                }
            }
            fs?.Close();
            // A stream that ends without block -2 leaves the file in progress incomplete, so that
            // file is deleted; files finished earlier stay.
            if (!result.IsSuccessful && !string.IsNullOrEmpty(savePath) && File.Exists(savePath))
            {
                File.Delete(savePath);
            }
        }
        catch (Exception ex)
        {
            // A stream that fails or is cancelled mid-file leaves an incomplete file, which is removed too.
            fs?.Close();
            if (!string.IsNullOrEmpty(savePath) && File.Exists(savePath))
            {
                File.Delete(savePath);
            }
            if (cancellationToken.IsCancellationRequested)
            {
                fs?.Close();
                result.IsSuccessful = false;
                result.Message = $"用户取消下载。已完成下载【{successFiles.Count}/{fileNames.Count}】，耗时：{DateTime.Now - startTime}";
            }
            else
            {
                result.Message = "文件传输发生异常：" + ex.Message;
            }
        }
        finally
        {
            fs?.Dispose();
        }
        // Tag lists the requested names not confirmed by a block 0: requesting a, b and c with
        // only b finished gives a and c.
        result.Tag = fileNames.Except(successFiles).ToList();
        return result;
    }

    /// <summary>
    /// Resolves a server-given name against the save directory and throws IOException unless the
    /// result lies strictly inside it. "x.mp3" is returned as a path inside the directory, and
    /// "../x" gives a relative path starting with ".." and is rejected. A null or empty name
    /// resolves to the directory itself, gives ".", and is rejected. A rooted name replaces the
    /// base in Combine and so falls outside it. The throw ends the whole download through its
    /// catch.
    /// </summary>
    private static string GetSavePath(string saveDirectoryPath, string fileName)
    {
        string baseFullPath = Path.GetFullPath(saveDirectoryPath);
        string fullPath = Path.GetFullPath(Path.Combine(baseFullPath, fileName ?? string.Empty));
        string relative = Path.GetRelativePath(baseFullPath, fullPath);
        if (relative == "." || relative == ".." || relative.StartsWith(".." + Path.DirectorySeparatorChar) || relative.StartsWith(".." + Path.AltDirectorySeparatorChar) || Path.IsPathRooted(relative))
        {
            throw new IOException("文件名无效：" + fileName);
        }
        return fullPath;
    }
}
