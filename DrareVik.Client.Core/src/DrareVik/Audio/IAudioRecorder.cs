using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace DrareVik.Audio
{
    /// <summary>A running capture: its buffers in <see cref="WaveFormat"/>, their samples and their peak levels.</summary>
    public interface IAudioRecorder : IDisposable
    {
        WaveFormat WaveFormat { get; }

        event EventHandler<WaveInEventArgs> DataAvailable;

        event EventHandler<StoppedEventArgs> RecordingStopped;

        event EventHandler<StreamVolumeEventArgs> StreamVolume;

        event EventHandler<float[]> SampleDataAvailable;

        event EventHandler<WaveInEventArgs> PCMDataAvailable;
    }
}
