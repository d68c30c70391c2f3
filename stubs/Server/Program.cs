// Stands in for the system's server, which commands the terminals over the network and is not rebuilt.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:50051 (HTTP/2 without TLS, set in appsettings.json).
// The tests start it in the test process through Build.
using System.Net;
using System.Net.Sockets;
using Grpc.Core;
using Grpc.Core.Interceptors;
using StubServer.Services;

namespace StubServer;

public static class Program
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>Builds the server with command-line arguments such as "--urls", "http://127.0.0.1:50051".</summary>
    public static WebApplication Build(params string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Services.AddSingleton<ServerState>();
        builder.Services.AddGrpc(options =>
        {
            options.Interceptors.Add<TokenInterceptor>();
            // Firmware images come in one message.
            options.MaxReceiveMessageSize = 64 * 1024 * 1024;
        });
        var app = builder.Build();
        app.MapGrpcService<UserService>();
        app.MapGrpcService<GroupService>();
        app.MapGrpcService<TermService>();
        app.MapGrpcService<MediaService>();
        app.MapGrpcService<FileTransferService>();
        app.MapGrpcService<RealTimeService>();
        app.MapGrpcService<RingService>();
        app.MapGrpcService<BaseConfService>();
        app.MapGrpcService<TaskService>();
        app.Lifetime.ApplicationStarted.Register(() => Announce(app));
        return app;
    }

    /// <summary>Every 3 s, tells the login windows where the server is, as CommandHandler (DrareVik.Client.Core) reads it: "HPBCP", command 1,
    /// data length 3, a flag byte and the gRPC port, big-endian; sent to Server:MulticastGroup at Server:ListenPort (the
    /// values of IPCasAPP's App.config). A send that fails (no network) is tried again at the next beat; one after the stop is dropped.</summary>
    private static void Announce(WebApplication app)
    {
        var settings = app.Configuration.GetSection("Server");
        var target = new IPEndPoint(IPAddress.Parse(settings["MulticastGroup"]), settings.GetValue<int>("ListenPort"));
        int port = new Uri(app.Urls.First()).Port;
        byte[] packet = [.. "HPBCP"u8, 1, 0, 3, 1, (byte)(port >> 8), (byte)port];
        var udp = new UdpClient();
        var timer = new Timer(_ => { try { udp.Send(packet, target); } catch (Exception e) when (e is SocketException or ObjectDisposedException) { } }, null, 0, 3000);
        app.Lifetime.ApplicationStopping.Register(() => { timer.Dispose(); udp.Dispose(); });
    }
}

/// <summary>Every call but Login needs the bearer token of a log-in that has not expired.</summary>
public class TokenInterceptor(ServerState state) : Interceptor
{
    private void Check(ServerCallContext context)
    {
        if (context.Method != "/drarevik.UserRpc/Login" && state.Caller(context) == null)
            throw new RpcException(new Status(StatusCode.Unauthenticated, "No valid token."));
    }

    public override Task<TResponse> UnaryServerHandler<TRequest, TResponse>(TRequest request, ServerCallContext context, UnaryServerMethod<TRequest, TResponse> continuation)
    {
        Check(context);
        return continuation(request, context);
    }

    public override Task ServerStreamingServerHandler<TRequest, TResponse>(TRequest request, IServerStreamWriter<TResponse> responseStream, ServerCallContext context, ServerStreamingServerMethod<TRequest, TResponse> continuation)
    {
        Check(context);
        return continuation(request, responseStream, context);
    }

    public override Task DuplexStreamingServerHandler<TRequest, TResponse>(IAsyncStreamReader<TRequest> requestStream, IServerStreamWriter<TResponse> responseStream, ServerCallContext context, DuplexStreamingServerMethod<TRequest, TResponse> continuation)
    {
        Check(context);
        return continuation(requestStream, responseStream, context);
    }
}
