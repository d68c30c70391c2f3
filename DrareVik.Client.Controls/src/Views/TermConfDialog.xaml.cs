/*
 * Code-behind that only loads the XAML layout of the term configuration control.
 */
using System.Windows;
using System.Windows.Controls;

namespace DrareVik.Client.Controls.Views
{
    /// <summary>
    /// TermConfDialog.xaml 的交互逻辑
    /// </summary>
    public partial class TermConfDialog : UserControl
    {
        public TermConfDialog()
        {
            InitializeComponent();
        }
    }
}
