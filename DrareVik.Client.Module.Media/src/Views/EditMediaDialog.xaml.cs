using System.Windows.Controls;

namespace DrareVik.Client.Module.Media.Views
{
    /// <summary>
    /// EditMediaDialog.xaml 的交互逻辑
    /// </summary>
    public partial class EditMediaDialog : UserControl
    {
        /// <summary>
        /// The name box and the confirm button bind to EditMediaDialogViewModel, which the dialog service sets.
        /// </summary>
        public EditMediaDialog() {
            InitializeComponent();
        }

    }
}
