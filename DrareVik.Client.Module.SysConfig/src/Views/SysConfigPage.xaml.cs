using DrareVik.Client.Core.Utils;
using System.Windows.Controls;

namespace DrareVik.Client.Module.SysConfig.Views
{
    /// <summary>
    /// SysConfigPage.xaml 的交互逻辑
    /// </summary>
    public partial class SysConfigPage : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML and its view model.
        /// </summary>
        public SysConfigPage()
        {
            InitializeComponent();
            DataContext = ServiceLocator.GetService<ViewModels.SysConfigPageViewModel>();
        }
    }
}
