using DrareVik.Client.Core.Utils;
using System.Windows.Controls;

namespace DrareVik.Client.Module.SysConfig.Views
{
    /// <summary>
    /// TermPage.xaml 的交互逻辑
    /// </summary>
    public partial class TermPage : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML and its view model, and tells the view model it is shown; filtering and
        /// listing come from bindings.
        /// </summary>
        public TermPage()
        {
            InitializeComponent();
            DataContext = ServiceLocator.GetService<ViewModels.TermPageViewModel>();
            Loaded += (s, e) => (DataContext as ViewModels.TermPageViewModel)?.LoadedCommand.Execute(null);
        }
    }
}
