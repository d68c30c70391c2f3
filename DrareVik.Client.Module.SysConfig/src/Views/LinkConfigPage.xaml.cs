using DrareVik.Client.Core.Utils;
using System.Windows.Controls;

namespace DrareVik.Client.Module.SysConfig.Views
{
    /// <summary>
    /// LinkConfigPage.xaml 的交互逻辑
    /// </summary>
    public partial class LinkConfigPage : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML and its view model; page behaviour lives in bindings and the view model.
        /// </summary>
        public LinkConfigPage()
        {
            InitializeComponent();
            DataContext = ServiceLocator.GetService<ViewModels.LinkConfigPageViewModel>();
        }
    }
}
