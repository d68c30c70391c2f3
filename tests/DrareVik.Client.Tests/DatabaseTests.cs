using DrareVik.Client.Database;
using DrareVik.Client.Database.Entity;
using DrareVik.Client.Database.Impl;
using DrareVik.Client.Database.Repository;
using DrareVik.Client.Database.Service;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Prism.Ioc;
using System.Linq.Expressions;
using Xunit;

namespace DrareVik.Client.Tests;

[Collection("Database")]
public class DatabaseTests
{
    [Fact]
    public void RemembersLoginUsers()
    {
        var container = TestDatabase.Create();
        var users = container.Resolve<ILocalSavedUserService>();
        users.SaveOrUpdate("admin", "ZW5jMQ==");
        users.SaveOrUpdate("guest", "ZW5jMg==");
        users.SaveOrUpdate("admin", "ZW5jMw==");   // remembered again with a new password: updated, not added
        Assert.Equal(new[] { "admin:ZW5jMw==", "guest:ZW5jMg==" }, users.All().Select(u => u.Name + ":" + u.Password).OrderBy(s => s));

        users.Delete("guest");
        users.Delete("nobody");                    // not remembered: nothing happens
        Assert.Equal("admin", Assert.Single(users.All()).Name);

        // the database gone: the caller is told, instead of a lookup retried without end
        container.Resolve<Context>().Dispose();
        Assert.Throws<ObjectDisposedException>(() => users.SaveOrUpdate("admin", "ZW5jNA=="));
    }

    [Fact]
    public void KeepsServerAddressHistory()
    {
        var ips = TestDatabase.Create().Resolve<IServerIPService>();
        ips.Update(new ServerIP { IpAddress = "127.0.0.1", Port = 50051, online_time = DateTime.Now });
        ips.Update(new ServerIP { IpAddress = "127.0.0.2", Port = 50051, online_time = DateTime.Now });
        ips.Update(new ServerIP { IpAddress = "127.0.0.1", Port = 50052, online_time = DateTime.Now });

        Assert.Equal(new[] { "127.0.0.1:50052", "127.0.0.2:50051" }, ips.GetAll().Select(s => s.IpAddress + ":" + s.Port).OrderBy(s => s));
        Assert.True(ips.Any("127.0.0.2"));
        Assert.False(ips.Any("127.0.0.9"));
        Assert.Null(ips.Update(null));

        // a listed address edited in place clashes with the stored row: the error reaches the caller, tried once
        var listed = ips.GetAll().Single(s => s.IpAddress == "127.0.0.2");
        listed.IpAddress = "127.0.0.3";
        Assert.Throws<InvalidOperationException>(() => ips.Update(listed));
    }

    [Fact]
    public void KeepsLocalMediaLibrariesAndCaptureFolders()
    {
        var libs = TestDatabase.Create().Resolve<IMediaLibService>();
        // a new database holds the two default libraries, so the first one added gets Id 3
        Assert.Equal(new[] { 1, 2 }, libs.GetAll().Select(l => l.Id));
        var music = libs.Add(new MediaLib { Name = "Music", Path = "/data/music", UserId = 1 });
        Assert.Equal(3, music.Id);
        libs.Add(new MediaLib { Name = "CapturedDirectory", Path = "/data/rec1", UserId = 1 });
        libs.Add(new MediaLib { Name = "CapturedDirectory", Path = "/data/rec2", UserId = 2 });

        // the broadcast page changes a user's capture folder: read it, set the path, update
        var captured = libs.GetCapturedDirectory("CapturedDirectory", 1);
        captured.Path = "/data/rec1b";
        libs.Update(captured);
        Assert.Equal("/data/rec1b", libs.GetCapturedDirectory("CapturedDirectory", 1).Path);
        Assert.Equal("/data/rec2", libs.GetCapturedDirectory("CapturedDirectory", 2).Path);
        Assert.Null(libs.GetCapturedDirectory("CapturedDirectory", 3));

        // the local media page edits and deletes a library it listed
        var listed = libs.GetAll().Single(l => l.Id == music.Id);
        listed.Name = "Songs";
        libs.Update(listed);
        libs.Delete(libs.GetAll().Single(l => l.Path == "/data/rec2"));
        Assert.Equal(new[] { "CapturedDirectory", "Songs" }, libs.GetAll().Where(l => l.Id > 2).Select(l => l.Name).OrderBy(n => n));

        // a library deleted meanwhile: its update is refused, and the next write is not held up by it
        libs.Delete(listed);
        listed.Path = "/data/gone";
        Assert.Throws<DbUpdateConcurrencyException>(() => libs.Update(listed));
        libs.Add(new MediaLib { Name = "Talks", Path = "/data/talks", UserId = 1 });
        Assert.Equal(new[] { "CapturedDirectory", "Talks" }, libs.GetAll().Where(l => l.Id > 2).Select(l => l.Name).OrderBy(n => n));
    }

    [Fact]
    public void KeepsPlayListsWithFilesAndTerminals()
    {
        var container = TestDatabase.Create();
        Assert.Same(container.Resolve<Context>(), container.Resolve<ClientContext>());
        var plays = container.Resolve<IFilePlayService>();

        // new play list dialog (create): a new list with the files picked
        plays.AddFilePlay(new MediaPlayList { Name = "Morning", Files = Files("a.mp3", "b.mp3") });
        plays.AddFilePlay(new MediaPlayList { Name = "Evening", Files = Files("c.mp3") });
        var all = plays.All();
        Assert.Equal(new[] { "Morning", "Evening" }, all.Select(p => p.Name));
        Assert.Equal(new[] { "a.mp3", "b.mp3" }, all[0].Files.Select(f => f.FileName));
        // the lists reordered: the order is stored
        plays.UpdateOrder(new List<MediaPlayList> { all[1], all[0] });
        Assert.Equal(new[] { "Evening", "Morning" }, plays.All().Select(p => p.Name));
        plays.UpdateOrder(all);
        Assert.Equal(new[] { "Morning", "Evening" }, plays.All().Select(p => p.Name));

        // new play list dialog (edit): a fresh list carrying the Id, the listed files reordered plus a new one
        var morning = all[0];
        plays.Update(new MediaPlayList { Id = morning.Id, Name = "Morning 2", Files = new List<MediaPlayFile>(morning.Files.Reverse()) { Files("d.mp3")[0] } });
        // media play page: a file that no longer opens is dropped and the list written back
        var evening = plays.All()[1];
        evening.Files.Clear();
        plays.Update(evening);
        all = plays.All();
        Assert.Equal("Morning 2", all[0].Name);
        Assert.Equal(new[] { "b.mp3", "a.mp3", "d.mp3" }, all[0].Files.Select(f => f.FileName));
        Assert.Empty(all[1].Files);
        Assert.Equal(3, container.Resolve<IFilePlayFileService>().GetByTaskId(morning.Id).Count());

        // terminals of a list
        var context = container.Resolve<Context>();
        context.AddRange(new MediaPlayTerm { MediaPlayId = morning.Id, TermName = "Hall", TermIp = "127.0.0.1" },
            new MediaPlayTerm { MediaPlayId = morning.Id, TermName = "Gate", TermIp = "127.0.0.1" },
            new MediaPlayTerm { MediaPlayId = evening.Id, TermName = "Yard", TermIp = "127.0.0.1" });
        context.SaveChanges();
        Assert.Equal(new[] { "Gate", "Hall" }, container.Resolve<IFilePlayTermService>().GetByTaskId(morning.Id).Select(t => t.TermName).OrderBy(n => n));

        // media play page: delete a list; its files go with it
        plays.Delete(all[0]);
        Assert.Equal("Evening", Assert.Single(plays.All()).Name);
        Assert.Empty(container.Resolve<IFilePlayFileService>().GetByTaskId(morning.Id));
        // the list deleted meanwhile: the edit is rolled back, nothing is written, and the caller is told
        Assert.ThrowsAny<Exception>(() => plays.Update(new MediaPlayList { Id = morning.Id, Name = "Gone", Files = Files("e.mp3") }));
        Assert.Equal("Evening", Assert.Single(plays.All()).Name);
    }

    [Fact]
    public void RepositoryWritesQueuedUpdatesAndCountsFilteredPages()
    {
        var container = TestDatabase.Create();
        var libs = container.Resolve<IRepositoryFactory>().CreateRepository<MediaLib>(container.Resolve<Context>());
        foreach (var name in new[] { "a", "b", "c" })
            libs.Add(new MediaLib { Name = name, Path = "/data/" + name, UserId = 1 });

        // an update queued with isSave false is written by the next SaveChanges
        var b = libs.FirstOrDefault(l => l.Name == "b");
        b.Path = "/data/b2";
        libs.Update(b, false);
        libs.SaveChanges();
        Assert.Equal("/data/b2", libs.FirstOrDefault(l => l.Name == "b").Path);

        // a page of a filtered query counts the rows that match (3), not the whole table (with the 2 defaults)
        Expression<Func<MediaLib, bool>> mine = l => l.UserId == 1;
        Assert.Equal(new[] { "c" }, libs.Where(mine, l => l.Id, 2, 2, out int count).Select(l => l.Name));
        Assert.Equal(3, count);
        Assert.Equal(new[] { "c", "b" }, libs.Where(mine.Compile(), l => l.Id, 1, 2, out count, true).Select(l => l.Name));
        Assert.Equal(3, count);
    }

    private static List<MediaPlayFile> Files(params string[] names)
        => names.Select(n => new MediaPlayFile { FileName = n, FilePath = "/data/" + n, TotalTime = TimeSpan.FromSeconds(65) }).ToList();

    [Fact]
    public void KeepsTextsAndBroadcastStudioLists()
    {
        var container = TestDatabase.Create();
        var texts = container.Resolve<ITextService>();
        var hello = texts.Add(new Text { Name = "Hello", TextPart = "Good morning", Rate = 0, Voice = "zh-CN" });
        texts.Add(new Text { Name = "Bye", TextPart = "Good night", Rate = 1, Voice = "en-US" });
        texts.Save(new Text { Id = hello.Id, TextPart = "Good day", Rate = 2, Voice = "en-US" });
        texts.Save(new Text { Id = 999, TextPart = "Lost" });   // no such text: nothing is written
        Assert.Equal(new[] { "Bye:Good night", "Hello:Good day" }, texts.GetAll().Select(t => t.Name + ":" + t.TextPart).OrderBy(s => s));
        Assert.True(texts.Delete(hello));
        Assert.Equal("Bye", Assert.Single(container.Resolve<ITextService>().GetAll()).Name);

        // broadcast studio lists: the three services resolve over the one context that holds them
        Assert.NotNull(container.Resolve<IBroadcastStudioService>());
        Assert.NotNull(container.Resolve<IBroadcastStudioFileService>());
        Assert.NotNull(container.Resolve<IBroadcastStudioTermService>());
        var context = container.Resolve<Context>();
        foreach (var name in new[] { "News", "Music" })
        {
            var studio = new TextPlay { Name = name, Volume = 60 };
            studio.Files.Add(new TextPlayFile { FileName = name + "1.mp3", FilePath = "/data/" + name + "1.mp3" });
            studio.Files.Add(new TextPlayFile { FileName = name + "2.mp3", FilePath = "/data/" + name + "2.mp3" });
            studio.Terms.Add(new TextPlayTerm { TermName = "Hall", TermIp = "127.0.0.1" });
            context.Add(studio);
        }
        context.SaveChanges();
        var news = context.Set<TextPlay>().AsNoTracking().Include(s => s.Files).Include(s => s.Terms).Single(s => s.Name == "News");
        Assert.Equal(new[] { "News1.mp3", "News2.mp3" }, news.Files.Select(f => f.FileName).OrderBy(n => n));
        Assert.All(news.Files, f => Assert.Equal(news.Id, f.BroadcastStudioId));
        Assert.Equal("Hall", Assert.Single(news.Terms).TermName);
    }

    [Fact]
    public void DatabaseFileIsEncrypted()
    {
        TestDatabase.Create().Resolve<ILocalSavedUserService>().SaveOrUpdate("admin", "ZW5jMQ==");
        SqliteConnection.ClearAllPools();
        var header = File.ReadAllBytes(TestDatabase.FilePath).Take(16).ToArray();
        Assert.NotEqual("SQLite format 3\0", System.Text.Encoding.ASCII.GetString(header));

        using var plain = new SqliteConnection($"Data Source={TestDatabase.FilePath};Mode=ReadOnly");
        plain.Open();
        using var command = plain.CreateCommand();
        command.CommandText = "SELECT name FROM user";
        Assert.Equal(26, Assert.Throws<SqliteException>(() => command.ExecuteScalar()).SqliteErrorCode);   // SQLITE_NOTADB
    }
}
