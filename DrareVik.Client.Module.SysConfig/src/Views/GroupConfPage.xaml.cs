/*
 * User control whose data context is a GroupConfPageViewModel taken from the ServiceLocator at
 * construction, with a click handler that moves keyboard focus onto the clicked button.
 */
using DrareVik.Client.Core.Utils;
using System.Windows;
using System.Windows.Controls;

namespace DrareVik.Client.Module.SysConfig.Views
{
    /// <summary>
    /// GroupConfPage.xaml 的交互逻辑
    /// </summary>
    public partial class GroupConfPage : UserControl
    {
        public GroupConfPage()
        {
            InitializeComponent();
            DataContext = ServiceLocator.GetService<ViewModels.GroupConfPageViewModel>();
        }

        private void ImgBtn_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).Focus();
        }
    }
}
