using DrareVik.Client.Database.Entity;
using Microsoft.EntityFrameworkCore;

namespace DrareVik.Client.Database.Impl;

/// <summary>
/// The client's local database: one set per entity the services use.
/// </summary>
public class ClientContext : Context
{
    public ClientContext(DbContextOptions<ClientContext> options) : base(options) { }

    public DbSet<LocalSavedUser> LocalSavedUsers { get; set; }
    public DbSet<ServerIP> ServerIPs { get; set; }
    public DbSet<MediaLib> MediaLibs { get; set; }
    public DbSet<MediaPlayList> MediaPlayLists { get; set; }
    public DbSet<MediaPlayFile> MediaPlayFiles { get; set; }
    public DbSet<MediaPlayTerm> MediaPlayTerms { get; set; }
    public DbSet<TextPlay> TextPlays { get; set; }
    public DbSet<TextPlayFile> TextPlayFiles { get; set; }
    public DbSet<TextPlayTerm> TextPlayTerms { get; set; }
    public DbSet<Text> Texts { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // text_play_file.text_play_id (BroadcastStudioId) holds the owning TextPlay's key.
        modelBuilder.Entity<TextPlay>().HasMany(t => t.Files).WithOne().HasForeignKey(f => f.BroadcastStudioId);
        // Ids 1 and 2 are the default libraries (the local media page lets neither be edited nor deleted), made with the
        // database file, so that what a user adds starts at Id 3.
        modelBuilder.Entity<MediaLib>().HasData(
            new MediaLib { Id = 1, Name = "Windows Media", Path = @"C:\Windows\Media" },
            new MediaLib { Id = 2, Name = "Public Music", Path = @"C:\Users\Public\Music" });
    }
}
