using System.Windows.Input;
using vLauncher.Commands;
using vLauncher.Services.Interfaces;
using vLauncher.Views.ModalBoxes;

namespace vLauncher.ViewModels;

/// <summary>
/// Holds no state; both commands are built once and capture their dependencies in closures.
/// </summary>
public class ProfilePanelViewModel : ViewModelBase
{
    public ProfilePanelViewModel(ILoginManagerv2 loginManager, ISettings settings, IConnectionTester connectionTester)
    {
        LogoutCommand = new Command(loginManager.LogOut);
        SettingsCommand = new Command(() =>
        {
            // The connection test runs only after the settings box returns.
            ModalBoxDialogs.ShowSettingsModalBox(settings);
            // A changed proxy changes what can be reached.
            connectionTester.TestConnection();
        });
    }

    public ICommand LogoutCommand { get; }

    public ICommand SettingsCommand { get; }
}
