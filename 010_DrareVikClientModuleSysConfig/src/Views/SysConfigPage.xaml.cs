using System.Windows.Controls;

namespace DrareVik.Client.Module.SysConfig.Views
{
    /// <summary>
    /// SysConfigPage.xaml 的交互逻辑
    /// </summary>
    public partial class SysConfigPage : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; this page's markup is an empty grid.
        /// </summary>
        public SysConfigPage()
        {
            InitializeComponent();
        }
    }
}
