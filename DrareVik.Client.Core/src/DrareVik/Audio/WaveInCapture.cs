/*
 * Captures microphone audio through NAudio's WaveInEvent, starting recording as soon as an
 * instance is constructed. Each captured buffer is republished in three forms: the raw WaveIn
 * events passed straight through, the original byte buffer through PCMDataAvailable, and
 * normalized float samples through SampleDataAvailable. Every buffer also feeds a per-channel peak
 * tracker that raises StreamVolume about ten times per second of audio. The float conversion reads
 * the bytes as 16-bit samples, so the format passed to the constructor is expected to be 16-bit
 * PCM. Dispose unhooks the capture handler, then stops and releases the device.
 */
using System;
using NAudio.CoreAudioApi;
using NAudio.Utils;
using NAudio.Wave.SampleProviders;
using NAudio.Wave;

namespace DrareVik.Audio
{
    public class WaveInCapture : IAudioRecorder, IDisposable
    {


        public IWaveIn WaveIn { get; }

        //录制
        public event EventHandler<WaveInEventArgs> DataAvailable
        {
            // Subscriptions go straight to the underlying device, so these handlers get NAudio's
            // own buffers and do not pass through OnAudioCaptured.
            add { WaveIn.DataAvailable += value; }
            remove { WaveIn.DataAvailable -= value; }
        }

        public event EventHandler<StoppedEventArgs> RecordingStopped
        {
            add { WaveIn.RecordingStopped += value; }
            remove { WaveIn.RecordingStopped -= value; }
        }
        public WaveFormat WaveFormat => WaveIn.WaveFormat;
        /// <summary>
        /// Raised once per captured buffer with a new array of samples from -1 up to just under 1,
        /// interleaved by channel as recorded.
        /// </summary>
        public event EventHandler<float[]> SampleDataAvailable;


        private int channels => WaveFormat.Channels;
        //声音波动
        public event EventHandler<StreamVolumeEventArgs> StreamVolume;
        //兼容原来的byte[]事件
        public event EventHandler<WaveInEventArgs> PCMDataAvailable;

        /// <summary>
        /// Counted in frames, not single samples: at 44100 Hz this is 4410 frames, so there is one
        /// notification per tenth of a second of audio whatever the channel count.
        /// </summary>
        private int SamplesPerNotification => WaveFormat.SampleRate / 10;//数据回调在1s内执行10次
        /// <summary>
        /// Running per-channel peaks, indexed by channel. The same array is handed out inside args
        /// and cleared right after each StreamVolume call, so handlers must read or copy the values
        /// during the event.
        /// </summary>
        private float[] maxSamples;
        private int sampleCount;
        private StreamVolumeEventArgs args;

        /// <summary>
        /// 声音波动数据
        /// </summary>
        public void StreamVolumeData()
        {
            maxSamples = new float[channels];
            args = new StreamVolumeEventArgs() { MaxSampleValues = maxSamples };
        }
        private short SHRT_MAX = 32512;
        private short SHRT_MIN = -32512;
        /// <summary>
        /// Recording starts here, so the device must be available at construction. If
        /// StartRecording throws, the device is released and the exception is rethrown, so no
        /// capture is left running.
        /// </summary>
        public WaveInCapture(WaveFormat waveFormat)
        {

            WaveIn = new NAudio.Wave.WaveInEvent();
            WaveIn.WaveFormat = waveFormat;
            WaveIn.DataAvailable += OnAudioCaptured;

            try
            {
                WaveIn.StartRecording();
            }
            catch
            {
                Dispose();
                throw;
            }
            StreamVolumeData();
        }

        private void ChannelCopy(ref byte[] buffer)
        {
            if (channels == 2)//16 Bit
            {
                for (int i = 0; i < buffer.Length; i += 4)
                {
                    buffer[i + 2] = buffer[i];
                    buffer[i + 3] = buffer[i + 1];
                }
            }

            if (channels == 1)//16 Bit
            {
                var newBuffer = new byte[buffer.Length * 2];
                for (int i = 0; i < buffer.Length; i += 2)
                {
                    newBuffer[i * 2 + 0] = buffer[i + 0];
                    newBuffer[i * 2 + 2] = buffer[i + 0];
                    newBuffer[i * 2 + 1] = buffer[i + 1];
                    newBuffer[i * 2 + 3] = buffer[i + 1];
                }
                buffer = newBuffer;
            }
        }
        private void OnAudioCaptured(object sender, WaveInEventArgs e)
        {


            var buffer = e.Buffer;
            // Subscribers get the device's own args, whose buffer can be longer than
            // BytesRecorded; only the first BytesRecorded bytes are valid.
            PCMDataAvailable?.Invoke(sender, e);


            int bytesRecorded = e.BytesRecorded;
            float[]? samples = ToSample(buffer, bytesRecorded);
            // Stereo example: 100 ms at 44100 Hz is 17640 bytes, giving 8820 samples, or 4410
            // frames, which is exactly one StreamVolume notification.
            WaveFormCalculator(samples, 0, samples.Length);
            SampleDataAvailable?.Invoke(sender, samples);
        }

        private float[] ToSample(byte[] sourceBuffer, int sourceBufferCount)
        {
            // Only the recorded byte count is converted, at two bytes per sample.
            int sampleCount = sourceBufferCount / 2;
            float[]? sampleBuffer = new float[sampleCount];
            int index = 0;
            for (int i = 0; i < sourceBufferCount; i += 2)
            {
                // The signed 16-bit value is scaled by 1/32768, so -32768 becomes -1.0 and 32767
                // becomes about 0.99997.
                sampleBuffer[index++] = BitConverter.ToInt16(sourceBuffer, i) / 32768f;
            }
            return sampleBuffer;
        }
        /// <summary>
        /// 计算采样声音波动值
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="samplesRead"></param>
        private void WaveFormCalculator(float[] buffer, int offset, int samplesRead)
        {
            // With no StreamVolume subscribers, peaks are not tracked and the frame counter does
            // not advance.
            if (StreamVolume != null)
            {

                // n steps over whole frames, and i picks each channel's interleaved sample within
                // the frame.
                for (int n = 0; n < samplesRead; n += channels)
                {
                    for (int i = 0; i < channels; i++)
                    {
                        float sampleValue = Math.Abs(buffer[offset + n + i]);
                        maxSamples[i] = Math.Max(maxSamples[i], sampleValue);
                    }

                    sampleCount++;
                    // The counter carries over between buffers, so a notification can fall in the
                    // middle of a buffer and its peaks can span buffer boundaries.
                    if (sampleCount >= SamplesPerNotification)
                    {


                        StreamVolume?.Invoke(this, args);
                        sampleCount = 0;
                        Array.Clear(maxSamples, 0, channels);
                    }
                }
            }
        }

        /// <summary>
        /// Exceptions from stopping or disposing are swallowed, so a call from the constructor's
        /// failure path does not replace the exception being rethrown there.
        /// </summary>
        public void Dispose()
        {
            try
            {
                WaveIn.DataAvailable -= OnAudioCaptured;
                WaveIn?.StopRecording();
                WaveIn?.Dispose();
            }
            catch
            {

            }
        }

        private short getShort(byte[] src, int start)
        {
            return (short)(src[start] & 0xFF | (src[start + 1] << 8) & 0xFF00);
        }
        /// <summary>
        /// 音量增幅
        /// </summary>
        /// <param name="src">要增幅的pcm数据</param>
        /// <param name="nLen"></param>
        /// <param name="dest">保存pcm数据</param>
        /// <param name="nBitsPerSample">采样位数</param>
        /// <param name="multiple">增幅倍数</param>
        private void amplifyPCMData(byte[] src, int nLen, byte[] dest, int nBitsPerSample, float multiple)
        {
            int i = 0;
            if (16 == nBitsPerSample)
            {
                while (i < nLen)
                {
                    short wData = getShort(src, i);
                    wData = (short)(wData * multiple);
                    if (wData < SHRT_MIN)
                    {
                        wData = SHRT_MIN;
                    }
                    else if (wData > SHRT_MAX)
                    {
                        wData = SHRT_MAX;
                    }
                    dest[i] = (byte)(wData & 0xFF);
                    dest[i + 1] = (byte)((wData >> 8) & 0xFF);
                    i += 2;
                }
            }
        }
    }
}
