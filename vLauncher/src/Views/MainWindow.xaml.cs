using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using vLauncher.ViewModels;

namespace vLauncher.Views;

/// <summary>
/// The one application window; it shows whichever screen the view model holds.
/// </summary>
public partial class MainWindow : Window
{
    private readonly MainWindowViewModel _viewModel;
    private readonly IServiceProvider _services;

    /// <summary>
    /// Lets view models navigate without holding a reference to the window.
    /// </summary>
    public static MainWindow Instance { get; private set; }

    public MainWindow(MainWindowViewModel viewModel, IServiceProvider services)
    {
        InitializeComponent();
        Instance = this;
        _viewModel = viewModel;
        _services = services;
        DataContext = viewModel;

        Navigate<LogIn>();
    }

    /// <summary>
    /// Resolves a fresh screen from the container and shows it; callers may be on any thread.
    /// </summary>
    public void Navigate<T>() where T : UserControl
    {
        Dispatcher.Invoke(() => _viewModel.CurrentView = _services.GetRequiredService<T>());
    }
}
