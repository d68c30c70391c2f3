using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DrareVik.Audio;
using System.Windows.Media.Media3D;
using Color = System.Windows.Media.Color;
using Timer = System.Threading.Timer;
using DrareVik.Client.Core.BaseTypes;
using CommunityToolkit.Mvvm.ComponentModel;
using DrareVik.Client.Controls;
using NAudio.Wave;
using System.Windows.Resources;
using DrareVik.Client.Core.Modules.WasapiCore;
using System.Windows.Threading;
using DrareVik.Client.Core.Models.Task;
using System.Drawing;
using DrareVik.Client.Core.Services.Common;
using DrareVik.Client.Core.Models.Task.BroadCast;
using CommunityToolkit.Mvvm.Input;
using Prism.Ioc;
using DrareVik.Client.Module.RealTime.ViewModels;
using Swan.Components;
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
        /// the XAML and filled from elsewhere.
        /// </summary>
        public BroadCastPage()
        {
            // Must run first, since the named elements ToolBar and _recordFiles are null until the
            // XAML is loaded.
            InitializeComponent();
        }
    }
}
