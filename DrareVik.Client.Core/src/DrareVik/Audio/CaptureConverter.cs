using NAudio.Wave;

namespace DrareVik.Audio
{
    /// <summary>Turns captured buffers in the device's format into buffers in the wanted format.</summary>
    public class CaptureConverter
    {
        private readonly BufferedWaveProvider captured;
        private readonly MyWaveFormatConversionProvider converter;

        public CaptureConverter(WaveFormat captureFormat, WaveFormat waveFormat)
        {
            captured = new BufferedWaveProvider(captureFormat) { ReadFully = false, DiscardOnBufferOverflow = true };
            converter = new MyWaveFormatConversionProvider(waveFormat, captured);
        }

        public WaveFormat WaveFormat => converter.WaveFormat;

        /// <summary>A captured buffer in the wanted format: all the conversion gives once the buffer is added.</summary>
        public WaveInEventArgs Convert(WaveInEventArgs e)
        {
            captured.AddSamples(e.Buffer, 0, e.BytesRecorded);
            var buffer = new byte[(e.BytesRecorded * (long)WaveFormat.AverageBytesPerSecond / captured.WaveFormat.AverageBytesPerSecond
                / WaveFormat.BlockAlign + 64) * WaveFormat.BlockAlign];
            int count = 0, read;
            while (count < buffer.Length && (read = converter.Read(buffer, count, buffer.Length - count)) > 0)
                count += read;
            return new WaveInEventArgs(buffer, count);
        }
    }
}
