/*
 * Request message that carries a configuration name and expects a SysConfig reply through
 * RequestMessage's Reply and Response.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using DrareVik.Protobuf;

namespace DrareVik.Client.Core.Message
{
    public class RequestMaxVolumeMessage : RequestMessage<SysConfig>
    {
        public RequestMaxVolumeMessage(string configName)
        {
            ConfigName = configName;
        }
        public string ConfigName { get; }
    }
}
