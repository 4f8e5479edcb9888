/*
 * Holds the four managers passed to its constructor and forwards both save methods to the context.
 * The managers' changes reach the database only if they were built on this same context instance.
 */
using vLauncher.Models.Database;
using vLauncher.Services.Repositories.Interfaces;

namespace vLauncher.Services.Repositories;

/// <summary>
/// The managers of one scope share its ApplicationDbContext, so one save writes all their changes.
/// </summary>
internal class UnitOfWork : IUnitOfWork
{
    private readonly ApplicationDbContext _context;

    public UnitOfWork(ApplicationDbContext context,
        IUserProfileManager userProfileManager,
        IImageManager imageManager,
        IGroupManager groupManager,
        IApplicationManager applicationManager)
    {
        _context = context;
        UserProfileManager = userProfileManager;
        ImageManager = imageManager;
        GroupManager = groupManager;
        ApplicationManager = applicationManager;
    }

    public IUserProfileManager UserProfileManager { get; }
    public IImageManager ImageManager { get; }
    public IGroupManager GroupManager { get; }
    public IApplicationManager ApplicationManager { get; }

    /// <summary>
    /// Returns the number of state entries written, which is 0 when nothing is pending.
    /// </summary>
    public int SaveChanges() => _context.SaveChanges();

    public Task<int> SaveChangesAsync() => _context.SaveChangesAsync();
}
