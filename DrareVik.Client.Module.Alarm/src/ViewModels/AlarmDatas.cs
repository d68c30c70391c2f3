/*
 * Holds the trigger task under edit, which can be set only within this assembly.
 */
using Prism.Mvvm;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Protobuf;

namespace DrareVik.Client.Module.Alarm.ViewModels
{
    public class AlarmDatas : BindableBase
    {
        public AlarmDatas() { }
        public TriggerTaskInfo? EdittingTask { get; internal set; }
    }
}
