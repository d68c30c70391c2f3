/*
 * Wraps the configuration RPC service. Reads and writes go through one SysConfigControl call, with
 * the verb "get" or "update" in the request. GetWaveFormat and GetPlayMode turn the stored string
 * values into typed results and fall back to defaults. The client is rebuilt after each successful
 * login.
 */
using Grpc.Net.Client;
using Grpc.Core.Interceptors;
using Prism.Ioc;

using DrareVik.Protobuf;
using static DrareVik.Protobuf.BaseConfRpc;

namespace DrareVik.Client.GRPC.Impl
{
    public class SysConfGPRC : BaseGRPC, ISysConfGRPC
    {
        BaseConfRpcClient client;
        ILoginInfoService loginInfoService;
        private readonly IContainerProvider containerProvider;

        public SysConfGPRC(IContainerProvider containerProvider)
        {
            loginInfoService = containerProvider.Resolve<ILoginInfoService>();
            loginInfoService.LoginDelegate += CreateClient;
            this.containerProvider = containerProvider;
            CreateClient();
        }

        /// <summary>
        /// 创建客户端
        /// </summary>
        public void CreateClient()
        {
            var channel = CreateChannel();
            // The interceptor is taken from the container each time a client is built, not
            // injected once through the constructor.
            var interceptor = containerProvider.Resolve<Interceptor>();
            client = new BaseConfRpcClient(channel.Intercept(interceptor));
        }
        /// <summary>
        /// 获取WAV规划格式
        /// </summary>
        /// <returns></returns>
        public async Task<WaveFormatInfo> GetWaveFormat()
        {
            //默认为16Bit
            var wavFormat = new WaveFormatInfo() { SampleRate = 44100, BitDepth = 16, Channel = 2 };
            //获取采样率
            var configs = await GetSysConfigs(ConfigName.SampleRate);

            // Only the sample rate comes from the configuration; bit depth and channel count stay
            // at 16 and 2. For example, a first entry of "48000" gives 48000 Hz, 16-bit, 2
            // channels. int.Parse is outside any try, so a non-numeric value throws to the caller.
            if (configs == null || configs.Count == 0)
                return wavFormat;

            wavFormat.SampleRate = int.Parse(configs[0].Value);
            return wavFormat;
        }
        /// <summary>
        /// 获取配置参数
        /// </summary>
        /// <param name="name">参数名称,空缺则返回全部</param>
        /// <returns></returns>
        public async Task<List<SysConfig>> GetSysConfigs(string name = null)
        {
            try
            {
                // Returns the matching entries copied into a new list. Any failure returns an
                // empty list.
                var res = await client.SysConfigControlAsync(new SysConfigRequest() { Request = "get", Parameter = name });

                return res.SysConfig.ToList();
            }
            catch
            {
                return new List<SysConfig>();
            }
        }

        /// <summary>
        /// 保存配置
        /// </summary>
        /// <param name="sysConfigs">可多个</param>
        /// <returns></returns>
        public async Task<bool> SaveSysConfig(params SysConfig[] sysConfigs)
        {
            try
            {
                // Every given entry goes into one "update" request. An empty argument list still
                // sends the request.
                SysConfigRequest request = new SysConfigRequest() { Request = "update" };
                request.SysConfig.AddRange(sysConfigs);

                var response = await client.SysConfigControlAsync(request);

                return response.IsSuccess;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 获取处理器模式
        /// </summary>
        /// <returns></returns>
        public async Task<PlayMode> GetPlayMode()
        {
            try
            {
                var config = await GetSysConfigs(ConfigName.PlayMode);
                // Falls back to InOrder on an empty list, an unknown name or any RPC failure.
                return Enum.Parse<PlayMode>(config[0].Value);
            }
            catch
            {
                return PlayMode.InOrder;
            }
        }
        public async Task<bool> SaveMediaPathAsync(SysConfig sysConfig)
        {
            try
            {
                // Saving the media path uses its own RPC, not SysConfigControl. Any failure
                // returns false.
                var response = await client.SaveMediaPathAsync(sysConfig);

                return response.IsSuccess;
            }
            catch
            {
                return false;
            }
        }
    }
}
