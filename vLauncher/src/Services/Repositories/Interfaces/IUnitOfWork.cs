/*
 * The four entity managers plus one save that commits their pending changes and returns the rows
 * written.
 */
namespace vLauncher.Services.Repositories.Interfaces;

public interface IUnitOfWork
{
    IUserProfileManager UserProfileManager { get; }
    IImageManager ImageManager { get; }
    IGroupManager GroupManager { get; }
    IApplicationManager ApplicationManager { get; }

    int SaveChanges();

    Task<int> SaveChangesAsync();
}
