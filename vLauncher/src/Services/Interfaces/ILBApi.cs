/*
 * Older LB calls: user config, screenshot share per application, and raw ping.
 */
using System.Net.Http;
using vCloudPublics.DTOs;

namespace vLauncher.Services.Interfaces;

public interface ILBApi
{
    Task<UserConfigDTO?> GetUserConfig();

    Task<string?> GetScreenshotShareForApplication(string appId);

    HttpResponseMessage Ping();
}
