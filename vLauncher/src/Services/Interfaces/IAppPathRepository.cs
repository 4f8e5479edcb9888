/*
 * Per-application install folder lookup, set and removal, keyed by application id.
 */
namespace vLauncher.Services.Interfaces;

public interface IAppPathRepository
{
    string GetAppPath(string appId);

    void SetAppPath(string appId, string path);

    void RemoveAppPath(string appId);
}
