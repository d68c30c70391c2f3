/*
 * Declares the client contract for terminals: editing and deleting them, scanning, pushing
 * software updates, intercom and volume settings, alarm logs and stopping alarms, and sending
 * images.
 */
using DrareVik.Protobuf;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DrareVik.Client.GRPC
{
    /// <summary>
    /// 终端服务
    /// </summary>
    public interface ITermGRPC
    {
        Task UpdateTermInfo(TermInfo termInfo);
        Task DelTermInfo(TermInfo termInfo);
        /// <summary>
        /// len travels separately from data; the implementation copies it into DataLen without
        /// comparing it with the array length.
        /// </summary>
        Task UpDateSoftwave(byte[] data, List<TermInfo> termInfos, long len, Action<UpdateSoftwaveReply> action);
        Task ScanStream(Action<ScanReply> action);
        Task<bool> SetIntercom(SetIntercomInfoRequest request);
        Task<PagedListDto> GetAlarmLogs(int PageIndex, int PageSize);
        Task<bool> StopAlarm(TermInfo termInfo);
        Task SetVolume(TermInfo termInfo);
        Task<bool> SetImageAsync(byte[] buffer, int height, int width, int idAddress);
    }
}
