using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DrareVik.Audio;
using System.Windows.Media.Media3D;
using Color = System.Windows.Media.Color;
using Timer = System.Threading.Timer;
using CommunityToolkit.Mvvm.ComponentModel;
using DrareVik.Client.Controls;
using NAudio.Wave;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Drawing;
using CommunityToolkit.Mvvm.Input;
using Prism.Ioc;
using DrareVik.Client.Module.RealTime.ViewModels;
using DrareVik.Client.Core.Utils;
using NAudio.CoreAudioApi;

namespace DrareVik.Client.Module.RealTime.Views
{
    /// <summary>
    /// Interaction logic for BroadCastPage.xaml
    /// </summary>
    public partial class BroadCastPage : UserControl
    {
        /// <summary>
        /// Code-behind holds no logic; the toolbar grid and the recorded-files list are declared in
        /// the XAML and bound to the page's view model.
        /// </summary>
        public BroadCastPage()
        {
            // Must run first, since the named elements ToolBar and _recordFiles are null until the
            // XAML is loaded.
            InitializeComponent();
            DataContext = ServiceLocator.GetService<BroadCastPageViewModel>();
        }
    }
}
