/*
 * Code-behind for the loopback capture page that only builds the visual tree declared in XAML.
 * Unlike the broadcast page, it assigns no DataContext, so its bindings use whatever context the
 * page inherits or is given.
 */
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DrareVik.Audio;
using System.Windows.Media.Media3D;
using Color = System.Windows.Media.Color;
using Timer = System.Threading.Timer;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NAudio.Wave;

namespace DrareVik.Client.Module.RealTime.Views
{
    /// <summary>
    /// Interaction logic for LoopbackCapturePage.xaml
    /// </summary>
    public partial class LoopbackCapturePage : UserControl
    {
        public LoopbackCapturePage()
        {
            InitializeComponent();

        }
    }
}
