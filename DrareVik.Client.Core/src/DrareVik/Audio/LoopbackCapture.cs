/*
 * Captures whatever the default output device is playing through WASAPI loopback and republishes
 * it in a caller-chosen format. Recording starts in the constructor. Each captured buffer goes
 * through CaptureConverter, is raised unchanged on DataAvailable and PCMDataAvailable, then is
 * decoded as 16-bit samples for SampleDataAvailable. Per-channel peaks from those samples build up
 * in maxSamples across buffers and are reported on StreamVolume about ten times a second, through
 * one reused args object.
 */
using NAudio.Wave.SampleProviders;
using NAudio.Wave;
using System;
using NAudio.CoreAudioApi;

namespace DrareVik.Audio
{
    /// <summary>
    /// Audio Loopback Capture
    /// </summary>
    public class LoopbackCapture : IAudioRecorder
    {
        private float[] maxSamples;
        private int sampleCount;
        /// <summary>
        /// Wraps the maxSamples array itself, so StreamVolume handlers see the live array, which is
        /// zeroed right after each notification.
        /// </summary>
        private StreamVolumeEventArgs args;
        private WasapiLoopbackCapture capture;
        private CaptureConverter converter;

        private int channels => WaveFormat.Channels;
        /// <summary>
        /// Counted in frames, not samples: at 48000 Hz this is 4800 frames, one notification per
        /// 0.1 s whatever the channel count.
        /// </summary>
        private int SamplesPerNotification => WaveFormat.SampleRate / 10;

        /// <summary>
        /// volume 
        /// </summary>
        public void StreamVolumeData()
        {
            // Holds one running peak per channel of the converted format, indexed by position
            // within each interleaved frame.
            maxSamples = new float[channels];
            args = new StreamVolumeEventArgs
            {
                MaxSampleValues = maxSamples,
            };
        }

        /// <summary>
        /// ctor. Loopback capture takes the sound output's own mix format (mostly 32-bit float) and cannot be given
        /// another, so each captured buffer is converted to the wanted format before it is handed out.
        /// </summary>
        public LoopbackCapture(WaveFormat waveFormat)
        {
            capture = new WasapiLoopbackCapture();
            converter = new CaptureConverter(capture.WaveFormat, waveFormat);
            capture.DataAvailable += OnAudioCaptured;

            try
            {
                capture.StartRecording();
            }
            catch
            {
                // Stops and releases the capture device before rethrowing, so a failed start
                // leaves no open capture behind.
                Dispose();

                throw;
            }

            StreamVolumeData();
        }

        /// <summary>
        /// WaveFormat
        /// </summary>
        public WaveFormat WaveFormat => converter.WaveFormat;

        /// <summary>
        /// Data Available Event
        /// </summary>
        public event EventHandler<WaveInEventArgs> DataAvailable;

        /// <summary>
        /// Recording Stopped Event
        /// </summary>
        public event EventHandler<StoppedEventArgs> RecordingStopped
        {
            add { capture.RecordingStopped += value; }
            remove { capture.RecordingStopped -= value; }
        }

        /// <summary>
        /// Stream Volume Event
        /// </summary>
        public event EventHandler<StreamVolumeEventArgs> StreamVolume;

        /// <summary>
        /// Sample Data Available Event
        /// </summary>
        public event EventHandler<float[]> SampleDataAvailable;

        /// <summary>
        /// PCM Data Available Event
        /// </summary>
        public event EventHandler<WaveInEventArgs> PCMDataAvailable;

        private void OnAudioCaptured(object sender, WaveInEventArgs captureArgs)
        {
            var e = converter.Convert(captureArgs);
            DataAvailable?.Invoke(sender, e);
            byte[] buffer = e.Buffer;

            PCMDataAvailable?.Invoke(sender, e);

            var sourceBufferCount = e.BytesRecorded;
            float[] sampleBuffer = ToSample(buffer, sourceBufferCount);

            WaveFormCalculator(sampleBuffer, 0, sampleBuffer.Length);
            SampleDataAvailable?.Invoke(sender, sampleBuffer);
        }

        private float[] ToSample(byte[] sourceBuffer, int sourceBufferCount)
        {
            // Each pair of bytes becomes one sample, so 100 recorded bytes give 50 floats; the
            // whole buffer is read as 16-bit data.
            var bufferCount = sourceBufferCount / 2;
            var sampleBuffer = new float[bufferCount];
            var sampleBufferCount = 0;

            for (var i = 0; i < sourceBufferCount; i += 2)
            {
                // Scales the signed 16-bit value into [-1, 1): -16384 gives -0.5 and 32767 gives
                // about 0.99997.
                sampleBuffer[sampleBufferCount++] = BitConverter.ToInt16(sourceBuffer, i) / 32768f;
            }

            return sampleBuffer;
        }

        private void WaveFormCalculator(float[] buffer, int offset, int samplesRead)
        {
            // Peaks are gathered only while a StreamVolume handler is attached, so sampleCount
            // stays still otherwise.
            if (StreamVolume != null)
            {
                // Steps one interleaved frame at a time; sampleCount carries over between calls,
                // so one notification window can span several captured buffers.
                for (var n = 0; n < samplesRead; n += channels)
                {
                    for (var i = 0; i < channels; i++)
                    {
                        var sampleValue = Math.Abs(buffer[offset + n + i]);
                        maxSamples[i] = Math.Max(maxSamples[i], sampleValue);
                    }

                    sampleCount++;
                    if (sampleCount < SamplesPerNotification) continue;

                    StreamVolume?.Invoke(this, args);
                    sampleCount = 0;
                    Array.Clear(maxSamples, 0, channels);
                }
            }
        }

        public void Dispose()
        {
            // Stops recording before disposing, so no DataAvailable callback runs on a released
            // capture.
            capture.StopRecording();
            capture.Dispose();
        }
    }
}
