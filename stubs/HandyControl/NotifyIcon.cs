// Stand-in for HandyControl's tray icon (HandyControl.Controls.NotifyIcon), which is not served. Written from the main
// window, its only user: an element placed in the window's XAML that shows the program's icon in the taskbar's
// notification area, raises Click on a left click, opens its ContextMenu on a right click, and is removed by Dispose.
// It wraps the WinForms tray icon.
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using Forms = System.Windows.Forms;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]

namespace HandyControl.Controls
{
    public class NotifyIcon : FrameworkElement, IDisposable
    {
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent(nameof(Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NotifyIcon));

        private Forms.NotifyIcon _icon;

        public NotifyIcon()
        {
            Visibility = Visibility.Collapsed;
            Loaded += (s, e) => Show();
        }

        public event RoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }

        private void Show()
        {
            if (_icon != null) return;
            _icon = new Forms.NotifyIcon
            {
                Icon = System.Drawing.Icon.ExtractAssociatedIcon(Environment.ProcessPath) ?? System.Drawing.SystemIcons.Application,
                Text = Application.Current?.MainWindow?.Title ?? "",
                Visible = true
            };
            _icon.MouseClick += (s, e) =>
            {
                if (e.Button == Forms.MouseButtons.Left)
                    RaiseEvent(new RoutedEventArgs(ClickEvent, this));
                else if (e.Button == Forms.MouseButtons.Right && ContextMenu != null)
                {
                    ContextMenu.DataContext ??= DataContext;
                    ContextMenu.PlacementTarget = this;
                    ContextMenu.Placement = PlacementMode.MousePoint;
                    ContextMenu.IsOpen = true;
                }
            };
        }

        public void Dispose()
        {
            if (_icon == null) return;
            _icon.Visible = false;
            _icon.Dispose();
            _icon = null;
        }
    }
}
