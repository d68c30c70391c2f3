extern alias server;
using DrareVik.Client.GRPC;
using Prism.Ioc;

namespace DrareVik.Client.Tests;

/// <summary>
/// The stand-in server (stubs/Server), started once per test run in the test process on a free 127.0.0.1 port,
/// with BaseGRPC pointed at it. <see cref="Container"/> holds GrpcModule's registrations, logged in as the
/// sub-admin of the server's appsettings.json. Use: <c>ServerFixture.Instance.Container.Resolve&lt;IUserGRPC&gt;()</c>.
/// The server's state is shared by all tests: give what you create unique names. A test that logs in as someone
/// else, or needs its own real-time streams, takes <c>ServerFixture.Instance.NewContainer()</c>.
/// </summary>
public sealed class ServerFixture
{
    public const string SubAdmin = "system", SubAdminPassword = "system123";
    public const string SuperAdmin = "admin", SuperAdminPassword = "admin123";
    public const string User = "user", UserPassword = "user123";

    private static readonly Lazy<ServerFixture> instance = new(() => new ServerFixture());

    public static ServerFixture Instance => instance.Value;

    public int Port { get; }

    /// <summary>The server's in-memory state, to check what a call stored.</summary>
    public server::StubServer.ServerState State { get; }

    /// <summary>GrpcModule's registrations, logged in as the sub-admin.</summary>
    public Container Container { get; }

    private ServerFixture()
    {
        // its announcement goes to this machine, not to the multicast group of its settings
        var app = server::StubServer.Program.Build("--urls", "http://127.0.0.1:0", "--Server:MulticastGroup", "127.0.0.1");
        app.StartAsync().GetAwaiter().GetResult();
        Port = new Uri(app.Urls.First()).Port;
        State = (server::StubServer.ServerState)app.Services.GetService(typeof(server::StubServer.ServerState));
        Container = NewContainer();
        if (!Container.Resolve<ILoginInfoService>().Login(SubAdmin, SubAdminPassword).GetAwaiter().GetResult())
            throw new InvalidOperationException("The sub-admin could not log in to the stand-in server.");
        // Made now, so that their channels lead to the stand-in whatever BaseGRPC says later.
        foreach (var type in new[] { typeof(IUserGRPC), typeof(ITermGRPC), typeof(IGroupGRPC), typeof(IRingGRPC), typeof(IRealTimeGRPC),
                     typeof(IMediaGRPC), typeof(ITaskGRPC), typeof(IFileTransferGrpc), typeof(ISysConfGRPC) })
            Container.Resolve(type);
    }

    /// <summary>The name with a random suffix, for what a test creates on the shared server.</summary>
    public static string Unique(string name) => name + "-" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>A new container with GrpcModule's registrations, not logged in (BaseGRPC pointed at the stand-in again).</summary>
    public Container NewContainer()
    {
        BaseGRPC.SetIP("127.0.0.1");
        BaseGRPC.SetPort(Port.ToString());
        var container = new Container();
        new GrpcModule().RegisterTypes(container);
        return container;
    }
}
