/*
 * Resolves an image id to a local file. It finds the image row through the unit of work and reuses
 * its LocalPath while that file still exists. Otherwise it downloads Href, writes the bytes under
 * Images in the app data folder, and records the new path on the row before saving.
 */
using System.IO;
using System.Net.Http;
using vLauncher.Services.Interfaces;
using vLauncher.Services.Repositories.Interfaces;

namespace vLauncher.Services;

/// <summary>
/// Downloads an image once into the app data folder and serves the local file afterwards.
/// </summary>
internal class CloudResourceManager : ICloudResourceManager
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IUnitOfWork _unitOfWork;

    public CloudResourceManager(IHttpClientFactory httpClientFactory, IUnitOfWork unitOfWork)
    {
        _httpClientFactory = httpClientFactory;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Null when no image has that id or its download fails.
    /// </summary>
    public async Task<string?> GetImagePathAsync(string imageId)
    {
        if (string.IsNullOrEmpty(imageId))
            return null;

        var image = await _unitOfWork.ImageManager.FindByIdAsync(imageId);
        if (image is null)
            return null;

        // If a stored path's file has been deleted, the code falls through to a fresh download
        // that overwrites LocalPath.
        if (!string.IsNullOrEmpty(image.LocalPath) && File.Exists(image.LocalPath))
            return image.LocalPath;

        try
        {
            using var client = _httpClientFactory.CreateClient(nameof(CloudResourceManager));
            var content = await client.GetByteArrayAsync(image.Href);

            var folder = Path.Combine(App.AppDataPath, "Images");
            Directory.CreateDirectory(folder);
            // The file name is the image id plus the extension of the URL's path, so id abc with
            // an Href whose path ends in /pic.png gives abc.png. A relative Href makes the Uri
            // constructor throw into the catch below.
            var path = Path.Combine(folder, image.Id + Path.GetExtension(new Uri(image.Href).AbsolutePath));
            await File.WriteAllBytesAsync(path, content);

            image.LocalPath = path;
            _unitOfWork.ImageManager.Update(image);
            await _unitOfWork.SaveChangesAsync();
            return path;
        }
        catch (Exception exception)
        {
            Serilog.Log.Error(exception, $"Error on image download: {exception.Message}");
            return null;
        }
    }
}
