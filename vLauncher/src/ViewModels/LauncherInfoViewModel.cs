/*
 * Backs a launcher info panel. It tracks whether the panel and an update notification are shown,
 * and exposes commands to close the panel, show version info and start an update. Each property
 * setter raises PropertyChanged only when the value actually changes, so bindings are not notified
 * needlessly. The update state is read from Updater once, in the constructor, so the notification
 * does not follow later changes. Starting an update hands control to the updater UI and then shuts
 * this application down.
 */
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using vLauncher.Commands;
using vLauncher.Helpers;
using vLauncher.Services;
using vLauncher.Views.ModalBoxes;

namespace vLauncher.ViewModels;

public class LauncherInfoViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// The panel starts hidden and is opened only through ToggleVisibility.
    /// </summary>
    private Visibility visibility = Visibility.Hidden;
    private Visibility notificationVisibility;
    private ICommand clickedOutsideCommand;
    private ICommand updateCommand;
    private ICommand aboutCommand;

    public event PropertyChangedEventHandler? PropertyChanged;
    private void RaisePropertyChanged(string property)
    {
        PropertyChanged?.Invoke(this, new(property));
    }

    public Visibility Visibility
    {
        get => visibility;
        private set
        {
            if (visibility != value)
            {
                visibility = value;
                RaisePropertyChanged(nameof(Visibility));
            }
        }
    }
    public Visibility NotificationVisibility
    {
        get => notificationVisibility;
        private set
        {
            if (notificationVisibility != value)
            {
                notificationVisibility = value;
                RaisePropertyChanged(nameof(NotificationVisibility));
            }
        }
    }


    public ICommand ClickedOutsideCommand
    {
        get => clickedOutsideCommand;
        private set
        {
            if (clickedOutsideCommand != value)
            {
                clickedOutsideCommand = value;
                RaisePropertyChanged(nameof(ClickedOutsideCommand));
            }
        }
    }

    public ICommand UpdateCommand
    {
        get => updateCommand;
        private set
        {
            if (updateCommand != value)
            {
                updateCommand = value;
                RaisePropertyChanged(nameof(UpdateCommand));
            }
        }
    }
    public ICommand AboutCommand
    {
        get => aboutCommand;
        private set
        {
            if (aboutCommand != value)
            {
                aboutCommand = value;
                RaisePropertyChanged(nameof(AboutCommand));
            }
        }
    }

    public LauncherInfoViewModel()
    {
        // This is evaluated once per instance, so the notification shows the update state at
        // construction time.
        if (Updater.UpdateExists)
            NotificationVisibility = Visibility.Visible;
        else
            NotificationVisibility = Visibility.Hidden;

        // Clicking outside only ever hides the panel and never reopens it.
        ClickedOutsideCommand = new Command(() => Visibility = Visibility.Hidden);
        AboutCommand = new Command(About);
        UpdateCommand = new Command(Update, CanUpdate);

    }

    /// <summary>
    /// Collapsed is treated like Hidden, so both states open the panel.
    /// </summary>
    public void ToggleVisibility()
    {
        switch (Visibility)
        {
            // Close
            case Visibility.Visible:
                Visibility = Visibility.Hidden;
                break;
            // Open
            case Visibility.Hidden:
                Visibility = Visibility.Visible;
                break;
            case Visibility.Collapsed:
                Visibility = Visibility.Visible;
                break;
            default: break;
        }
    }

    /// <summary>
    /// Mirrors Updater.UpdateExists, the same flag the constructor uses for the notification.
    /// </summary>
    private bool CanUpdate()
    {
        return Updater.UpdateExists;
    }

    /// <summary>
    /// The updater UI is launched before Application.Current.Shutdown ends this application.
    /// </summary>
    private void Update()
    {
        Updater.LaunchUpdaterUI();
        Application.Current.Shutdown();
    }

    private void About()
    {
        // GetEntryAssembly can return null, so the name and version are read with null-conditional
        // access. A missing name leaves only the separating space in the message text.
        var name = Assembly.GetEntryAssembly()?.GetName();
        ModalBoxDialogs.ShowMessageModalBox($"{name?.Name} {name?.Version}", "Über", ModalBoxButtons.Yes, ModalBoxType.Info, "Ok", "");
    }
}
