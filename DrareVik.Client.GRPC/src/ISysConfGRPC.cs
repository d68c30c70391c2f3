using DrareVik.Protobuf;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace DrareVik.Client.GRPC
{
    /// <summary>
    /// 系统配置，波形格式
    /// </summary>
    public interface ISysConfGRPC
    {
        /// <summary>
        /// 获取广播格式
        /// </summary>
        /// <returns></returns>
        Task<WaveFormatInfo> GetWaveFormat();
        /// <summary>
        /// 查找系统配置
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        Task<List<SysConfig>> GetSysConfigs(string name=null);

        /// <summary>
        /// 保存系统配置
        /// </summary>
        /// <param name="sysConfigs"></param>
        /// <returns></returns>
        Task<Boolean> SaveSysConfig(params SysConfig[] sysConfigs);
        /// <summary>
        /// 获取播放存储模式
        /// </summary>
        /// <returns></returns>
        Task<PlayMode> GetPlayMode();
        /// <summary>
        /// 保备自定义媒体路径
        /// </summary>
        /// <param name="sysConfig"></param>
        /// <returns></returns>
        Task<Boolean> SaveMediaPathAsync(SysConfig sysConfig);


    }
}
