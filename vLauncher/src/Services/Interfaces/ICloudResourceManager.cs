/*
 * Turns an image id into a local file path, or null.
 */
namespace vLauncher.Services.Interfaces;

public interface ICloudResourceManager
{
    Task<string?> GetImagePathAsync(string imageId);
}
