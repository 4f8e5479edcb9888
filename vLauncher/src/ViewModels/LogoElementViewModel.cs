namespace vLauncher.ViewModels;

/// <summary>
/// The logo opens the launcher info panel and shows its update notice.
/// </summary>
public class LogoElementViewModel : ViewModelBase
{
    public LogoElementViewModel(LauncherInfoViewModel launcherInfo)
    {
        LauncherInfo = launcherInfo;
    }

    public LauncherInfoViewModel LauncherInfo { get; }
}
