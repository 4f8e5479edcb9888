/*
 * Entity Framework Core context for the launcher's local data: user profiles, groups, images,
 * applications and OpenID tokens. The constructor applies pending migrations whenever a context is
 * created, so the schema is current before any query runs. OnModelCreating declares two
 * many-to-many links: profiles with groups, and applications with groups.
 */
using Microsoft.EntityFrameworkCore;

namespace vLauncher.Models.Database
{
    internal class ApplicationDbContext : DbContext
    {
        public DbSet<UserProfile> UserProfiles { get; set; }
        public DbSet<Group> Groups { get; set; }
        public DbSet<Image> Images { get; set; }
        public DbSet<TelnoriaApplication> Applications { get; set; }
        public DbSet<OpenIdToken> Tokens { get; set; }

        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options)
        {
            // Migrates only when migrations are pending, so later contexts skip the migration
            // step.
            if (Database.GetPendingMigrations().Count() > 0)
            {
                Database.Migrate();
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // Each many-to-many link is configured from both sides with the same pair of
            // navigations.
            modelBuilder.Entity<UserProfile>()
                .HasMany(userProfile => userProfile.Groups)
                .WithMany(group => group.Members);

            modelBuilder.Entity<Group>()
                .HasMany(group => group.Members)
                .WithMany(member => member.Groups);

            modelBuilder.Entity<TelnoriaApplication>()
                .HasMany(application => application.Groups)
                .WithMany(group => group.Applications);

            modelBuilder.Entity<Group>()
                .HasMany(group => group.Applications)
                .WithMany(application => application.Groups);
        }
    }
}
