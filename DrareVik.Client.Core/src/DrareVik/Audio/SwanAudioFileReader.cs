using System.IO;
using NAudio.Wave;

namespace DrareVik.Audio
{
    /// <summary>
    /// Reads any audio file as NAudio's AudioFileReader does (decoded, as 32-bit float). For an MP3 file it also hands
    /// out, through <see cref="OnMp3FrameReaded"/>, the file's own MP3 frames up to the point decoded so far, so that
    /// they can be sent as they are.
    /// </summary>
    public class SwanAudioFileReader : WaveStream
    {
        private readonly AudioFileReader reader;
        private readonly Stream frames;
        private TimeSpan framesTime;

        public Action<byte[], int> OnMp3FrameReaded;

        public SwanAudioFileReader(string fileName)
        {
            reader = new AudioFileReader(fileName);
            if (!fileName.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
                return;
            frames = File.OpenRead(fileName);
            var first = Mp3Frame.LoadFromStream(frames);
            if (first != null)
                Mp3WaveFormat = new Mp3WaveFormat(first.SampleRate, first.ChannelMode == ChannelMode.Mono ? 1 : 2, first.FrameLength, first.BitRate);
            frames.Position = 0;
        }

        /// <summary>The format of the MP3 frames (null for other files).</summary>
        public Mp3WaveFormat Mp3WaveFormat { get; }

        public override WaveFormat WaveFormat => reader.WaveFormat;

        public override long Length => reader.Length;

        public override long Position
        {
            get => reader.Position;
            set
            {
                reader.Position = value;
                if (frames == null)
                    return;
                frames.Position = 0;
                framesTime = TimeSpan.Zero;
                while (framesTime < reader.CurrentTime && Mp3Frame.LoadFromStream(frames, false) is { } frame)
                    framesTime += Duration(frame);
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = reader.Read(buffer, offset, count);
            while (frames != null && framesTime < reader.CurrentTime && Mp3Frame.LoadFromStream(frames) is { } frame)
            {
                framesTime += Duration(frame);
                OnMp3FrameReaded?.Invoke(frame.RawData, frame.RawData.Length);
            }
            return read;
        }

        private static TimeSpan Duration(Mp3Frame frame) => TimeSpan.FromSeconds((double)frame.SampleCount / frame.SampleRate);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                reader.Dispose();
                frames?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
