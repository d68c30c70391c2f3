/*
 * Messenger message carrying a TargetType, exposed as Value through ValueChangedMessage.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using DrareVik.Protobuf;

namespace DrareVik.Client.Core.Message
{
    public class StopExistPlayerMessage : ValueChangedMessage<TargetType>
    {
        public StopExistPlayerMessage(TargetType value) : base(value)
        {
        }
    }
}
