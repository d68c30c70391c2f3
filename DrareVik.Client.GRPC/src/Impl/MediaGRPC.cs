/*
 * Wraps the media RPC service: drive information, media items, media libraries and text control.
 * The client runs through the injected interceptor and is rebuilt through LoginDelegate after each
 * successful login. Every method except EditMediaList catches RPC failures. Queries then return
 * null, an empty list or an empty reply, and commands return with no sign of failure.
 */
using Prism.Ioc;
using Grpc.Core.Interceptors;
using DrareVik.Protobuf;
using static DrareVik.Protobuf.MediaRpc;

namespace DrareVik.Client.GRPC.Impl
{
    public class MediaGRPC : BaseGRPC, IMediaGRPC
    {
        ILoginInfoService loginInfoService;
        MediaRpcClient client;
        private readonly Interceptor interceptor;

        /// <summary>
        /// CreateClient is subscribed before the first client is built. The subscription is never
        /// removed, so the login service keeps a reference to this instance.
        /// </summary>
        public MediaGRPC(IContainerProvider containerProvider, Interceptor interceptor)
        {
            loginInfoService = containerProvider.Resolve<ILoginInfoService>();
            loginInfoService.LoginDelegate += CreateClient;
            this.interceptor = interceptor;
            CreateClient();
        }

        public void CreateClient()
        {
            var channel = CreateChannel();

            // Wrapping the channel sends every call of this client through the interceptor.
            client = new MediaRpcClient(channel.Intercept(interceptor));
        }

        /// <summary>
        /// Returns null on failure, so callers must check for null before reading the drives.
        /// </summary>
        public async Task<Drives> GetRemoteDriveInfo()
        {
            try
            {
                return await client.GetDriveInfoAsync(new GetRequest());
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Puts all items into one request. An empty sequence still sends a request with no media.
        /// </summary>
        public async Task Delete(IEnumerable<MediaData> selectedMedias)
        {
            DeleteMediaRequest request = new DeleteMediaRequest();
            foreach (var item in selectedMedias)
            {
                request.Medias.Add(item);
            }
            try
            {
                await client.DeleteAsync(request);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Sends a one-item version of the same delete request.
        /// </summary>
        public async Task Delete(MediaData media)
        {
            DeleteMediaRequest request = new DeleteMediaRequest();

            request.Medias.Add(media);

            try
            {
                await client.DeleteAsync(request);
            }
            catch
            {
            }
        }
        /// <summary>
        /// 获取所有的媒体库
        /// </summary>
        /// <returns></returns>
        public async Task<List<MediaLibInfo>> AllMediaLibs()
        {
            //结果列表
            List<MediaLibInfo> MediaLibInfos = new List<MediaLibInfo>();

            // A failed call returns the empty list created above, which looks the same as having
            // no libraries.
            try
            {
                //获取媒体列表
                var getMediaLibReply = await client.GetAllMediaLibAsync(new GetRequest());

                //填充到本地列表
                MediaLibInfos.AddRange(getMediaLibReply.MediaLibs);
            }
            catch
            {
            }
            return MediaLibInfos;
        }
        /// <summary>
        /// 增加媒体库
        /// </summary>
        /// <param name="MediaLibInfo"></param>
        public async Task AddMediaLib(MediaLibInfo MediaLibInfo)
        {
            try
            {
                await client.AddMediaLibAsync(MediaLibInfo);
            }
            catch
            {
            }
        }
        /// <summary>
        /// 编辑媒体库
        /// </summary>
        /// <param name="MediaLibInfo"></param>
        public async Task EditMediaLib(MediaLibInfo MediaLibInfo)
        {
            try
            {
                await client.EditMediaLibAsync(MediaLibInfo);
            }
            catch
            {
            }
        }
        /// <summary>
        /// 删除媒体库
        /// </summary>
        public async Task DeleteMediaLib(MediaLibInfo MediaLibInfo)
        {
            try
            {
                await client.DeleteMediaLibAsync(MediaLibInfo);
            }
            catch
            {
            }
        }
        /// <summary>
        /// 编辑媒体
        /// </summary>
        /// <param name="media"></param>
        public async Task EditMedia(MediaData media)
        {
            try
            {
                await client.EditMediaAsync(media);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 获取所有媒体
        /// </summary>
        public async Task<List<MediaData>> GetAllMedias()
        {
            try
            {
                var reply = await client.GetAllMediaAsync(new GetRequest());

                // ToList copies the repeated field into a new list that the caller owns.
                return reply.Items.ToList();
            }
            catch
            {
                return new List<MediaData>();
            }
        }

         
        /// <summary>
        /// 保存媒体列表
        /// </summary>
        /// <param name="mediaLibInfo"></param>
        public async Task EditMediaList(MediaLibInfo mediaLibInfo)
        {
            // Has no try/catch, so RPC failures reach the caller, unlike the other methods here.
            await client.SaveMediaListAsync(mediaLibInfo);
        }

        public async Task<TextReply> TextControlAsync(TextRequest textTask)
        {
            try
            {
                return await client.TextControlAsync(textTask);
            }
            catch
            {
                // On failure, returns a reply with all fields left at their protobuf defaults.
                return new TextReply();
            }
        }
    }
}
