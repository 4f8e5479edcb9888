using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace vLauncher.Models.Database
{
    /// <summary>
    /// Lets the EF tools build the context to create migrations, without starting the app.
    /// </summary>
    internal class ApplicationDbContextFactory : IDesignTimeDbContextFactory<ApplicationDbContext>
    {
        public ApplicationDbContext CreateDbContext(string[] args) =>
            new(new DbContextOptionsBuilder<ApplicationDbContext>().UseSqlite("Filename=design.sqlite").Options);
    }
}
