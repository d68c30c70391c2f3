using System.Windows.Controls;

namespace DrareVik.Client.Module.Media.Views
{
    public partial class ProgramPage : UserControl
    {
        /// <summary>
        /// No logic beyond loading the markup.
        /// </summary>
        public ProgramPage()
        {
            InitializeComponent();
        }
    }
}
