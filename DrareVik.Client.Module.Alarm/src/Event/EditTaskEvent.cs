/*
 * A Prism pub/sub event whose payload is a single TriggerTaskInfo.
 */
using Prism.Events;
using DrareVik.Protobuf;

namespace DrareVik.Client.Module.Alarm.Event;

public class EditTaskEvent:PubSubEvent<TriggerTaskInfo>
{
}
