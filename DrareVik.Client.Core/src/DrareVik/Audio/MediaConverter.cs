using System.IO;
using System.Speech.Synthesis;
using NAudio.MediaFoundation;
using NAudio.Wave;

namespace DrareVik.Audio
{
    /// <summary>Makes MP3 files (through Windows Media Foundation; Windows only), from audio or from text read aloud.</summary>
    public static class MediaConverter
    {
        /// <summary>Encodes the audio as MP3, at 44.1 kHz 16-bit (rates the MP3 encoder takes), keeping mono or stereo.</summary>
        public static void MediaToMp3(IWaveProvider reader, string mp3Path)
        {
            MediaFoundationApi.Startup();
            var pcm = new MediaFoundationResampler(reader, new WaveFormat(44100, 16, reader.WaveFormat.Channels == 1 ? 1 : 2));
            MediaFoundationEncoder.EncodeToMp3(pcm, mp3Path);
        }

        /// <summary>Reads the text file aloud with the system voice into an MP3 file.</summary>
        public static void TextToMp3(string txtPath, string mp3Path)
        {
            var wavPath = mp3Path + ".wav";
            using (var synthesizer = new SpeechSynthesizer())
            {
                synthesizer.SetOutputToWaveFile(wavPath);
                synthesizer.Speak(File.ReadAllText(txtPath));
            }
            using (var wave = new WaveFileReader(wavPath))
                MediaToMp3(wave, mp3Path);
            File.Delete(wavPath);
        }
    }
}
