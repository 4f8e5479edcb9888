using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using vCloudPublics.DTOs;
using vLauncher.Models;
using vLauncher.Models.Database;
using vLauncher.Services;
using vLauncher.Services.Interfaces;
using vLauncher.Services.Repositories.Interfaces;

namespace vLauncher.ViewModels;

/// <summary>
/// The applications of the active profile's groups, one card each. Unless offline, the groups and
/// their applications are first brought from the backend into the database.
/// </summary>
public partial class AppGridViewModel : ObservableObject
{
    private readonly IOnlineModeManager _onlineModeManager;
    private readonly ILauncherBackendApi _launcherBackendApi;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IMapper _mapper;
    private readonly ILauncherSvnClient _svnClient;
    private readonly ICloudResourceManager _cloudResourceManager;

    /// <summary>
    /// Assigned once, complete: the grid redraws only when its source is replaced.
    /// </summary>
    [ObservableProperty]
    private IEnumerable<AppViewModel2> applications = Array.Empty<AppViewModel2>();

    public event EventHandler? AppGridReady;

    public AppGridViewModel(IOnlineModeManager onlineModeManager,
        ILauncherBackendApi launcherBackendApi,
        IUnitOfWork unitOfWork,
        IMapper mapper,
        ILauncherSvnClient svnClient,
        ICloudResourceManager cloudResourceManager)
    {
        _onlineModeManager = onlineModeManager;
        _launcherBackendApi = launcherBackendApi;
        _unitOfWork = unitOfWork;
        _mapper = mapper;
        _svnClient = svnClient;
        _cloudResourceManager = cloudResourceManager;

        TimedUpdateManager.GlobalTimedUpdate += (sender, e) =>
        {
            foreach (var application in Applications)
                application.SyncApp();
        };
    }

    /// <summary>
    /// Started by the library view once it listens to AppGridReady.
    /// </summary>
    public async Task LoadApplicationsAsync()
    {
        await SyncLibraryAsync();

        var userProfile = _unitOfWork.UserProfileManager.GetActiveUser();
        var viewModels = new List<AppViewModel2>();
        foreach (var application in userProfile?.Groups.SelectMany(group => group.Applications).Distinct() ?? [])
        {
            var viewModel = new AppViewModel2(new AppModel2(application, userProfile!, _svnClient, _unitOfWork),
                _unitOfWork, _launcherBackendApi, _onlineModeManager, _cloudResourceManager);
            await viewModel.InitAsync();
            viewModels.Add(viewModel);
        }

        Applications = viewModels;
        AppGridReady?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Stores the user's groups and their applications, updating rows already stored (their
    /// install path stays) and linking the profile and each group to exactly what the backend
    /// returned; unlinked rows stay. A failed call keeps what is stored.
    /// </summary>
    internal async Task SyncLibraryAsync()
    {
        var userProfile = _unitOfWork.UserProfileManager.GetActiveUser();
        if (_onlineModeManager.OnlineMode == OnlineMode.Offline || userProfile is null)
            return;

        var groupsResult = await _launcherBackendApi.GetAllGroupsForUser();
        if (groupsResult.IsFailure)
            return;

        userProfile.Groups.RemoveAll(group => groupsResult.Value.All(dto => dto.Id != group.Id));
        foreach (var groupDto in groupsResult.Value)
        {
            var group = await StoreAsync(groupDto.Id, groupDto, _unitOfWork.GroupManager);
            if (!userProfile.Groups.Contains(group))
                userProfile.Groups.Add(group);

            var applicationsResult = await _launcherBackendApi.GetAllApplicationsForGroup(groupDto.Id);
            if (applicationsResult.IsFailure)
                continue;

            group.Applications.RemoveAll(application => applicationsResult.Value.All(dto => dto.Id != application.Id));
            foreach (var applicationDto in applicationsResult.Value)
            {
                var application = await StoreAsync(applicationDto.Id, applicationDto, _unitOfWork.ApplicationManager);
                application.PreviewImage = applicationDto.PreviewImage is null
                    ? null
                    : await StoreAsync(applicationDto.PreviewImage.Id, applicationDto.PreviewImage, _unitOfWork.ImageManager);
                if (!group.Applications.Contains(application))
                    group.Applications.Add(application);
            }
        }

        await _unitOfWork.SaveChangesAsync();
    }

    // Maps the DTO onto the stored row with that id, or onto a new row that is then added.
    private async Task<T> StoreAsync<T>(string id, object dto, IManager<T> manager) where T : class
    {
        var entity = await manager.FindByIdAsync(id);
        if (entity is not null)
            return (T)_mapper.Map(dto, entity, dto.GetType(), typeof(T));

        entity = (T)_mapper.Map(dto, dto.GetType(), typeof(T));
        await manager.CreateAsync(entity);
        return entity;
    }
}
