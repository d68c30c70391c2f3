using System.Windows.Controls;

namespace DrareVik.Client.Module.Media.Views
{
    /// <summary>
    /// EditMediaDialog.xaml 的交互逻辑
    /// </summary>
    public partial class EditMediaDialog : UserControl
    {
        /// <summary>
        /// This panel holds only the confirm button; it has no handler or binding.
        /// </summary>
        public EditMediaDialog() {
            InitializeComponent();
        }

    }
}
