using Grpc.Net.Client;

namespace DrareVik.Client.GRPC;

/// <summary>
/// Server address is static and shared by every client; call SetIP and SetPort before
/// CreateChannel.
/// </summary>
public abstract class BaseGRPC
{
    public static string _ip;

    public static string _port;

    public static void SetPort(string port)
    {
        _port = port;
    }

    public static void SetIP(string ip)
    {
        _ip = ip;
    }

    protected string ServerIP => "http://" + _ip + ":" + _port;

    protected GrpcChannel CreateChannel()
    {
        return GrpcChannel.ForAddress(ServerIP);
    }
}
