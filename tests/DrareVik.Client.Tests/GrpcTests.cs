/*
 * Drives the client's gRPC wrappers, resolved from Prism containers, against one server that every
 * test shares through ServerFixture.Instance. That server and its state outlive each test and push
 * changes to every connected client. So tests find their own records by names from
 * ServerFixture.Unique or by ids they got back, and read pushed streams through Next, which drops
 * whatever does not match. Some tests reach into server.State under its Lock, either to read what
 * the server holds or to change a setting for a moment, and put shared settings back before they
 * end. UnreachableServerTests points the static BaseGRPC port at a closed port and restores it in
 * a finally block.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using DrareVik.Client.GRPC;
using DrareVik.Client.GRPC.Impl;
using DrareVik.Protobuf;
using Google.Protobuf;
using Grpc.Core;
using Prism.Ioc;
using Xunit;

namespace DrareVik.Client.Tests;

/// <summary>The gRPC clients of DrareVik.Client.GRPC, resolved through GrpcModule, against the stand-in server.</summary>
public class GrpcTests
{
    /// <summary>
    /// One server serves the whole class, so users, groups, media and tasks that one test makes
    /// stay visible to the others, and assertions look only at the test's own records.
    /// </summary>
    private readonly ServerFixture server = ServerFixture.Instance;

    /// <summary>
    /// Resolves from the fixture's shared container, whose calls the server accepts, so it is
    /// already logged in. A fresh NewContainer has no token until Login is called, as
    /// SubAdminLogsInAndLaterCallsCarryTheToken shows.
    /// </summary>
    private T Get<T>() => server.Container.Resolve<T>();

    /// <summary>
    /// Gives a test its own container logged in as the sub-admin. The client objects it resolves,
    /// and the callbacks or handlers set on them, then belong to that container rather than to the
    /// shared one.
    /// </summary>
    private async Task<Container> LoggedIn()
    {
        var container = server.NewContainer();
        Assert.True(await container.Resolve<ILoginInfoService>().Login(ServerFixture.SubAdmin, ServerFixture.SubAdminPassword));
        return container;
    }

    /// <summary>Takes items until one matches (the server pushes to every client, so others' changes pass by too).</summary>
    private static T Next<T>(BlockingCollection<T> items, Func<T, bool> match)
    {
        // Each TryTake waits up to 10 s, so the total wait can run longer while non-matching items
        // keep coming; only a 10 s gap with nothing at all throws. Skipped items are consumed, so
        // two calls in a row must wait for pushes in the order the server sends them, or the
        // second one times out.
        while (items.TryTake(out var item, TimeSpan.FromSeconds(10)))
            if (match(item))
                return item;
        throw new TimeoutException("Nothing matching came.");
    }

    private BlockingCollection<UpdateStatusReply> StatusStream(IGroupGRPC groups, CancellationTokenSource cts)
    {
        var pushed = new BlockingCollection<UpdateStatusReply>();
        // Nulls are dropped so the match lambdas, which read r.Type, never get one; the stream
        // runs until cts is cancelled.
        groups.StartUpdateStatus(cts, reply => { if (reply != null) pushed.Add(reply); });
        // on connecting, the server lists the online terminals
        Assert.NotEmpty(Next(pushed, r => r.Type == ReplyType.TermOnline).UpdateId);
        // Returning only after that first push means the changes the test makes next happen while
        // the stream is already delivering.
        return pushed;
    }

    private static async Task<(List<GroupData> Groups, List<TermInfo> Terms)> GroupsAndTerms(IGroupGRPC groups)
    {
        (List<GroupData>, List<TermInfo>) result = default;
        // The callback fills result; if it is never called, both parts stay null and the caller's
        // lookups throw.
        await groups.GetAllGroupAndTerm((g, t) => result = (g, t));
        return result;
    }

    [Fact]
    public async Task SubAdminLogsInAndLaterCallsCarryTheToken()
    {
        var container = server.NewContainer();
        var login = container.Resolve<ILoginInfoService>();
        var users = container.Resolve<IUserGRPC>();
        Assert.Empty(await users.All());     // no token yet: the server refuses the call

        Assert.True(await login.Login(ServerFixture.SubAdmin, ServerFixture.SubAdminPassword));
        // A successful login also fills User and IsAdmin from the reply; the sub-admin's type is
        // System.
        Assert.True(login.IsAdmin);
        Assert.Equal(UserType.System, login.User.UserType);
        Assert.Contains(await users.All(), u => u.Account == ServerFixture.SubAdmin);
    }

    [Fact]
    public async Task WrongPasswordIsRefused()
    {
        var login = server.NewContainer().Resolve<ILoginInfoService>();
        Assert.False(await login.Login(ServerFixture.SubAdmin, "wrong"));
        // A refused login leaves User unset.
        Assert.Null(login.User);
    }

    [Fact]
    public async Task SuperAdminIsRefusedBecauseTheKeyRefuses()
    {
        var login = server.NewContainer().Resolve<ILoginInfoService>();
        // Even with its own password the super-admin gets false, and IsAdmin stays false.
        Assert.False(await login.Login(ServerFixture.SuperAdmin, ServerFixture.SuperAdminPassword));
        Assert.False(login.IsAdmin);
    }

    [Fact]
    public async Task ExpiredTokenIsRenewedThroughGetToken()
    {
        var container = server.NewContainer();
        var login = container.Resolve<ILoginInfoService>();
        var lifetime = server.State.TokenLifetime;
        // The lifetime is shortened only around this login, so the token issued here lives 1 s.
        // The finally puts the lifetime back even if Login throws, since every other test's logins
        // use the same server state.
        server.State.TokenLifetime = TimeSpan.FromSeconds(1);
        try
        {
            Assert.True(await login.Login(ServerFixture.User, ServerFixture.UserPassword));
        }
        finally
        {
            server.State.TokenLifetime = lifetime;
        }
        // 1.5 s is past the 1 s lifetime, so the server's token has expired and the Expiration the
        // client got back is in the past too.
        await Task.Delay(1500);

        // the token has expired on both sides: the call logs in again first, then goes out with the new token
        Assert.NotEmpty(await container.Resolve<IUserGRPC>().All());
        // Tokens are read under the server's Lock because request threads change them. An expiry
        // more than a minute away shows the renewed login got the restored lifetime, not the 1 s
        // one.
        lock (server.State.Lock)
            Assert.Contains(server.State.Tokens.Values, t => t.UserId == login.User.Id && t.Expiration > DateTime.UtcNow.AddMinutes(1));
    }

    [Fact]
    public async Task ManagesUsers()
    {
        var users = Get<IUserGRPC>();
        string account = ServerFixture.Unique("clerk");
        // "p1234" has 5 characters. The server checks the account first, then the length (under 6
        // gives PasswordError), then the user count, so a fresh account is needed for this error
        // to show.
        Assert.Equal(AddUserReply.Types.UserError.PasswordError, (await users.AddUser(new UserProp { Account = account, Password = "p1234" })).Error);   // under 6
        Assert.True((await users.AddUser(new UserProp { Account = account, Password = "p12345", Name = "Clerk" })).IsSuccess);
        // The same account again stops at the first check with AccountExist, before the password
        // is looked at.
        Assert.Equal(AddUserReply.Types.UserError.AccountExist, (await users.AddUser(new UserProp { Account = account, Password = "p12345" })).Error);
        var user = (await users.All()).Single(u => u.Account == account);
        // No type was given, so the user comes back as Normal.
        Assert.Equal(UserType.Normal, user.UserType);

        Assert.False(await users.EditPassword(new EditPassRequest { User = user, OldPass = "bad", NewPass = "p2" }));
        // EditPass only requires a non-empty new password, with no length rule, so "p2" is taken.
        Assert.True(await users.EditPassword(new EditPassRequest { User = user, OldPass = "p12345", NewPass = "p2" }));
        // The admin path ignores OldPass (none is given, though the password is now "p2") and
        // checks the sub-admin's name and password instead.
        Assert.True(await users.EditPassword(new EditPassRequest { User = user, IsAdmin = true, AdminName = ServerFixture.SubAdmin, AdminPass = ServerFixture.SubAdminPassword, NewPass = "p3" }));
        var clerk = server.NewContainer();
        // Logging in with "p3" proves the admin reset stored it; this container, logged in as a
        // normal user, is used again below.
        Assert.True(await clerk.Resolve<ILoginInfoService>().Login(account, "p3"));

        var terms = new TermConifgRequset { User = user };
        // Terminals 1 and 2 must be known to the server, since TermConfig keeps only ids of known
        // terminals, and the listing below compares them in order.
        terms.Terms.AddRange(new[] { 1, 2 });
        Assert.True(await users.TermConfig(terms));
        Assert.Equal(new[] { 1, 2 }, (await users.All()).Single(u => u.Account == account).Terms.Select(t => t.TermId));
        // the client shows a normal user the terminals whose UserId is theirs: those assigned to them
        Assert.Equal(new[] { 1, 2 }, (await GroupsAndTerms(clerk.Resolve<IGroupGRPC>())).Terms.Where(t => t.UserId == user.Id).Select(t => t.Id));

        Assert.True(await users.AdminCheck(ServerFixture.SubAdmin, ServerFixture.SubAdminPassword));
        // The clerk's correct password still fails, as the clerk is not an administrator.
        Assert.False(await users.AdminCheck(account, "p3"));   // not an administrator

        Assert.False(await users.DeleteUser(null));
        var delete = new DeleteUsersRequest { AdminName = ServerFixture.SubAdmin, AdminPass = "bad" };
        delete.Users.Add(user);
        // A wrong admin password leaves the user in place.
        Assert.False(await users.DeleteUser(delete));
        delete.AdminPass = ServerFixture.SubAdminPassword;
        // With the right password the user is removed, and the server also drops that user's
        // tokens, the clerk container's included.
        Assert.True(await users.DeleteUser(delete));
        Assert.DoesNotContain(await users.All(), u => u.Account == account);
    }

    [Fact]
    public async Task GroupChangesArePushedToTheStatusStream()
    {
        var groups = Get<IGroupGRPC>();
        using var cts = new CancellationTokenSource();
        var pushed = StatusStream(groups, cts);
        // SN0103 is a seeded terminal; Single throws if it is missing or listed twice.
        var term = (await GroupsAndTerms(groups)).Terms.Single(t => t.SNCode == "SN0103");

        string name = ServerFixture.Unique("Hall");
        var group = new GroupData { Name = name, Channel = 9 };
        group.TermInfos.Add(term);
        await groups.SaveGroupData(group);
        // The Type check comes first, so Unpack<GroupData> is tried only on NewGroup replies; each
        // reply type carries its own message in UpdateItem, and unpacking the wrong one throws.
        var saved = Next(pushed, r => r.Type == ReplyType.NewGroup && r.UpdateItem.Unpack<GroupData>().Name == name).UpdateItem.Unpack<GroupData>();
        Assert.Equal(term.Id, Assert.Single(saved.TermInfos).Id);
        // Adding the terminal to the group also pushes a TermChange whose Group is the new group.
        Assert.Equal(name, Next(pushed, r => r.Type == ReplyType.TermChange && r.UpdateItem.Unpack<TermInfo>().Id == term.Id).UpdateItem.Unpack<TermInfo>().Group.Name);

        saved.Name = name + "b";
        saved.TermInfos.Clear();
        // Saving the group with no terminals takes the terminal out, and its next TermChange has
        // no Group.
        await groups.UpdateGroupData(saved);
        Assert.Null(Next(pushed, r => r.Type == ReplyType.TermChange && r.UpdateItem.Unpack<TermInfo>().Id == term.Id).UpdateItem.Unpack<TermInfo>().Group);
        saved.Volume = 25;
        Assert.True(await groups.SetVolume(saved));
        // Also matching on Volume 25 skips any earlier GroupChange of this group that still
        // carries the old volume.
        Assert.Equal(25, Next(pushed, r => r.Type == ReplyType.GroupChange && r.UpdateItem.Unpack<GroupData>().Id == saved.Id && r.UpdateItem.Unpack<GroupData>().Volume == 25).UpdateItem.Unpack<GroupData>().Volume);
        var listed = (await GroupsAndTerms(groups)).Groups.Single(g => g.Id == saved.Id);
        // (name + "b", 25, 0): the rename, the volume and the emptied terminal list all stuck.
        Assert.Equal((name + "b", 25, 0), (listed.Name, listed.Volume, listed.TermInfos.Count));

        await groups.DelGroupData(saved);
        // Waiting for the DeleteGroup push first means the listing below is read after the
        // deletion.
        Next(pushed, r => r.Type == ReplyType.DeleteGroup && r.UpdateItem.Unpack<GroupData>().Id == saved.Id);
        Assert.DoesNotContain((await GroupsAndTerms(groups)).Groups, g => g.Id == saved.Id);

        // the online terminals come again well inside the 10 s the client counts a terminal online after each
        Next(pushed, r => r.Type == ReplyType.TermOnline);
        // The first TermOnline lines the test up with a beat; the stopwatch then times the gap to
        // the next one, which must be under 5 s.
        var beat = System.Diagnostics.Stopwatch.StartNew();
        Next(pushed, r => r.Type == ReplyType.TermOnline);
        Assert.True(beat.Elapsed < TimeSpan.FromSeconds(5));
        cts.Cancel();
    }

    [Fact]
    public async Task ManagesTerminals()
    {
        var terms = Get<ITermGRPC>();
        var groups = Get<IGroupGRPC>();
        using var cts = new CancellationTokenSource();
        var pushed = StatusStream(groups, cts);
        TermInfo Pushed(ReplyType type, int id) => Next(pushed, r => r.Type == type && r.UpdateItem.Unpack<TermInfo>().Id == id).UpdateItem.Unpack<TermInfo>();
        var term = (await GroupsAndTerms(groups)).Terms.Single(t => t.SNCode == "SN0102");
        // Assert.Equal compares in order, so the EQ entries, with repeats removed by Distinct,
        // must name every EQName band in the order the enum declares them.
        Assert.Equal(Enum.GetValues<EQName>(), term.EQ.Select(e => e.Name).Distinct());   // the bands the terminal dialog shows

        term.Name = ServerFixture.Unique("Room");
        // This band value is read back in the listing check below.
        term.EQ[0].Value = 20;
        await terms.UpdateTermInfo(term);
        Assert.Equal(term.Name, Pushed(ReplyType.TermChange, term.Id).Name);
        term.Volume = 33;
        await terms.SetVolume(term);
        // The volume change comes as a SetVolume push, not a TermChange.
        Assert.Equal(33, Pushed(ReplyType.SetVolume, term.Id).Volume);
        var intercom = new SetIntercomInfoRequest { SourceId = term.Id };
        intercom.IntercomInfos.Add(new IntercomInfo { TargetId = 1, EncodeTermId = term.Id, IsTerm = true, Index = 0 });
        Assert.True(await terms.SetIntercom(intercom));
        Assert.Equal(1, Assert.Single(Pushed(ReplyType.SetIntercom, term.Id).Intercom).TargetId);
        var listed = (await GroupsAndTerms(groups)).Terms.Single(t => t.Id == term.Id);
        // (name, volume 33, one intercom entry, first band 20): all four changes are in the
        // server's listing.
        Assert.Equal((term.Name, 33, 1, 20), (listed.Name, listed.Volume, listed.Intercom.Count, listed.EQ[0].Value));

        // the scan finds the devices on the network that the server did not know, and ends with IsEnd
        var scan = new List<ScanReply>();
        await terms.ScanStream(scan.Add);
        Assert.True(scan.Last().IsEnd);
        // SN0104 was not listed before the scan; after it, it is listed and online.
        var found = (await GroupsAndTerms(groups)).Terms.Single(t => t.SNCode == "SN0104");
        Assert.Equal(OnlineStatus.Online, found.OnlineStatus);

        await terms.DelTermInfo(found);
        Pushed(ReplyType.DeleteTerm, found.Id);
        Assert.DoesNotContain((await GroupsAndTerms(groups)).Terms, t => t.Id == found.Id);
        cts.Cancel();
    }

    [Fact]
    public async Task SendsFirmwareAndImagesAndStopsAlarms()
    {
        var terms = Get<ITermGRPC>();
        var progress = new List<UpdateSoftwaveReply>();
        // 200,000 bytes go out in blocks of 65,536: 65,536, 131,072, 196,608, then the last 3,392
        // reach 200,000. One more reply repeats 200,000 with IsEnd and the total.
        await terms.UpDateSoftwave(new byte[200_000], new List<TermInfo> { new TermInfo { Id = 1 } }, 200_000, progress.Add);
        Assert.Equal(new long[] { 65536, 131072, 196608, 200000, 200000 }, progress.Select(p => p.Current));
        Assert.True(progress.Last().IsEnd);
        Assert.Equal(200_000, progress.Last().Total);

        Assert.True(await terms.SetImageAsync(new byte[] { 1, 2, 3 }, 1, 3, 101));
        Assert.False(await terms.SetImageAsync(new byte[] { 1 }, 1, 1, 999));   // no terminal there

        // With a page size of 1 each log is its own page, so TotalPages equals TotalCount; 2 logs
        // give 2 pages.
        var page = await terms.GetAlarmLogs(1, 1);   // the seeded alarming terminals logged one each
        Assert.True(page.TotalCount >= 2 && page.TotalPages == page.TotalCount);
        // Stopping terminal 3's alarm clears its IsAlarm and logs a Stopped entry.
        Assert.True(await terms.StopAlarm(new TermInfo { Id = 3 }));
        Assert.False((await GroupsAndTerms(Get<IGroupGRPC>())).Terms.Single(t => t.Id == 3).IsAlarm);
        // Page 99 of size 1000 is past the end; the server answers with the last page, which here
        // is page 1.
        page = await terms.GetAlarmLogs(99, 1000);   // past the last page: the last (and only) one
        Assert.Equal(1, page.PageIndex);
        var logs = page.Items.Select(i => i.Unpack<AlarmLogDto>()).Where(l => l.TermId == 3).ToList();
        // Terminal 3 is listed as Playground, and its seeded Raised entry comes before the Stopped
        // one just logged.
        Assert.Equal(new[] { ("Playground", AlarmState.Raised), ("Playground", AlarmState.Stopped) }, logs.Select(l => (l.TermName, l.State)));
        // Time is parsed with the current culture and must lie within the last hour of local time.
        Assert.All(logs, l => Assert.True(DateTime.Now - DateTime.Parse(l.Time) < TimeSpan.FromHours(1)));
        // An unknown terminal id gives false.
        Assert.False(await terms.StopAlarm(new TermInfo { Id = 999 }));
    }

    [Fact]
    public async Task ManagesMediaLibrariesAndMedia()
    {
        var media = Get<IMediaGRPC>();
        string name = ServerFixture.Unique("Lib");
        await media.AddMediaLib(new MediaLibInfo { Name = name, Describe = "morning" });
        var lib = (await media.AllMediaLibs()).Single(l => l.Name == name);
        lib.Describe = "evening";
        await media.EditMediaLib(lib);
        Assert.Equal("evening", (await media.AllMediaLibs()).Single(l => l.Id == lib.Id).Describe);

        // A new temporary folder, so the upload reads a file that no other test writes.
        string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "bell.mp3");
        File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
        // A unique MD5, so the server treats the file as new; a known MD5 makes it return the
        // stored medium without an upload, as UploadedFileDownloadsByteForByte shows.
        var upload = await Get<IFileTransferGrpc>().FileUpload(new List<MediaData> { new MediaData { FilePath = file, MediaName = "bell", MD5 = ServerFixture.Unique("md5") } }, "m", null);
        var bell = Assert.Single(upload.Tag);
        // The entry links library and medium by their ids; the listing fills in Media.
        lib.MediaList.Add(new MediaLibMediaDto { MediaLibId = lib.Id, MediaId = bell.Id, Index = 0 });
        await media.EditMediaList(lib);
        Assert.Equal("bell", Assert.Single((await media.AllMediaLibs()).Single(l => l.Id == lib.Id).MediaList).Media.MediaName);

        bell.MediaName = "school bell";
        await media.EditMedia(bell);
        Assert.Contains(await media.GetAllMedias(), m => m.Id == bell.Id && m.MediaName == "school bell");

        // Deleting a medium also takes it out of every library's list.
        await media.Delete(new[] { bell });
        Assert.DoesNotContain(await media.GetAllMedias(), m => m.Id == bell.Id);
        Assert.Empty((await media.AllMediaLibs()).Single(l => l.Id == lib.Id).MediaList);
        await media.DeleteMediaLib(lib);
        Assert.DoesNotContain(await media.AllMediaLibs(), l => l.Id == lib.Id);
    }

    [Fact]
    public async Task UploadedFileDownloadsByteForByte()
    {
        // Its own logged-in container, so the ProgressEvent handler below is attached only to this
        // test's transfer object.
        var transfer = (await LoggedIn()).Resolve<IFileTransferGrpc>();
        var bytes = new byte[2_500_000];
        // A fixed seed gives the same bytes on every run, and random content lets the
        // byte-for-byte check catch blocks out of order.
        new Random(4).NextBytes(bytes);
        string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, ServerFixture.Unique("anthem") + ".wav");
        File.WriteAllBytes(file, bytes);
        var progress = new List<long>();
        transfer.ProgressEvent += args => progress.Add(args.progress);
        var info = new MediaData { FilePath = file, MediaName = "anthem", MD5 = ServerFixture.Unique("md5") };

        var upload = await transfer.FileUpload(new List<MediaData> { info }, "up", null);
        Assert.True(upload.IsSuccessful);
        var stored = Assert.Single(upload.Tag);
        // Progress comes per block of 1,048,576 bytes: 1,048,576, 2,097,152, then the last 402,848
        // reach 2,500,000.
        Assert.Equal(new long[] { 1048576, 2097152, 2500000 }, progress);

        // sent again: the server already has it, so no block goes out
        progress.Clear();
        // Sent with the same MD5 again, the server returns the stored medium with the same Id and
        // no block goes out, so no progress is reported.
        Assert.Equal(stored.Id, Assert.Single((await transfer.FileUpload(new List<MediaData> { info }, "up", null)).Tag).Id);
        Assert.Empty(progress);

        string back = Directory.CreateTempSubdirectory().FullName;
        // FileDownload is on the class FileTransferGrpc, not on the interface, hence the cast,
        // which throws if the container serves another type.
        var download = await ((FileTransferGrpc)transfer).FileDownload(new List<string> { stored.FilePath, "missing.wav" }, "down", back);
        Assert.True(download.IsSuccessful);
        // A missing name does not fail the whole download; it is listed in Tag.
        Assert.Equal(new[] { "missing.wav" }, download.Tag);
        // The file is written under the target folder at the stored FilePath.
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(back, stored.FilePath)));

        // cancelled once the first blocks have opened the file: the partial copy is not left behind
        string big = ServerFixture.Unique("big") + ".wav";
        lock (server.State.Lock)
            server.State.Files[big] = new byte[64 * 1048576];
        string cut = Directory.CreateTempSubdirectory().FullName;
        using var cts = new CancellationTokenSource();
        // Polls the target folder every millisecond and cancels as soon as the download has
        // created its file there.
        var watch = Task.Run(async () => { while (!Directory.EnumerateFiles(cut).Any()) await Task.Delay(1); cts.Cancel(); });
        var cancelled = await ((FileTransferGrpc)transfer).FileDownload(new List<string> { big }, "down", cut, cts.Token);
        await watch;
        Assert.False(cancelled.IsSuccessful);
        // After cancelling the folder is empty: the partial file was removed.
        Assert.Empty(Directory.EnumerateFiles(cut));
    }

    [Fact]
    public async Task KeepsTextTasks()
    {
        var media = Get<IMediaGRPC>();
        async Task<List<TextTask>> All() => (await media.TextControlAsync(new TextRequest { Request = "get" })).TextTasks.ToList();
        string name = ServerFixture.Unique("Notice");
        var task = new TextTask { Name = name, Text = "Class begins", Voice = "zh", SampleRate = 16000 };
        // Inserting makes a medium for the task, tagged "text".
        Assert.True((await media.TextControlAsync(new TextRequest { Request = "insert", TextTask = task })).IsSuccess);
        Assert.False((await media.TextControlAsync(new TextRequest { Request = "insert", TextTask = task })).IsSuccess);   // the name is taken
        var listed = (await All()).Single(t => t.Name == name);
        Assert.Equal("text", listed.TextMedia.Media.Tag);
        // a library holding the task's medium, then another task's: the client reads each entry's Media (lists, remote play)
        await media.TextControlAsync(new TextRequest { Request = "insert", TextTask = new TextTask { Name = name + "b", Text = "Break" } });
        var other = (await All()).Single(t => t.Name == name + "b").TextMedia.Media;
        // The first entry keeps the default Index 0 and the second has 1, so the listing keeps
        // this order.
        await media.AddMediaLib(new MediaLibInfo { Name = name, MediaList = { new MediaLibMediaDto { MediaId = listed.TextMedia.MediaId }, new MediaLibMediaDto { MediaId = other.Id, Index = 1 } } });
        async Task<IEnumerable<MediaData>> Listed() => (await media.AllMediaLibs()).Single(l => l.Name == name).MediaList.Select(e => e.Media);

        task.Text = "Class ends";
        // Names lists the fields to change, and IsUpdateMedia has the task's medium made again
        // from the new text.
        var update = new TextRequest { Request = "update", TextTask = task, IsUpdateMedia = true };
        update.Names.Add("Text");
        Assert.True((await media.TextControlAsync(update)).IsSuccess);
        Assert.Equal("Class ends", (await All()).Single(t => t.Name == name).Text);
        // m?. turns an entry with no medium into null instead of throwing.
        Assert.Equal(new[] { name, other.MediaName }, (await Listed()).Select(m => m?.MediaName));   // the medium made anew kept its Id

        Assert.True((await media.TextControlAsync(new TextRequest { Request = "delete", TextTask = task })).IsSuccess);
        Assert.DoesNotContain(await All(), t => t.Name == name);
        // Deleting the task also deletes its text medium and the library's entry for it, leaving
        // only the other task's.
        Assert.DoesNotContain(await media.GetAllMedias(), m => m.Tag == "text" && m.MediaName == name);
        Assert.Equal(new[] { other.MediaName }, (await Listed()).Select(m => m?.MediaName));
    }

    [Fact]
    public async Task AudioPackagesReachTheServerAndThePlayingStateComesBack()
    {
        var realTime = (await LoggedIn()).Resolve<IRealTimeGRPC>();
        var replies = new BlockingCollection<PlayingReply>();
        // The callback is set before the stream is created, so no reply is missed.
        realTime.PlayingCallback = replies.Add;
        realTime.CreateAudioStream();
        int first = realTime.GetNewTaskId(), second = realTime.GetNewTaskId(), third = realTime.GetNewTaskId(), fourth = realTime.GetNewTaskId();
        AudioPackageRequest Package(int taskId, int idAddress, params AudioData[] data)
        {
            var package = new AudioPackageRequest { TaskId = taskId, TargetType = TargetType.Term, Priority = 3 };
            package.TargetIds.Add(idAddress);
            package.Data.AddRange(data);
            return package;
        }
        AudioData Command(PlayControlCommand command) => new AudioData { IsControlMessage = true, Command = command };
        bool Has(int taskId, int targetId, Func<bool, long, bool> match)
        {
            lock (server.State.Lock)
                return server.State.AudioTasks.Any(t => t.TaskId == taskId && t.TargetIds.SequenceEqual(new[] { targetId }) && match(t.Playing, t.Bytes));
        }

        await realTime.WritePackage(Package(first, 102, Command(PlayControlCommand.Start)));
        // The write returns before the server has handled the package, so the test waits on the
        // server's state instead of checking once.
        await ModulePrograms.Until(() => Has(first, 102, (playing, _) => playing));
        var audio = new AudioData { Data = ByteString.CopyFrom(new byte[100]), Count = 100 };
        await realTime.WritePackage(Package(first, 102, audio, audio, audio));
        // Three packets of 100 bytes each: the server counts 300 for the task.
        await ModulePrograms.Until(() => Has(first, 102, (_, bytes) => bytes == 300));

        // another task for the same terminal is refused while the first plays, and may start once it stops
        await realTime.WritePackage(Package(second, 102, Command(PlayControlCommand.Start)));
        // Refused with Fail, as the first task still plays on 102.
        Assert.Equal(PlayReplyType.Fail, Next(replies, r => r.TaskId == second).Type);
        await realTime.WritePackage(Package(first, 102, Command(PlayControlCommand.Stop)));
        await realTime.WritePackage(Package(second, 102, Command(PlayControlCommand.Start)));
        // Stop removes the first task from the server, so the second one can now start.
        await ModulePrograms.Until(() => Has(second, 102, (playing, _) => playing) && !Has(first, 102, (_, _) => true));

        // a group is sent by its Id; one with an offline terminal plays without a reply (the client pauses a task on
        // any reply): the first reply after its start is that of the next task, refused as 102 is taken
        var groups = Get<IGroupGRPC>();
        string yard = ServerFixture.Unique("Yard");
        var group = new GroupData { Name = yard, Channel = 9 };
        group.TermInfos.Add(new TermInfo { Id = 3 });   // 103, offline
        await groups.SaveGroupData(group);
        group = (await GroupsAndTerms(groups)).Groups.Single(g => g.Name == yard);
        var toGroup = Package(third, group.Id, Command(PlayControlCommand.Start));
        // With TargetType Group, the target id is read as a group Id.
        toGroup.TargetType = TargetType.Group;
        await realTime.WritePackage(toGroup);
        await realTime.WritePackage(Package(fourth, 102, Command(PlayControlCommand.Start)));
        // The third task started but got no reply, so the first matching reply is the fourth's
        // Fail: 102 is still held by the second task.
        Assert.Equal(fourth, Next(replies, r => r.TaskId == third || r.TaskId == fourth).TaskId);
        Assert.True(Has(third, group.Id, (playing, _) => playing));
        await groups.DelGroupData(group);
        // Cancelling ends the stream, and the server then drops every task this stream opened.
        realTime.AudioStreamCts.Cancel();
    }

    [Fact]
    public async Task PlayControlStartsPausesSetsVolumeAndStopsServerTasks()
    {
        var realTime = (await LoggedIn()).Resolve<IRealTimeGRPC>();
        var states = new BlockingCollection<RemoteTaskState>();
        var connected = new TaskCompletionSource();
        realTime.ControlStreamCallback = reply =>
        {
            foreach (var state in reply.RemoteTaskStates)
                states.Add(state);
            // TrySetResult, because the callback runs for every reply and only the first can
            // complete the source.
            connected.TrySetResult();
        };
        using var cts = new CancellationTokenSource();
        realTime.StartControlStream(cts);
        await connected.Task.WaitAsync(TimeSpan.FromSeconds(10));   // the server first sends the tasks it holds

        string song = ServerFixture.Unique("song");
        var info = new RemoteTaskInfo { TaskType = TaskType.Regular, TargetType = TargetType.All };
        info.MediaDatas.Add(new MediaData { Id = 1, MediaName = song, Time = "00:03:00" });
        info.MediaDatas.Add(new MediaData { Id = 2, MediaName = "b", Time = "00:01:30" });
        Assert.True(await realTime.SendControlMessage(new RemoteTaskRequest { Command = PlayControlCommand.Start, RemoteTaskInfo = info, PlayRequestInfo = new PlayRequestInfo { Index = 1, Volume = 30 } }));
        // Other tests' tasks pass by too, so the match needs Update and the unique song name; ?.
        // skips states with no task info, such as errors.
        var started = Next(states, s => s.RemoteTaskReplyType == RemoteTaskReplyType.Update && s.RemoteTaskInfo?.MediaDatas[0].MediaName == song);
        // Index 1 was asked for, and TotalTime 90 comes from file b's "00:01:30".
        Assert.Equal((true, 1, 90.0), (started.IsPlaying, started.Index, started.TotalTime));

        async Task<RemoteTaskState> Send(PlayControlCommand command, PlayRequestInfo request = null)
        {
            Assert.True(await realTime.SendControlMessage(new RemoteTaskRequest { TaskId = started.TaskId, Command = command, PlayRequestInfo = request ?? new PlayRequestInfo() }));
            return Next(states, s => s.TaskId == started.TaskId);
        }
        var paused = await Send(PlayControlCommand.Pause);
        Assert.Equal((RemoteTaskReplyType.Change, false), (paused.RemoteTaskReplyType, paused.IsPlaying));
        var next = await Send(PlayControlCommand.Next);
        // Next from index 1 wraps to (1 + 1) % 2 = 0, and the first file's "00:03:00" gives 180.
        Assert.Equal((0, 180.0), (next.Index, next.TotalTime));
        // a file is picked by its Index (PlayTaskNodeRemote sends SelectedFile.Index)
        Assert.Equal(1, (await Send(PlayControlCommand.SelectFile, new PlayRequestInfo { Index = next.RemoteTaskInfo.MediaDatas[1].Index })).Index);
        // The volume is held on the server's task, not in the state sent back, so it is read from
        // server state.
        await Send(PlayControlCommand.SetVolume, new PlayRequestInfo { Volume = 55 });
        lock (server.State.Lock)
            Assert.Equal(55, server.State.RemoteTasks.Single(t => t.State.TaskId == started.TaskId).Volume);
        // A stopped task comes back as Error and is removed.
        Assert.Equal(RemoteTaskReplyType.Error, (await Send(PlayControlCommand.Stop)).RemoteTaskReplyType);
        Assert.True((await Send(PlayControlCommand.Pause)).IsError);   // the task has ended
        cts.Cancel();
    }

    [Fact]
    public async Task ManagesTimedTasks()
    {
        var rings = Get<IRingGRPC>();
        string name = ServerFixture.Unique("Morning bell");
        var today = DateTime.Today;
        // The dates run from yesterday to tomorrow, so the task counts as running when its status
        // is read.
        var task = new TimeTaskInfo { Name = name, TargetType = TargetType.All, StartDate = today.AddDays(-1).ToString("yyyy-MM-dd"), StopDate = today.AddDays(1).ToString("yyyy-MM-dd"), StartTime = "00:00:00", StopTime = 86400, RepeadWeekDays = 0x7F };
        Assert.True(await rings.SaveTask(task));
        Assert.False(await rings.SaveTask(new TimeTaskInfo()));   // a task needs a name
        var saved = (await rings.GetAllTask()).Single(t => t.Name == name);
        // The server stamps the task with the id of the user whose token made the call, here the
        // shared container's.
        Assert.Equal(Get<ILoginInfoService>().User.Id, saved.UserId);

        TimeTaskControlReply status = null;
        await rings.UpdateTaskStatus(reply => status = reply);
        Assert.Equal(RunStatus.Running, status.Status.Single(s => s.TimeTask.Id == saved.Id).RunStatus);
        saved.Freeze = true;
        Assert.True(await rings.UpdateTask(saved));
        await rings.UpdateTaskStatus(reply => status = reply);
        // Once frozen, the same task is reported Ended.
        Assert.Equal(RunStatus.Ended, status.Status.Single(s => s.TimeTask.Id == saved.Id).RunStatus);

        Assert.True(await rings.DeleteTaskById(saved.Id));
        // Already deleted, so false.
        Assert.False(await rings.DeleteTaskById(saved.Id));
        Assert.DoesNotContain(await rings.GetAllTask(), t => t.Id == saved.Id);
    }

    [Fact]
    public async Task ManagesTriggerTasks()
    {
        var tasks = Get<ITaskGRPC>();
        var task = new TriggerTaskInfo { Name = ServerFixture.Unique("Fire alarm"), Alarm = true, DelayTime = 5 };
        task.TaskTerms.Add(new TriggerTaskTerm { TermId = 1 });
        var saved = await tasks.InsertTriggerTaskAsync(task);
        // The saved task's terminals carry its new Id.
        Assert.Equal(saved.Id, Assert.Single(saved.TaskTerms).TaskId);
        Assert.Null(await tasks.InsertTriggerTaskAsync(new TriggerTaskInfo()));   // a task needs a name

        saved.DelayTime = 10;
        Assert.Equal(saved.Id, (await tasks.InsertTriggerTaskAsync(saved)).Id);   // saved again: replaced
        // A page of 1000, so this task is on page 1 among other tests' tasks.
        var page = await tasks.GetTaskPageAsync(1, 1000);
        Assert.Equal(10, page.Items.Select(i => i.Unpack<TriggerTaskInfo>()).Single(t => t.Id == saved.Id).DelayTime);

        Assert.True(await tasks.DeleteAsync(saved));
        Assert.False(await tasks.DeleteAsync(saved));
    }

    [Fact]
    public async Task ReadsAndSavesSystemSettings()
    {
        var conf = Get<ISysConfGRPC>();
        Assert.Contains(await conf.GetSysConfigs(), c => c.Name == ConfigName.PriorityRealTimePlaybackToAll);
        Assert.Equal(44100, (await conf.GetWaveFormat()).SampleRate);
        Assert.Equal(PlayMode.InOrder, await conf.GetPlayMode());

        // Settings live in shared server state, so the old value is restored below.
        var priority = Assert.Single(await conf.GetSysConfigs(ConfigName.PriorityTimedPlaybackToGroup));
        string old = priority.Value;
        priority.Value = "12";
        Assert.True(await conf.SaveSysConfig(priority));
        Assert.Equal("12", Assert.Single(await conf.GetSysConfigs(ConfigName.PriorityTimedPlaybackToGroup)).Value);
        priority.Value = old;
        Assert.True(await conf.SaveSysConfig(priority));
        // An unknown setting name gives false.
        Assert.False(await conf.SaveSysConfig(new SysConfig { Name = "NoSuchSetting", Value = "1" }));

        var path = Assert.Single(await conf.GetSysConfigs(ConfigName.MediaPath));
        // An empty media path is refused.
        Assert.False(await conf.SaveMediaPathAsync(new SysConfig { Name = ConfigName.MediaPath, Value = "" }));
        Assert.True(await conf.SaveMediaPathAsync(new SysConfig { Name = ConfigName.MediaPath, Value = "/data/media" }));
        Assert.Equal("/data/media", Assert.Single(await conf.GetSysConfigs(ConfigName.MediaPath)).Value);
        // Puts the original path back for the other tests.
        Assert.True(await conf.SaveMediaPathAsync(path));
    }
}

/// <summary>
/// DisableParallelization keeps this collection from running at the same time as any other test,
/// which matters because it changes the static BaseGRPC port.
/// </summary>
[CollectionDefinition("Unreachable server", DisableParallelization = true)]
public class UnreachableServerCollection
{
}

/// <summary>Points BaseGRPC (static, shared) at a closed port for a moment, so it runs alone.</summary>
[Collection("Unreachable server")]
public class UnreachableServerTests
{
    [Fact]
    public async Task CallsToAnUnreachableServerFailTheWayTheClientChecks()
    {
        var server = ServerFixture.Instance;
        // Port 0 has the system pick a free port; stopping the listener right away leaves that
        // port closed, so connections to it are refused.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int closed = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // Static, so every client made after this goes to the closed port until the finally.
        BaseGRPC.SetPort(closed.ToString());
        try
        {
            var container = new Container();
            // A new container registered from GrpcModule rather than the fixture's, so its clients
            // are made after the port change.
            new GrpcModule().RegisterTypes(container);
            var terms = container.Resolve<ITermGRPC>();
            // The failures differ by call: Login and SetVolume throw RpcException, All gives an
            // empty list, GetAlarmLogs gives null and ScanStream gives a single reply with IsEnd.
            await Assert.ThrowsAsync<RpcException>(() => container.Resolve<ILoginInfoService>().Login(ServerFixture.SubAdmin, ServerFixture.SubAdminPassword));
            Assert.Empty(await container.Resolve<IUserGRPC>().All());
            Assert.Null(await terms.GetAlarmLogs(1, 10));
            var scan = new List<ScanReply>();
            await terms.ScanStream(scan.Add);
            Assert.True(Assert.Single(scan).IsEnd);
            await Assert.ThrowsAsync<RpcException>(() => terms.SetVolume(new TermInfo { Id = 1 }));
        }
        finally
        {
            // Restored even if an assertion fails, so the other tests reach the server again.
            BaseGRPC.SetPort(server.Port.ToString());
        }
    }
}
