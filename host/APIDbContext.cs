/*
 * Entity Framework Core context for the site's tables: application clients, payments, login
 * providers, mystery codes, user relationships, users and roles. The host registers it on SQLite
 * and also as the plain DbContext that repositories take, so the repositories of one request share
 * this scoped instance.
 */
using Microsoft.EntityFrameworkCore;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Site.User;
using Volo.Abp.Data;
using Volo.Abp.Identity;

namespace QuaviNia.XTime.DouYin.API;

public class APIDbContext : DbContext
{
    public APIDbContext(DbContextOptions<APIDbContext> options) : base(options)
    {
    }

    public DbSet<ApplicationClients> ApplicationClients => Set<ApplicationClients>();

    public DbSet<Payments> Payments => Set<Payments>();

    public DbSet<UserLoginProviders> UserLoginProviders => Set<UserLoginProviders>();

    public DbSet<MysteryCodes> MysteryCodes => Set<MysteryCodes>();

    public DbSet<UserRelationships> UserRelationships => Set<UserRelationships>();

    public DbSet<IdentityUser> Users => Set<IdentityUser>();

    public DbSet<IdentityRole> Roles => Set<IdentityRole>();

    /// <summary>
    /// Extra properties are stored as JSON text, as the role id list is by EF Core itself.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // JsonHelper gives null for null or blank column text, so such a row loads with an empty
        // dictionary instead of null.
        modelBuilder.Entity<IdentityUser>().Property(user => user.ExtraProperties).HasConversion(
            properties => JsonHelper.SerializeObject(properties),
            json => JsonHelper.Deserialize<ExtraPropertyDictionary>(json) ?? new ExtraPropertyDictionary());
    }
}
