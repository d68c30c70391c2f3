/*
 * Pairs an OnlineStatus with display text that each LanguageChangeEvent reloads from resources
 * keyed by the status name, so Display stays null until the first language change or an explicit
 * set.
 */
using Prism.Mvvm;
using DrareVik.Client.Core.Utils;
using DrareVik.Protobuf;

namespace DrareVik.Client.Core.BindableObject

{
    public class OnlineStatusFilter : BindableBase
    {
        public OnlineStatus Status;
        private string display;

        public OnlineStatusFilter()
        {
            ServiceLocator.GetService<Prism.Events.IEventAggregator>().GetEvent<LanguageChangeEvent>().Subscribe(() =>
            {
                Display = ClientUtils.GetResource($"{Status}");
            });
        }

        public string Display
        {
            get => display;set=>SetProperty(ref display,value);
        }
    }
}
