// Stand-in for Prism's event aggregator (Prism.Events), which is not served. Written from the program's callers:
// subscribers run on the publisher's thread and are held by strong references.
namespace Prism.Events
{
    /// <summary>
    /// Keeps one event per type. Subscribers are held strongly and run on the publisher's thread,
    /// whereas Prism holds them weakly by default and can dispatch them to other threads.
    /// </summary>
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEvent), out var found))
                    _events[typeof(TEvent)] = found = new TEvent();
                return (TEvent)found;
            }
        }
    }

    public abstract class EventBase
    {
        private readonly List<Delegate> _subscriptions = new();

        protected void InternalSubscribe(Delegate action)
        {
            lock (_subscriptions) _subscriptions.Add(action);
        }

        protected void InternalUnsubscribe(Delegate action)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => Equals(s, action));
        }

        protected Delegate[] Subscribers()
        {
            lock (_subscriptions) return _subscriptions.ToArray();
        }
    }

    public class PubSubEvent : EventBase
    {
        public void Subscribe(Action action) => InternalSubscribe(action);

        public void Unsubscribe(Action action) => InternalUnsubscribe(action);

        public void Publish()
        {
            foreach (Action action in Subscribers())
                action();
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action) => InternalSubscribe(action);

        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> action in Subscribers())
                action(payload);
        }
    }
}
