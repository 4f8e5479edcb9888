using System.Windows;
using System.Windows.Input;
using vLauncher.Helpers;
using vLauncher.Resources;

namespace vLauncher.Views.ModalBoxes;

/// <summary>
/// Full-screen dialog host: callers put their control into ModalContent and bind the commands.
/// </summary>
public partial class ModalBox : Window
{
    public static readonly DependencyProperty ConfirmationCommandSource =
        DependencyProperty.Register("ConfirmationCommand", typeof(ICommand), typeof(ModalBox),
            new PropertyMetadata(null, OnConfirmationCommandChanged));

    public static readonly DependencyProperty CancellationCommandSource =
        DependencyProperty.Register("CancellationCommand", typeof(ICommand), typeof(ModalBox),
            new PropertyMetadata(null, OnCancellationCommandChanged));

    public static readonly DependencyProperty ModalTypeSource =
        DependencyProperty.Register("ModalType", typeof(ModalBoxType), typeof(ModalBox),
            new PropertyMetadata(ModalBoxType.Info, OnModalTypeChanged));

    /// <summary>
    /// Raised on every open and close, so screens can blur themselves behind the box.
    /// </summary>
    public static readonly RoutedEvent ModalBoxOpenedEvent = EventManager.RegisterRoutedEvent(
        "ModalBoxOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ModalBox));

    public static readonly RoutedEvent ModalBoxClosedEvent = EventManager.RegisterRoutedEvent(
        "ModalBoxClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ModalBox));

    public ModalBox()
    {
        InitializeComponent();

        // Owning the main window keeps the box above it; it cannot own itself or an unshown window.
        var main = Application.Current?.MainWindow;
        if (main != null && main != this && main.IsLoaded)
            Owner = main;

        Loaded += (sender, args) => RaiseEvent(new RoutedEventArgs(ModalBoxOpenedEvent));
        Closed += (sender, args) => RaiseEvent(new RoutedEventArgs(ModalBoxClosedEvent));
    }

    public ICommand ConfirmationCommand
    {
        get => (ICommand)GetValue(ConfirmationCommandSource);
        set => SetValue(ConfirmationCommandSource, value);
    }

    public ICommand CancellationCommand
    {
        get => (ICommand)GetValue(CancellationCommandSource);
        set => SetValue(CancellationCommandSource, value);
    }

    public ModalBoxType ModalType
    {
        get => (ModalBoxType)GetValue(ModalTypeSource);
        set => SetValue(ModalTypeSource, value);
    }

    // A button without a command is hidden, so a box shows only the choices it offers.
    private static void OnConfirmationCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var box = (ModalBox)d;
        box.ConfirmButton.Command = e.NewValue as ICommand;
        box.ConfirmButton.Visibility = e.NewValue is null ? Visibility.Collapsed : Visibility.Visible;
    }

    private static void OnCancellationCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var box = (ModalBox)d;
        box.CancelButton.Command = e.NewValue as ICommand;
        box.CancelButton.Visibility = e.NewValue is null ? Visibility.Collapsed : Visibility.Visible;
    }

    private static void OnModalTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var box = (ModalBox)d;
        box.Frame.BorderBrush = (ModalBoxType)e.NewValue == ModalBoxType.Warning
            ? TelnoriaColors.vRed
            : TelnoriaColors.vLightGrey;
    }
}
