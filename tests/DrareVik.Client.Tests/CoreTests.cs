extern alias server;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using DrareVik.Audio;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Command;
using DrareVik.Protobuf;
using DrareVik.Server.Core.Utils;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using Prism.Ioc;
using Xunit;

namespace DrareVik.Client.Tests;

/// <summary>
/// The core's jobs that run without WPF and without a device. MemoryDataService, the tree nodes and the play and
/// remote play task nodes hold WPF values (Visibility, the dispatcher), so they cannot be built here; the live task
/// node can, short of the WPF dialog its Init asks.
/// </summary>
[Collection("Database")]   // ServiceLocator is process-wide: the classes that set it run one at a time
public class CoreTests
{
    [Fact]
    public void SavedPasswordsRoundTripAndOldPlainOnesAreRefused()
    {
        var saved = PasswordEncoder.AesEncrypt("p@ss 密码");
        Assert.NotEqual("p@ss 密码", saved);
        Assert.Equal("p@ss 密码", PasswordEncoder.AesDecrypt(saved));
        // a password remembered as plain text: decrypting fails, and the login screen keeps it as it is
        Assert.ThrowsAny<Exception>(() => PasswordEncoder.AesDecrypt("admin123"));
    }

    [Fact]
    public void AnIpAddressIsFourNumbersUnder256AndNothingMore()
    {
        Assert.True(ClientUtils.IsRightIP("192.168.1.20"));
        Assert.False(ClientUtils.IsRightIP("192.168.1.256"));
        Assert.False(ClientUtils.IsRightIP("192.168.1.20x"));       // a part that is not a number
    }

    [Fact]
    public async Task ReadsTheServersDiscoveryPacketAsTheLoginScreenDoes()
    {
        // The stand-in announces itself to its MulticastGroup; a machine with only loopback (CI) has no route for
        // multicast (joining and sending fail there), so this one is told to announce to 127.0.0.1.
        using var login = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var app = server::StubServer.Program.Build("--urls", "http://127.0.0.1:0", "--Server:MulticastGroup", "127.0.0.1",
            "--Server:ListenPort", ((IPEndPoint)login.Client.LocalEndPoint).Port.ToString());
        await app.StartAsync();
        int port = new Uri(app.Urls.First()).Port;
        var received = await login.ReceiveAsync(new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
        await app.StopAsync();
        byte[] packet = received.Buffer;
        Assert.True(CommandHandler.IsHPBCP(packet));
        Assert.Equal(3, CommandHandler.GetDataLen(packet));
        // the login window lists the sender's address with this port as a server found
        Assert.Equal((IPAddress.Loopback, port), (received.RemoteEndPoint.Address, CommandHandler.Convert2bitBack(CommandHandler.GetData(packet)[1..3])));

        Assert.False(CommandHandler.IsHPBCP("M-SEARCH * HTTP/1.1"u8.ToArray()));
        Assert.False(CommandHandler.IsHPBCP(packet[..9]));   // cut short of its data
    }

    [Fact]
    public void LoopbackBuffersAreTurnedIntoTheServersFormat()
    {
        // the sound output's own format: 48 kHz 32-bit float stereo; the server's: 16 kHz 16-bit mono
        var converter = new CaptureConverter(WaveFormat.CreateIeeeFloatWaveFormat(48000, 2), new WaveFormat(16000, 16, 1));
        var captured = new byte[4800 * 2 * 4];   // 100 ms of samples at half scale
        for (int i = 0; i < captured.Length; i += 4)
            BitConverter.TryWriteBytes(captured.AsSpan(i), 0.5f);

        int sent = 0;
        WaveInEventArgs last = null;
        for (int n = 0; n < 10; n++)
        {
            last = converter.Convert(new WaveInEventArgs(captured, captured.Length));
            sent += last.BytesRecorded;
        }
        Assert.Equal(new WaveFormat(16000, 16, 1), converter.WaveFormat);
        Assert.InRange(sent, 30000, 32000);   // one second of 16 kHz 16-bit mono, less what the resampler holds back
        Assert.InRange(BitConverter.ToInt16(last.Buffer, last.BytesRecorded - 2), 16000, 16500);
    }

    [Fact]
    public void LocalFileAudioIsHandedOutInTheSendFormatFromWhereItIsSet()
    {
        var path = Path.Combine(Path.GetTempPath(), $"core-{Guid.NewGuid():N}.wav");
        using (var writer = new WaveFileWriter(path, new WaveFormat(44100, 16, 2)))
            writer.Write(new byte[44100 * 4], 0, 44100 * 4);   // one second of silence
        try
        {
            // as PlayTaskNode streams a file that is not sent as MP3
            using var reader = new SwanAudioFileReader(path);
            var conversion = new MyWaveFormatConversionProvider(new WaveFormat(16000, 16, 1),
                new SampleToWaveProvider16(new SampleChannel(reader, true)));
            int handedOut = 0;
            conversion.OnAudioBufferReaded += (buffer, count) => handedOut += count;
            Assert.Equal(1.0, reader.TotalTime.TotalSeconds, 2);

            reader.CurrentTime = TimeSpan.FromSeconds(0.5);   // the progress slider
            var buffer = new byte[3200];
            while (conversion.Read(buffer, 0, buffer.Length) > 0) { }
            Assert.InRange(handedOut, 15000, 16000);          // the second half, at 16 kHz 16-bit mono
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public async Task CapturedBuffersGoToTheServerAsAudioPackagesOfTheLiveTask()
    {
        // a fresh client, whose audio stream is opened by the live task itself
        var container = ModulePrograms.Create(new AnsweringDialogs());
        var realTime = container.Resolve<IRealTimeGRPC>();

        // RecordTaskNode.Start as far as the device, with what its Init (a WPF dialog) fixes: one terminal, a priority, the format
        var recorder = new CapturedBuffers();
        var node = new RecordTaskNode { TargetType = TargetType.Term, AudioRecorder = recorder };
        void Set(string field, object value) => typeof(RecordTaskNode).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(node, value);
        void Call(string method) => typeof(RecordTaskNode).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(node, null);
        typeof(RecordTaskNode).GetProperty(nameof(RecordTaskNode.Id)).SetValue(node, realTime.GetNewTaskId());
        Set("targetIds", new List<int> { 101 });
        Set("priority", 3);
        Set("audioFomat", new WaveFormatInfo { SampleRate = 16000, BitDepth = 16, Channel = 1 });
        // the start command is written right after the stream is made, on the first stream of this client
        realTime.CreateAudioStream();
        Call("CreatePackage");
        Call("CreateSender");

        for (int i = 0; i < 2; i++)
        {
            await Task.Delay(100);   // a device hands out a buffer every 100 ms
            recorder.Capture(new byte[3200]);
        }
        bool Playing(server::StubServer.AudioTask t) => t.TaskId == node.Id && t.Playing && t.Bytes == 6400 && t.Priority == 3
            && (int)t.TargetType == (int)TargetType.Term && t.TargetIds.SequenceEqual(new[] { 101 });
        await ModulePrograms.Until(() => ServerHas(Playing));

        node.Stop();
        Assert.True(recorder.Disposed);
        await ModulePrograms.Until(() => !ServerHas(Playing));
        realTime.AudioStreamCts.Cancel();
    }

    private static bool ServerHas(Func<server::StubServer.AudioTask, bool> match)
    {
        lock (ServerFixture.Instance.State.Lock)
            return ServerFixture.Instance.State.AudioTasks.Any(match);
    }

    /// <summary>A capture device that hands out the buffers given to it.</summary>
    private class CapturedBuffers : IAudioRecorder
    {
        public bool Disposed;
        public WaveFormat WaveFormat { get; } = new WaveFormat(16000, 16, 1);
        public event EventHandler<WaveInEventArgs> DataAvailable;
        public event EventHandler<StoppedEventArgs> RecordingStopped { add { } remove { } }
        public event EventHandler<StreamVolumeEventArgs> StreamVolume { add { } remove { } }
        public event EventHandler<float[]> SampleDataAvailable { add { } remove { } }
        public event EventHandler<WaveInEventArgs> PCMDataAvailable { add { } remove { } }
        public void Capture(byte[] buffer) => DataAvailable?.Invoke(this, new WaveInEventArgs(buffer, buffer.Length));
        public void Dispose() => Disposed = true;
    }
}
