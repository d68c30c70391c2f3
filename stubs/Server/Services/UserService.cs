// Stands in for the system's server (not rebuilt): log-in and user administration, from the users in memory.
using DrareVik.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace StubServer.Services;

public class UserService(ServerState state) : UserRpc.UserRpcBase
{
    /// <summary>Checks the password and issues a token; the reply carries the user with its real password, which the client logs in with again when the token expires.</summary>
    public override Task<LoginReply> Login(LoginRequest request, ServerCallContext context)
    {
        lock (state.Lock)
        {
            var user = state.Users.FirstOrDefault(u => u.Account == request.UserName && u.Password == request.Password);
            if (user == null)
                return Task.FromResult(new LoginReply());
            string token = Guid.NewGuid().ToString("N");
            var expiration = DateTime.UtcNow + state.TokenLifetime;
            state.Tokens[token] = (user.Id, expiration);
            return Task.FromResult(new LoginReply
            {
                IsSuccess = true,
                Token = token,
                Expiration = Timestamp.FromDateTime(expiration),
                User = state.UserView(user),
                IsTestMode = state.IsTestMode
            });
        }
    }

    public override Task<AllUserReply> AllUser(GetRequest request, ServerCallContext context)
    {
        var reply = new AllUserReply();
        lock (state.Lock)
            reply.Users.AddRange(state.Users.Select(state.UserView));
        return Task.FromResult(reply);
    }

    /// <summary>Refuses a password shorter than 6 characters, as the new-user dialog's message says.</summary>
    public override Task<AddUserReply> AddUser(AddUserRequest request, ServerCallContext context)
    {
        var given = request.User ?? new UserProp();
        lock (state.Lock)
        {
            var error = string.IsNullOrEmpty(given.Account) || state.Users.Any(u => u.Account == given.Account) ? AddUserReply.Types.UserError.AccountExist
                : given.Password.Length < 6 ? AddUserReply.Types.UserError.PasswordError
                : state.Users.Count >= state.MaxUsers ? AddUserReply.Types.UserError.CountMax
                : AddUserReply.Types.UserError.None;
            if (error != AddUserReply.Types.UserError.None)
                return Task.FromResult(new AddUserReply { Error = error });
            var user = new UserProp { Id = state.NextId(), Account = given.Account, Password = given.Password, Name = given.Name, UserType = given.UserType };
            user.Terms.AddRange(given.Terms);
            state.Users.Add(user);
            return Task.FromResult(new AddUserReply { IsSuccess = true });
        }
    }

    /// <summary>Needs an administrator's name and password.</summary>
    public override Task<SuccessReply> DeleteUsers(DeleteUsersRequest request, ServerCallContext context)
    {
        lock (state.Lock)
        {
            if (!state.IsAdmin(request.AdminName, request.AdminPass))
                return Task.FromResult(new SuccessReply());
            var ids = request.Users.Select(u => u.Id).ToList();
            int removed = state.Users.RemoveAll(u => ids.Contains(u.Id));
            foreach (var token in state.Tokens.Where(t => ids.Contains(t.Value.UserId)).ToList())
                state.Tokens.Remove(token.Key);
            return Task.FromResult(new SuccessReply { IsSuccess = removed > 0 });
        }
    }

    /// <summary>An administrator's reset needs the administrator's name and password; a user's own change needs the old password.</summary>
    public override Task<SuccessReply> EditPass(EditPassRequest request, ServerCallContext context)
    {
        lock (state.Lock)
        {
            var user = state.Users.FirstOrDefault(u => u.Id == request.User?.Id);
            bool allowed = user != null && !string.IsNullOrEmpty(request.NewPass)
                && (request.IsAdmin ? state.IsAdmin(request.AdminName, request.AdminPass) : user.Password == request.OldPass);
            if (allowed)
            {
                user.Password = request.NewPass;
                if (!string.IsNullOrEmpty(request.User.Name))
                    user.Name = request.User.Name;
            }
            return Task.FromResult(new SuccessReply { IsSuccess = allowed });
        }
    }

    /// <summary>Sets the terminals the user may use (known terminals only).</summary>
    public override Task<SuccessReply> TermConfig(TermConifgRequset request, ServerCallContext context)
    {
        lock (state.Lock)
        {
            var user = state.Users.FirstOrDefault(u => u.Id == request.User?.Id);
            if (user == null)
                return Task.FromResult(new SuccessReply());
            user.Terms.Clear();
            user.Terms.AddRange(request.Terms.Where(id => state.Terms.Any(t => t.Id == id)).Select(id => new UserTermDto { TermId = id }));
            return Task.FromResult(new SuccessReply { IsSuccess = true });
        }
    }

    public override Task<SuccessReply> AdminCheck(CheckRequest request, ServerCallContext context)
    {
        lock (state.Lock)
            return Task.FromResult(new SuccessReply { IsSuccess = state.IsAdmin(request.AdminName, request.AdminPass) });
    }
}
