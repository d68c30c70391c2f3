/*
 * Window code-behind that lets the user drag the window by its MenuBar element and closes it from
 * two buttons, with only the confirm button setting a true dialog result.
 */
using System.Windows;
using System.Windows.Controls;

namespace DrareVik.Client.Module.SysConfig.Views
{
    /// <summary>
    /// AlarmLogDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AlarmLogDialog : Window
    {
        public AlarmLogDialog()
        {
            InitializeComponent();
            Loaded += (s, e) =>
            {
                MenuBar.MouseDown += (sender, args) =>
                {
                    // DragMove throws unless the left button is down, so other mouse buttons are
                    // ignored here.
                    if (args.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                        DragMove();
                };
            };
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
