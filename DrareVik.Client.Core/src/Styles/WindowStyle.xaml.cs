using System.Windows;
using System.Windows.Controls;

namespace DrareVik.Client.Core.Styles
{
    public partial class WindowStyle : ResourceDictionary
    {
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // The close button sits in the Window template, so TemplatedParent is the window.
            // DialogResult can be set only on a window shown as a dialog; any other window is
            // just closed.
            var window = (Window)(((Button)sender).TemplatedParent);
            try { window.DialogResult = false; } catch (InvalidOperationException) { }
            window.Close();
        }

    }
}
