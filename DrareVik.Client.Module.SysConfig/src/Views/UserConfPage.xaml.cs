using DrareVik.Client.Core.Utils;
using System.Windows.Controls;

namespace DrareVik.Client.Module.SysConfig.Views
{
    /// <summary>
    /// UserConfPage.xaml 的交互逻辑
    /// </summary>
    public partial class UserConfPage : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML and its view model, and passes a new selection to it; user and terminal lists
        /// come from bindings.
        /// </summary>
        public UserConfPage()
        {
            InitializeComponent();
            DataContext = ServiceLocator.GetService<ViewModels.UserConfPageViewModel>();
        }

        private void UserListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as ViewModels.UserConfPageViewModel)?.SelectedChangedCommand.Execute(null);
        }

    }
}
