using DrareVik.Client.Database;

using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

namespace DrareVik.Client.Controls.Views
{
    /// <summary>
    /// UpDateTermDialog.xaml 的交互逻辑
    /// </summary>
    public partial class UpDateTermDialog : UserControl
    {


        /// <summary>
        /// Layout shell for the terminal upgrade window. Both title bar buttons share
        /// BtnClose_Click.
        /// </summary>
        public UpDateTermDialog()
        {
            InitializeComponent();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing the host window ends the dialog with no result.
            Window.GetWindow(this)?.Close();
        }
    }
}
