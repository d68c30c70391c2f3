using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Module.RealTime.ViewModels;

namespace DrareVik.Client.Module.RealTime.Views
{
    /// <summary>
    /// TextTaskPage.xaml 的交互逻辑
    /// </summary>
    public partial class TextTaskPage : UserControl
    {
        /// <summary>
        /// Holds no logic beyond loading its markup and taking its view model.
        /// </summary>
        public TextTaskPage()
        {
            InitializeComponent();
            DataContext = ServiceLocator.GetService<TextTaskPageViewModel>();
        }
    }
}
