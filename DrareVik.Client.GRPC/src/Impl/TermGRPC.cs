/*
 * Implements the terminal client over gRPC. The constructor adds CreateClient to the login
 * service's LoginDelegate and builds a first client, so each invocation of that delegate replaces
 * the client with one on a new channel from CreateChannel, wrapped by the injected interceptor.
 * Seven of the nine calls swallow exceptions and return false, null or nothing; SetVolume and
 * SetImageAsync let them propagate. The two streaming methods read server messages until the
 * stream ends and pass each to a callback.
 */
using System;
using System.Collections.Generic;
using DrareVik.Protobuf;
using Grpc.Net.Client;
using Grpc.Core;
using Grpc.Core.Interceptors;
using System.Threading.Tasks;
using Prism.Ioc;
using Google.Protobuf;

namespace DrareVik.Client.GRPC.Impl
{
    public class TermGRPC: BaseGRPC, ITermGRPC
    {
        private TermRpc.TermRpcClient client;
        private ILoginInfoService loginInfoService;
        private readonly Interceptor interceptor;
        public TermGRPC(IContainerProvider containerProvider,Interceptor interceptor)
        
        {
            loginInfoService = containerProvider.Resolve<ILoginInfoService>();
            loginInfoService.LoginDelegate += CreateClient;
            this.interceptor = interceptor;
            // The interceptor must already be stored because CreateClient passes it to Intercept;
            // building here lets calls work before any login callback fires.
            CreateClient();

        }
        public void CreateClient()
        {
            var channel = CreateChannel();
            // Replacing the field affects calls started afterwards; calls already awaiting keep
            // the client they began with.
            client = new TermRpc.TermRpcClient(channel.Intercept(interceptor));
        }

        public async Task UpdateTermInfo(TermInfo termInfo)
        {
            // Errors are swallowed, so the caller cannot tell whether the update reached the
            // server.
            try
            {
                await client.UpdateTermInfoAsync(termInfo);
            }
            catch
            {}
        }

        public async Task DelTermInfo(TermInfo termInfo)
        {
            try
            {
                await client.DelTermInfoAsync(termInfo);
            }
            catch
            {}
        }
        public async Task ScanStream(Action<ScanReply> action)
        {
            try
            {
                var streamReader = client.ScanStream(new GetRequest()).ResponseStream;
                // Messages go to action in arrival order until the server closes the stream.
                while (await streamReader.MoveNext())
                {
                    action.Invoke(streamReader.Current);
                }
            }
            catch 
            {
                // After an exception the caller still receives a final ScanReply with IsEnd set; a
                // normal end of stream sends no such marker from here.
                action.Invoke(new ScanReply { IsEnd=true});
            }
        }

        public async Task UpDateSoftwave(byte[] data, List<TermInfo> termInfos,long len, Action<UpdateSoftwaveReply> callback)
        {
            // The request is built outside the try, so exceptions from copying data or adding
            // termInfos reach the caller rather than being swallowed.
            var request = new UpdateSoftwaveRequest();
            request.Data= ByteString.CopyFrom(data);
            request.TermInfos.AddRange(termInfos);
            request.DataLen = len;
            try
            {
                var streamReader = client.UpdateSoftwave(request).ResponseStream;
                while (await streamReader.MoveNext())
                {
                    // With a null callback the messages are still read to the end and dropped.
                    callback?.Invoke(streamReader.Current);
                }
            }
            catch { }
        }

        public async Task<bool> SetIntercom(SetIntercomInfoRequest request)
        {
            try
            {
                SuccessReply successReply = await client.SetIntercomAsync(request);
                // false means either an unsuccessful reply or an exception; the caller cannot tell
                // which.
                return successReply.IsSuccess;
            }
            catch
            { return false; }
        }

        public async Task<PagedListDto> GetAlarmLogs(int PageIndex, int PageSize)
        {
            try
            {
                GetLogRequest getLogRequest = new GetLogRequest { PageIndex = PageIndex, PageSize = PageSize };
                // Returns null on any failure, so callers must check before reading the page.
                return await client.GetLogAsync(getLogRequest);
            }
            catch { return null; }
        }
        /// <summary>
        /// 终端强行终止闹铃任务
        /// </summary>
        /// <param name="termInfo"></param>
        /// <returns></returns>
        public async Task<bool> StopAlarm(TermInfo termInfo)
        {
            try
            {
                var request = new AlarmRequest() { TermInfo = termInfo };
                var res = await client.StopAlarmAsync(request);
                return res.IsSuccess;
            }
            catch { return false; }
        }

        public async Task SetVolume(TermInfo termInfo)
        {
            // No try block: RPC errors propagate to the caller.
            await client.SetVolumeAsync(termInfo);
        }

        public async Task<bool> SetImageAsync(byte[] buffer, int height, int width,int idAddress)
        {
            // The buffer is copied into the request; exceptions propagate, unlike StopAlarm.
            var res = await client.SetImageAsync(new SetImageRequest() { Buffer = ByteString.CopyFrom(buffer), Height = height, Width = width,IdAddress=idAddress });
            return res.IsSuccess;
        }
    }
}
