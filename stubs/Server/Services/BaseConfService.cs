// Stands in for the system's server (not rebuilt): the system settings it keeps.
using DrareVik.Protobuf;
using Grpc.Core;

namespace StubServer.Services;

public class BaseConfService(ServerState state) : BaseConfRpc.BaseConfRpcBase
{
    /// <summary>"get": the setting named Parameter, or all when Parameter is unset; "update": saves the values of
    /// known settings (fails when one is unknown).</summary>
    public override Task<SysConfigReply> SysConfigControl(SysConfigRequest request, ServerCallContext context)
    {
        var reply = new SysConfigReply();
        lock (state.Lock)
        {
            if (request.Request == "get")
            {
                reply.SysConfig.AddRange(state.SysConfigs.Where(c => request.Parameter == null || c.Name == request.Parameter).Select(c => c.Clone()));
                reply.IsSuccess = true;
            }
            else if (request.Request == "update")
            {
                reply.IsSuccess = request.SysConfig.All(given => state.SysConfigs.Any(c => c.Name == given.Name));
                if (reply.IsSuccess)
                    foreach (var given in request.SysConfig)
                        state.SysConfigs.First(c => c.Name == given.Name).Value = given.Value;
            }
        }
        return Task.FromResult(reply);
    }

    /// <summary>Saves the media folder setting; an empty path is refused.</summary>
    public override Task<SuccessReply> SaveMediaPath(SysConfig request, ServerCallContext context)
    {
        lock (state.Lock)
        {
            var config = state.SysConfigs.FirstOrDefault(c => c.Name == request.Name);
            if (config == null || string.IsNullOrWhiteSpace(request.Value))
                return Task.FromResult(new SuccessReply());
            config.Value = request.Value;
            return Task.FromResult(new SuccessReply { IsSuccess = true });
        }
    }
}
