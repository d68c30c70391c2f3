using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DrareVik.Client.Module.RealTime.Views
{
    /// <summary>
    /// TextTaskPage.xaml 的交互逻辑
    /// </summary>
    public partial class TextTaskPage : UserControl
    {
        /// <summary>
        /// Holds no logic beyond loading its markup, which is an empty grid.
        /// </summary>
        public TextTaskPage()
        {
            InitializeComponent();
        }
    }
}
