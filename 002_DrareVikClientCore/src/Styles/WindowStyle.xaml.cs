using System.Windows;
using System.Windows.Controls;

namespace DrareVik.Client.Core.Styles
{
    public partial class WindowStyle : ResourceDictionary
    {
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // The close button sits in the Window template, so TemplatedParent is the window.
            // Setting DialogResult throws on a window not shown as a dialog.
            var window = (Window)(((Button)sender).TemplatedParent);
            window.DialogResult = false;
            window.Close();
        }

    }
}
