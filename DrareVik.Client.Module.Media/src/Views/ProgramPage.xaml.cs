using DrareVik.Client.Core.Utils;
using DrareVik.Client.Module.Media.ViewModels;
using System.Windows.Controls;

namespace DrareVik.Client.Module.Media.Views
{
    public partial class ProgramPage : UserControl
    {
        /// <summary>
        /// No logic beyond loading the markup and its view model.
        /// </summary>
        public ProgramPage()
        {
            InitializeComponent();
            DataContext = ServiceLocator.GetService<ProgramPageViewModel>();
        }
    }
}
