/*
 * Prism module that wires up the client database layer. It registers the context, the repository
 * factory and every data service with scoped lifetime, then adds the SQLite-backed ClientContext
 * to the service collection. FilePlayService takes ClientContext while the other services take
 * Context, so both registrations are needed.
 */
using System;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Prism.Ioc;
using Prism.Modularity;
using DrareVik.Client.Database.Impl;
using DrareVik.Client.Database.Repository;
using DrareVik.Client.Database.Repository.Impl;
using DrareVik.Client.Database.Service;
using DrareVik.Client.Database.Service.Impl;

using ILocalSavedUserService = DrareVik.Client.Database.Service.ILocalSavedUserService;
using LocalSavedUserService = DrareVik.Client.Database.Service.Impl.LocalSavedUserService;

namespace DrareVik.Client.Database;

public class ServiceModule : IModule
{
    /// <summary>
    /// Nothing runs after initialization; all the work happens in RegisterTypes.
    /// </summary>
    public void OnInitialized(IContainerProvider containerProvider) { }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterScoped<ClientContext>();// Ҫע⣬ContextĿͻServerʹ
        containerRegistry.RegisterScoped<Context, ClientContext>();

        containerRegistry.RegisterScoped<IRepositoryFactory, RepositoryFactory>();
        containerRegistry.RegisterScoped<ILocalSavedUserService, LocalSavedUserService>();
        containerRegistry.RegisterScoped<IFilePlayService, FilePlayService>();
        containerRegistry.RegisterScoped<IFilePlayFileService, FilePlayFileService>();
        containerRegistry.RegisterScoped<IFilePlayTermService, FilePlayTermService>();
        containerRegistry.RegisterScoped<IBroadcastStudioService, BroadcastStudioService>();
        containerRegistry.RegisterScoped<IBroadcastStudioFileService, BroadcastStudioFileService>();
        containerRegistry.RegisterScoped<IBroadcastStudioTermService, BroadcastStudioTermService>();
        containerRegistry.RegisterScoped<IMediaLibService, MediaLibService>();
        containerRegistry.RegisterScoped<IServerIPService, ServerIPService>();
        containerRegistry.RegisterScoped<ITextService, TextService>();

        // Hands an IServiceCollection to AddServiceCollections so the context can be registered
        // with the standard AddDbContext extension.
        containerRegistry.RegisterServices(AddServiceCollections);
    }

    /// <summary>
    /// ݿ
    /// </summary>
    private void AddServiceCollections(IServiceCollection services)
    {

        // The database file sits in a Database folder under the application's base directory,
        // which normally ends with a path separator.
        var filePath = AppDomain.CurrentDomain.BaseDirectory + "Database/Client-Database.db";
        // ReadWriteCreate opens the file for reading and writing and creates it when it is
        // missing; the password becomes part of the connection string that ToString builds.
        var connectionStringBuilder = new SqliteConnectionStringBuilder($"Data Source={filePath}")
        {
            Mode = SqliteOpenMode.ReadWriteCreate,
            Password = "<sqlite-password>"
        };
        var connectionString = connectionStringBuilder.ToString();
        // Both the context and its options are scoped, which matches the scoped services that
        // receive the context.
        services.AddDbContext<ClientContext>(options =>
            options.UseSqlite(connectionString),
            ServiceLifetime.Scoped,
            ServiceLifetime.Scoped);
        // Context and ClientContext are one shared instance: the services taking either see the same data.
        services.AddScoped<Context>(provider => provider.GetRequiredService<ClientContext>());
    }
}
