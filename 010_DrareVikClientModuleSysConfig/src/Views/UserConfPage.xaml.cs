using System.Windows.Controls;

namespace DrareVik.Client.Module.SysConfig.Views
{
    /// <summary>
    /// UserConfPage.xaml 的交互逻辑
    /// </summary>
    public partial class UserConfPage : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML and passes a new selection to the view model; user and terminal lists
        /// come from bindings.
        /// </summary>
        public UserConfPage()
        {
            InitializeComponent();
        }

        private void UserListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as ViewModels.UserConfPageViewModel)?.SelectedChangedCommand.Execute(null);
        }

    }
}
