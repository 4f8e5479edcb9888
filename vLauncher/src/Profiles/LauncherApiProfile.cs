using AutoMapper;
using IdentityModel.Client;
using vLauncher.Models.Database;
using vCloudPublics.DTOs;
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
        CreateMap<ReadUserProfileDTO, UserProfile>();

        // The SVN access fields sit in a nested object on the DTO and are flattened onto the
        // group.
        CreateMap<GroupConfigDTO, Group>()
            .ForMember(dest => dest.SvnServerUri, opt => opt.MapFrom(src => src.SvnAccess.SvnServerURI))
            .ForMember(dest => dest.SvnUsername, opt => opt.MapFrom(src => src.SvnAccess.SvnUserName))
            .ForMember(dest => dest.SvnPassword, opt => opt.MapFrom(src => src.SvnAccess.SvnPassword))
            // A group's applications come from their own endpoint and are linked by the library sync.
            .ForMember(dest => dest.Applications, opt => opt.Ignore());

        CreateMap<ImageDTO, Image>();

        // The preview image is linked by the library sync, which reuses an image already stored.
        CreateMap<ApplicationDTO, TelnoriaApplication>()
            .ForMember(dest => dest.Subtitle, opt => opt.MapFrom(src => src.Subtitel))
            .ForMember(dest => dest.PreviewImage, opt => opt.Ignore());

        CreateMap<TokenResponse, OpenIdToken>()
            .ForMember(dest => dest.ExpiryTime, opt => opt.MapFrom(src => DateTime.Now.AddSeconds(src.ExpiresIn)));

        CreateMap<TelnoriaApplication, AppInfo>();

    }
}
