/*
 * Sends every client call kind, unary and streaming, through SetContext before handing it on, so
 * each outgoing call carries a header set that was first passed to the login service's GetToken.
 * SetContext keeps any headers the caller already set, resolves the login service from the
 * container at call time, and blocks until GetToken finishes. The async unary override calls the
 * continuation itself; the other overrides pass the rebuilt context to the base implementation,
 * which continues the call.
 */
using Grpc.Core;
using Grpc.Core.Interceptors;
using Prism.Ioc;


namespace DrareVik.Client.GRPC;

public class ClientLoggingInterceptor : Interceptor
{
    private readonly IContainerProvider containerProvider;

    /// <summary>
    /// The container is held instead of the service, so the login service is looked up again on
    /// each call.
    /// </summary>
    public ClientLoggingInterceptor(IContainerProvider containerProvider)
    {
        this.containerProvider = containerProvider;
    }

    public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(TRequest request, ClientInterceptorContext<TRequest, TResponse> context, AsyncUnaryCallContinuation<TRequest, TResponse> continuation) where TRequest : class where TResponse : class
    {
        context = SetContext(context);
        return continuation(request, context);
    }

    public override TResponse BlockingUnaryCall<TRequest, TResponse>(TRequest request, ClientInterceptorContext<TRequest, TResponse> context, BlockingUnaryCallContinuation<TRequest, TResponse> continuation)
    {
        context = SetContext(context);
        return base.BlockingUnaryCall(request, context, continuation);
    }

    public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(ClientInterceptorContext<TRequest, TResponse> context, AsyncClientStreamingCallContinuation<TRequest, TResponse> continuation)
    {
        context = SetContext(context);
        return base.AsyncClientStreamingCall(context, continuation);
    }

    public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(ClientInterceptorContext<TRequest, TResponse> context, AsyncDuplexStreamingCallContinuation<TRequest, TResponse> continuation)
    {
        context = SetContext(context);
        return base.AsyncDuplexStreamingCall(context, continuation);
    }

    public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(TRequest request, ClientInterceptorContext<TRequest, TResponse> context, AsyncServerStreamingCallContinuation<TRequest, TResponse> continuation)
    {
        context = SetContext(context);
        return base.AsyncServerStreamingCall(request, context, continuation);
    }

    private ClientInterceptorContext<TRequest, TResponse> SetContext<TRequest, TResponse>(ClientInterceptorContext<TRequest, TResponse> context) where TRequest : class where TResponse : class
    {
        // Reusing the caller's Metadata object keeps headers set at the call site; a call without
        // headers gets a fresh, empty set.
        Metadata metadata = context.Options.Headers ?? new Metadata();
        ILoginInfoService loginInfoService = containerProvider.Resolve<ILoginInfoService>();
        // Waited for, so that a renewed token is in the headers before the call goes out; run off the
        // caller's context, so that waiting cannot block the renewal's own continuation.
        Task.Run(() => loginInfoService?.GetToken(metadata)).Wait();
        // CallOptions can only be changed through WithHeaders, which returns a new value, so a new
        // context is built that keeps the same method and host.
        return new ClientInterceptorContext<TRequest, TResponse>(context.Method, context.Host, context.Options.WithHeaders(metadata));
    }
}
