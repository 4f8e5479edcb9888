using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace vLauncher.Views;

/// <summary>
/// Checks all apps for updates through the bound command.
/// </summary>
public partial class SyncButton : UserControl
{
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(SyncButton),
            new PropertyMetadata(null, OnCommandChanged));

    public SyncButton()
    {
        InitializeComponent();
    }

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    // Forwarded as-is, so the inner button also follows the command's CanExecute.
    private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        ((SyncButton)d).InternalButton.Command = e.NewValue as ICommand;
}
