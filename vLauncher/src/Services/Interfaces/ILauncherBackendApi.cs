/*
 * Backend calls for groups, a group's applications, one application, its screenshot share and the
 * user profile. Each returns a Result whose failure carries a BackendErrorKind, which callers test
 * with IsFailure.
 */
using CSharpFunctionalExtensions;
using vCloudPublics.DTOs;
using vLauncher.Models;

namespace vLauncher.Services.Interfaces;

public interface ILauncherBackendApi
{
    Task<Result<List<ApplicationDTO>, Error<BackendErrorKind>>> GetAllApplicationsForGroup(string groupId);

    Task<Result<List<GroupConfigDTO>, Error<BackendErrorKind>>> GetAllGroupsForUser();

    Task<Result<ApplicationDTO, Error<BackendErrorKind>>> GetApplication(string applicationId);

    Task<Result<StringResponse, Error<BackendErrorKind>>> GetScreenshotShareForApplication(string applicationId);

    Task<Result<ReadUserProfileDTO, Error<BackendErrorKind>>> GetUserProfile();
}
