using AutoMapper;
using IdentityModel.Client;
using vLauncher.Models.Database;
using vLauncherBackendApi.DTOs;
using AppInfo = vLauncher.Models.AppInfo;

namespace vLauncher.Profiles;

/// <summary>
/// AutoMapper profile from backend DTOs and token responses to local records; members not
/// configured here map by matching name.
/// </summary>
internal class LauncherApiProfile : Profile 
{
    public LauncherApiProfile()
    {
        CreateMap<UserProfileDTO, UserProfile>();

        // The SVN access fields sit in a nested object on the DTO and are flattened onto the
        // group.
        CreateMap<GroupDTO, Group>()
            .ForMember(dest => dest.SvnServerUri, opt => opt.MapFrom(src => src.SvnAccess.SvnServerURI))
            .ForMember(dest => dest.SvnUsername, opt => opt.MapFrom(src => src.SvnAccess.SvnUserName))
            .ForMember(dest => dest.SvnPassword, opt => opt.MapFrom(src => src.SvnAccess.SvnPassword));

        CreateMap<ImageDTO, Image>();

        CreateMap<ApplicationDTO, TelnoriaApplication>();

        CreateMap<TokenResponse, OpenIdToken>()
            .ForMember(dest => dest.ExpiryTime, opt => opt.MapFrom(src => DateTime.Now.AddSeconds(src.ExpiresIn)));

        CreateMap<TelnoriaApplication, AppInfo>();

    }
}
