/*
 * Concrete managers for user profiles, images, groups and applications. Only the profile manager
 * adds anything to the shared base.
 */
using vLauncher.Models.Database;
using vLauncher.Services.Repositories.Interfaces;

namespace vLauncher.Services.Repositories;

internal class UserProfileManager : Manager<UserProfile>, IUserProfileManager
{
    public UserProfileManager(ApplicationDbContext context) : base(context)
    {
    }

    /// <summary>
    /// Takes the first active profile; if several rows are active, which one is returned depends on
    /// database order.
    /// </summary>
    public UserProfile? GetActiveUser() => Entities.FirstOrDefault(userProfile => userProfile.IsActive);

    public void SetActiveUser(UserProfile userProfile)
    {
        // Each other active profile is loaded, tracked and cleared in memory. Nothing is written
        // until the unit of work saves.
        foreach (var activeProfile in Entities.Where(profile => profile.IsActive && profile.Id != userProfile.Id))
            activeProfile.IsActive = false;

        userProfile.IsActive = true;
    }
}

internal class ImageManager : Manager<Image>, IImageManager
{
    public ImageManager(ApplicationDbContext context) : base(context)
    {
    }
}

internal class GroupManager : Manager<Group>, IGroupManager
{
    public GroupManager(ApplicationDbContext context) : base(context)
    {
    }
}

internal class ApplicationManager : Manager<TelnoriaApplication>, IApplicationManager
{
    public ApplicationManager(ApplicationDbContext context) : base(context)
    {
    }
}
