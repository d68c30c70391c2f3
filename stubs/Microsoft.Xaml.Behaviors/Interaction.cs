// Stand-in for Microsoft.Xaml.Behaviors.Wpf (Interaction.Triggers, EventTrigger, InvokeCommandAction), which is not
// served. Written from its callers (the Media module's EditLibListDialog.xaml on Loaded, the SysConfig module's volume sliders on ValueChanged): a trigger
// on an element's event that runs the command its action is bound to. The trigger, its actions and their collections are Freezables held in
// dependency properties, so that a binding on an action finds the element's DataContext.
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
    public static class Interaction
    {
        private static readonly DependencyProperty ShadowTriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>The element's triggers; XAML adds the ones it declares to this collection.</summary>
        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            if (obj.GetValue(ShadowTriggersProperty) is not TriggerCollection triggers)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(ShadowTriggersProperty, triggers);
            }
            return triggers;
        }
    }

    /// <summary>Triggers of one element: each one added is attached to it.</summary>
    public class TriggerCollection : FreezableCollection<EventTrigger>
    {
        private readonly DependencyObject _host;

        public TriggerCollection() { }

        public TriggerCollection(DependencyObject host)
        {
            _host = host;
            ((System.Collections.Specialized.INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
            {
                foreach (EventTrigger trigger in e.NewItems ?? Array.Empty<EventTrigger>())
                    trigger.Attach(_host);
            };
        }

        protected override Freezable CreateInstanceCore() => new TriggerCollection();
    }

    /// <summary>Runs its actions when the element raises the event named by <see cref="EventName"/>.</summary>
    [ContentProperty(nameof(Actions))]
    public class EventTrigger : Freezable
    {
        private static readonly DependencyProperty ActionsProperty = DependencyProperty.Register(
            nameof(Actions), typeof(FreezableCollection<InvokeCommandAction>), typeof(EventTrigger), new PropertyMetadata(null));

        public EventTrigger() => SetValue(ActionsProperty, new FreezableCollection<InvokeCommandAction>());

        public string EventName { get; set; }

        public FreezableCollection<InvokeCommandAction> Actions => (FreezableCollection<InvokeCommandAction>)GetValue(ActionsProperty);

        internal void Attach(DependencyObject host)
        {
            var info = host.GetType().GetEvent(EventName);
            var handler = GetType().GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            info.AddEventHandler(host, Delegate.CreateDelegate(info.EventHandlerType, this, handler));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (var action in Actions)
                action.Invoke();
        }

        protected override Freezable CreateInstanceCore() => new EventTrigger();
    }

    /// <summary>Executes <see cref="Command"/> when its trigger fires, if the command can execute.</summary>
    public class InvokeCommandAction : Freezable
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        internal void Invoke()
        {
            if (Command?.CanExecute(null) == true)
                Command.Execute(null);
        }

        protected override Freezable CreateInstanceCore() => new InvokeCommandAction();
    }
}
