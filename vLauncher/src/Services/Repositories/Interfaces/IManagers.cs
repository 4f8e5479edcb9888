using vLauncher.Models.Database;

namespace vLauncher.Services.Repositories.Interfaces;

public interface IUserProfileManager : IManager<UserProfile>
{
    UserProfile? GetActiveUser();

    /// <summary>
    /// Leaves the given profile the only active one.
    /// </summary>
    void SetActiveUser(UserProfile userProfile);
}

public interface IImageManager : IManager<Image>
{
}

public interface IGroupManager : IManager<Group>
{
}

public interface IApplicationManager : IManager<TelnoriaApplication>
{
}
