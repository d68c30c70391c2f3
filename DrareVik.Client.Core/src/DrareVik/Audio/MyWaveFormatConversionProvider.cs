using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace DrareVik.Audio
{
    /// <summary>
    /// Gives the audio of a source in the target format (sample rate, mono or stereo, 16 or 24 bits), and hands each
    /// block read on to <see cref="OnAudioBufferReaded"/>.
    /// </summary>
    public class MyWaveFormatConversionProvider : IWaveProvider
    {
        private readonly IWaveProvider output;

        public Action<byte[], int> OnAudioBufferReaded;

        public MyWaveFormatConversionProvider(WaveFormat targetFormat, IWaveProvider source)
        {
            var samples = source.ToSampleProvider();
            if (samples.WaveFormat.Channels == 2 && targetFormat.Channels == 1)
                samples = samples.ToMono();
            else if (samples.WaveFormat.Channels == 1 && targetFormat.Channels == 2)
                samples = samples.ToStereo();
            if (samples.WaveFormat.SampleRate != targetFormat.SampleRate)
                samples = new WdlResamplingSampleProvider(samples, targetFormat.SampleRate);
            output = targetFormat.BitsPerSample == 24 ? new SampleToWaveProvider24(samples) : samples.ToWaveProvider16();
        }

        public WaveFormat WaveFormat => output.WaveFormat;

        public int Read(byte[] buffer, int offset, int count)
        {
            int read = output.Read(buffer, offset, count);
            if (read > 0)
                OnAudioBufferReaded?.Invoke(offset == 0 ? buffer : buffer[offset..(offset + read)], read);
            return read;
        }
    }
}
