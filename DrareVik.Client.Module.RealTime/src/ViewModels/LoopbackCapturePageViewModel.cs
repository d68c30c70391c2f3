/*
 * Holds an empty observable view model for the loopback capture page, with no state or commands.
 */
namespace DrareVik.Client.Module.RealTime.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using NAudio.Wave;
using DrareVik.Audio;
// 视图模型
public class LoopbackCapturePageViewModel : ObservableObject
{
    public LoopbackCapturePageViewModel()
    {
    }
}
