/*
 * Code-behind for a page that takes its view model from the service locator and opens a
 * task-creation window modally.
 */
using DrareVik.Client.Core.Utils;
using System.Windows.Controls;

namespace DrareVik.Client.Module.TimeTask.Views
{
    /// <summary>
    /// RingPage.xaml 的交互逻辑
    /// </summary>
    public partial class RingPage : UserControl
    {
        public RingPage()
        {
            InitializeComponent();
            DataContext = ServiceLocator.GetService<ViewModels.RingPageViewModel>();
        }

        public bool GreateTask()
        {
            TaskCreate taskCreate = new();

            // ShowDialog blocks until the window closes; a false or null result both return false,
            // so only explicit confirmation counts.
            if (taskCreate.ShowDialog() != true)
                return false;
            else
                return true;
        }

        public bool EditTask()
        {
            return false;
        }
    }
}
