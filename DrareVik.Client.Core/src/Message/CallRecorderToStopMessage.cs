/*
 * Messenger message that carries one TargetType value, which ValueChangedMessage exposes as Value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using DrareVik.Protobuf;

namespace DrareVik.Client.Core.Message
{
    public class CallRecorderToStopMessage : ValueChangedMessage<TargetType>
    {

        public CallRecorderToStopMessage(TargetType value) : base(value)
        {
        }
    }
}
