// Stand-in for Prism's dialog service (Prism.Services.Dialogs, Prism.Common, RegisterDialog in Prism.Ioc), which is
// not served. Written from the program's callers: a dialog is a view registered by name, hosted in the registered
// IDialogWindow, with its view model found by name (X.Views.Foo -> X.ViewModels.FooViewModel) and resolved from the
// container; RequestClose is hooked before OnDialogOpened, so a dialog may close itself from there.
using System.Collections;
using System.ComponentModel;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Prism.Common;
using Prism.Ioc;
using Prism.Services.Dialogs;

namespace Prism.Services.Dialogs
{
    /// <summary>
    /// Shows a dialog view, found by its registered name, modally in the registered window, with
    /// the view model named after the view. Unlike Prism, which hooks RequestClose only once the
    /// window has loaded, this hooks it before OnDialogOpened. A dialog that asks to close there
    /// therefore gets its callback at once, and no window is shown.
    /// </summary>
    public enum ButtonResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7
    }

    public interface IDialogParameters
    {
        void Add(string key, object value);

        T GetValue<T>(string key);

        bool TryGetValue<T>(string key, out T value);
    }

    public class DialogParameters : IDialogParameters, IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new();

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public T GetValue<T>(string key) => TryGetValue(key, out T value) ? value : default;

        public bool TryGetValue<T>(string key, out T value)
        {
            value = default;
            foreach (var entry in _entries)
                if (entry.Key == key)
                    return ParametersExtensions.TryConvert(entry.Value, out value);
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IDialogResult
    {
        ButtonResult Result { get; }

        IDialogParameters Parameters { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult() { }

        public DialogResult(ButtonResult result) => Result = result;

        public DialogResult(ButtonResult result, IDialogParameters parameters) : this(result) => Parameters = parameters;

        public ButtonResult Result { get; private set; }

        public IDialogParameters Parameters { get; private set; } = new DialogParameters();
    }

    public interface IDialogAware
    {
        string Title { get; }

        event Action<IDialogResult> RequestClose;

        bool CanCloseDialog();

        void OnDialogClosed();

        void OnDialogOpened(IDialogParameters parameters);
    }

    public interface IDialogService
    {
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);

        void ShowDialog(string name, Action<IDialogResult> callback) => ShowDialog(name, new DialogParameters(), callback);
    }

    /// <summary>The window a dialog is shown in; a <see cref="Window"/> provides all but <see cref="Result"/>.</summary>
    public interface IDialogWindow
    {
        object Content { get; set; }

        Window Owner { get; set; }

        object DataContext { get; set; }

        IDialogResult Result { get; set; }

        event EventHandler Closed;

        event CancelEventHandler Closing;

        void Close();

        bool? ShowDialog();
    }

    /// <summary>A dialog view registered under a name (RegisterDialog).</summary>
    public record DialogRegistration(string Name, Type ViewType);

    public class DialogService : IDialogService
    {
        private readonly IContainerProvider _container;

        public DialogService(IContainerProvider container) => _container = container;

        /// <summary>The view model type named after the view: X.Views.Foo -> X.ViewModels.FooViewModel, in the view's assembly.</summary>
        public static Type ViewModelTypeFor(Type viewType)
        {
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.") + (viewType.Name.EndsWith("View") ? "Model" : "ViewModel");
            return viewType.Assembly.GetType(name);
        }

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            var registration = _container.Resolve<IEnumerable<DialogRegistration>>().LastOrDefault(r => r.Name == name)
                ?? throw new ContainerResolutionException(typeof(object), new KeyNotFoundException($"No dialog registered as '{name}'."));
            if (_container.Resolve(registration.ViewType) is not FrameworkElement view)
                throw new InvalidOperationException($"The dialog '{name}' must be a FrameworkElement.");
            if (view.DataContext == null && ViewModelTypeFor(registration.ViewType) is { } viewModelType)
                view.DataContext = _container.Resolve(viewModelType);
            if (view.DataContext is not IDialogAware viewModel)
                throw new InvalidOperationException($"The view model of the dialog '{name}' must implement IDialogAware.");

            var window = _container.Resolve<IDialogWindow>();
            window.Content = view;
            window.DataContext = viewModel;
            bool shown = false, closed = false;
            void Finish()
            {
                if (closed) return;
                closed = true;
                viewModel.OnDialogClosed();
                window.Result ??= new DialogResult();
                callback?.Invoke(window.Result);
            }
            Action<IDialogResult> requestClose = result =>
            {
                window.Result = result;
                if (shown) window.Close();
                else if (viewModel.CanCloseDialog()) Finish();
            };
            viewModel.RequestClose += requestClose;
            window.Closing += (s, e) => e.Cancel = !viewModel.CanCloseDialog();
            window.Closed += (s, e) =>
            {
                viewModel.RequestClose -= requestClose;
                Finish();
            };

            viewModel.OnDialogOpened(parameters ?? new DialogParameters());
            if (closed)
            {
                viewModel.RequestClose -= requestClose;
                return;
            }
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            if (window.Owner == null && owner != null && !ReferenceEquals(owner, window))
                window.Owner = owner;
            shown = true;
            window.ShowDialog();
        }
    }
}

namespace Prism.Common
{
    public static class ParametersExtensions
    {
        /// <summary>A stored value read as T: the same or an assignable type, or an IConvertible changed to T; else false.</summary>
        public static bool TryConvert<T>(object stored, out T value)
        {
            value = default;
            if (stored == null)
                return true;
            if (stored is T typed)
            {
                value = typed;
                return true;
            }
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (stored is not IConvertible || !typeof(IConvertible).IsAssignableFrom(target))
                return false;
            try
            {
                value = (T)Convert.ChangeType(stored, target);
                return true;
            }
            catch (Exception ex) when (ex is InvalidCastException or FormatException or OverflowException)
            {
                return false;
            }
        }
    }
}

namespace Prism.Ioc
{
    public static class DialogRegistryExtensions
    {
        /// <summary>Registers a dialog view under a name, by default its class name.</summary>
        public static IContainerRegistry RegisterDialog<TView>(this IContainerRegistry registry, string name = null)
            => registry.RegisterServices(s => s.AddSingleton(new DialogRegistration(name ?? typeof(TView).Name, typeof(TView))));

        public static IContainerRegistry RegisterDialogWindow<TWindow>(this IContainerRegistry registry) where TWindow : IDialogWindow
            => registry.Register(typeof(IDialogWindow), typeof(TWindow));
    }
}
