using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using vLauncher.Services.Interfaces;
using vLauncher.Services.Repositories.Interfaces;
using vLauncher.Views;

namespace vLauncher.ViewModels;

/// <summary>
/// Holds the view the main window shows. A sign-out also ends the stored session, so the next
/// start asks to sign in again.
/// </summary>
public partial class MainWindowViewModel : ObservableObject
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly ITokenManager _tokenManager;

    [ObservableProperty]
    private UserControl? currentView;

    public MainWindowViewModel(ILoginManagerv2 loginManager, IUnitOfWork unitOfWork, ITokenManager tokenManager)
    {
        _unitOfWork = unitOfWork;
        _tokenManager = tokenManager;
        loginManager.LogoutOccured += OnLogout;
    }

    private async void OnLogout(object? sender, EventArgs e)
    {
        await EndSessionAsync();
        MainWindow.Instance.Navigate<LogIn>();
    }

    internal async Task EndSessionAsync()
    {
        var activeUser = _unitOfWork.UserProfileManager.GetActiveUser();
        if (activeUser is not null)
        {
            activeUser.IsActive = false;
            await _unitOfWork.SaveChangesAsync();
        }

        await _tokenManager.Remove();
    }
}
