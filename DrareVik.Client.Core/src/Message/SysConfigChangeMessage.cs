/*
 * Messenger message carrying a SysConfig, exposed as Value through ValueChangedMessage.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using DrareVik.Protobuf;

namespace DrareVik.Client.Core.Message
{
    public class SysConfigChangeMessage : ValueChangedMessage<SysConfig>
    {
        public SysConfigChangeMessage(SysConfig value) : base(value)
        {
        }
    }
}
