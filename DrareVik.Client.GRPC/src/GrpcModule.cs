/*
 * Registers the gRPC client wrappers, the login service and the call interceptor with the Prism
 * container. The realtime wrapper and the login service are singletons and the other wrappers are
 * scoped. Interceptor is a plain registration, so each resolve yields a new
 * ClientLoggingInterceptor.
 */
using Grpc.Core.Interceptors;
using Microsoft.Extensions.DependencyInjection;
using Prism.Ioc;
using Prism.Modularity;
using DrareVik.Client.GRPC.Impl;

namespace DrareVik.Client.GRPC;

public class GrpcModule : IModule
{
    public void OnInitialized(IContainerProvider containerProvider)
    {
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterScoped<IUserGRPC, UserGRPC>();
        containerRegistry.RegisterScoped<ITermGRPC, TermGRPC>();
        containerRegistry.RegisterScoped<IRingGRPC, RingGRPC>();
        containerRegistry.RegisterScoped<IGroupGRPC, GroupGRPC>();
        containerRegistry.RegisterSingleton<IRealTimeGRPC, RealTimeGRPC>();
        containerRegistry.RegisterScoped<IMediaGRPC, MediaGRPC>();
        containerRegistry.RegisterScoped<ITaskGRPC, TaskGRPC>();
        containerRegistry.RegisterScoped<IFileTransferGrpc, FileTransferGrpc>();
        containerRegistry.RegisterScoped<ISysConfGRPC, SysConfGPRC>();
        // As a singleton, this is the one instance on whose LoginDelegate each wrapper subscribes
        // its CreateClient.
        containerRegistry.RegisterSingleton<ILoginInfoService, LoginInfoService>();
        containerRegistry.RegisterServices(AddServiceCollections);
        containerRegistry.Register<Interceptor, ClientLoggingInterceptor>();
    }

    private void AddServiceCollections(IServiceCollection services)
    {
    }
}
