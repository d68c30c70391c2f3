/*
 * Code-behind for a user control that does nothing beyond loading its XAML in the constructor.
 */
#pragma warning disable CS0436 // Type conflicts with imported type
using System.Windows.Controls;

namespace IPCasAPP.Views
{
    /// <summary>
    /// ExaminationModeConfigPage.xaml 的交互逻辑
    /// </summary>
    public partial class ExaminationModeConfigPage : UserControl
    {
        public ExaminationModeConfigPage()
        {
            InitializeComponent();
        }
    }
}
