using vCloudPublics.DTOs;
using vLauncher.Models;
using vLauncher.Models.Database;

namespace vLauncher.Extensions;

public static class ApplicationExtensions
{
    /// <summary>
    /// Start arguments of an application, in the Key="Value" form of the upload arguments that
    /// the start adds after them.
    /// </summary>
    public static string GetExecutionArgs(this TelnoriaApplication application) => ExecutionArgs(application.FeatureLevel);

    public static string GetExecutionArgs(this AppInfo appInfo) => ExecutionArgs(appInfo.FeatureLevel);

    private static string ExecutionArgs(FeatureLevel featureLevel) => $"FeatureLevel=\"{featureLevel}\"";
}
