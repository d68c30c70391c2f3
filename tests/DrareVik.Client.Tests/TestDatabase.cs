using DrareVik.Client.Database;
using Microsoft.Data.Sqlite;
using Prism.Ioc;

namespace DrareVik.Client.Tests;

/// <summary>
/// A container with ServiceModule's registrations over a new, empty database file at the path the program
/// uses (Database/Client-Database.db under the test bin folder), its tables made as App.xaml.cs makes them.
/// Tests using it belong to [Collection("Database")].
/// </summary>
public static class TestDatabase
{
    public static readonly string FilePath = AppDomain.CurrentDomain.BaseDirectory + "Database/Client-Database.db";

    public static Container Create()
    {
        SqliteConnection.ClearAllPools();
        Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Database");
        File.Delete(FilePath);
        var container = new Container();
        new ServiceModule().RegisterTypes(container);
        container.Resolve<Context>().Database.EnsureCreated();
        return container;
    }
}
