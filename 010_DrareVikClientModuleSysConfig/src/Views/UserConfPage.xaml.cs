using System.Windows.Controls;

namespace DrareVik.Client.Module.SysConfig.Views
{
    /// <summary>
    /// UserConfPage.xaml 的交互逻辑
    /// </summary>
    public partial class UserConfPage : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; user and terminal lists come from bindings.
        /// </summary>
        public UserConfPage()
        {
            InitializeComponent();
        }

    }
}
