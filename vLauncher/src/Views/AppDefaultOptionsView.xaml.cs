/*
 * Shows the options panel for an installed app: its size on disk, its revision state, and buttons
 * for removing it, taking screenshots and updating it. Each dependency property has a change
 * callback that pushes the new value straight into a named element from the XAML. AppState and
 * RevisionNumber share RevisionNumberButton. The state callback sets the button's look, command
 * and text using the current RevisionNumber. The revision callback rewrites only the text, and
 * only for the Outdated and UptoDate states, so the label follows whichever of the two was set
 * last.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;
using Serilog;
using vLauncher.Models;
using vLauncher.Resources;

namespace vLauncher.Views;
/// <summary>
/// Interaktionslogik für AppDefaultOptionsView.xaml
/// </summary>
public partial class AppDefaultOptionsView : UserControl
{
    /// <summary>
    /// Null is the default; the callback ignores null, so the size text stays as it was last set.
    /// </summary>
    public static readonly DependencyProperty SizeOnDiskProperty =
        DependencyProperty.Register(
            "SizeOnDisk",
            typeof(double?),
            typeof(AppDefaultOptionsView),
            new PropertyMetadata(
               null,
               OnSizeOnDiskChanged
               )
        );
    public static readonly DependencyProperty RevisionNumberProperty =
        DependencyProperty.Register(
            "RevisionNumber",
            typeof(int?),
            typeof(AppDefaultOptionsView),
            new PropertyMetadata(
                null,
                OnRevisionNumberChanged
            )
        );

    public static readonly DependencyProperty DeleteCommandProperty =
        DependencyProperty.Register(
            "DeleteCommand",
            typeof(ICommand),
            typeof(AppDefaultOptionsView),
            new PropertyMetadata(
                null, OnDeleteCommandChanged
             )
        );
    public static readonly DependencyProperty LocalScreenshotCommandProperty =
        DependencyProperty.Register(
            "LocalScreenshotCommand",
            typeof(ICommand),
            typeof(AppDefaultOptionsView),
            new PropertyMetadata(
               null, OnLocalScreenshotCommandChanged
             )
        );
    public static readonly DependencyProperty CloudScreenshotCommandProperty =
        DependencyProperty.Register(
            "CloudScreenshotCommand",
            typeof(ICommand),
            typeof(AppDefaultOptionsView),
            new PropertyMetadata(
               null,
               OnCloudScreenshotCommandChanged
             )
        );
    public static readonly DependencyProperty ShowPatchNotesCommandProperty =
        DependencyProperty.Register(
            "ShowPatchNotesCommand",
            typeof(ICommand),
            typeof(AppDefaultOptionsView),
            new PropertyMetadata(
               null,
               ShowPatchNotesCommandChanged
             )
        );
    public static readonly DependencyProperty AppStateProperty =
        DependencyProperty.Register(
            "AppState",
            typeof(AppState?),
            typeof(AppDefaultOptionsView),
            new PropertyMetadata(
                null, OnAppStateChanged
            )
        );


    public static readonly DependencyProperty ContextButtonProperty =
        DependencyProperty.Register(
            "ContextButton",
            typeof(UIElement),
            typeof(AppDefaultOptionsView),
            new PropertyMetadata(
                null,
                OnContextButtonChanged
                )
        );

    public AppDefaultOptionsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The parameter shadows the inherited property, hence this.DataContext.
    /// </summary>
    public AppDefaultOptionsView(object DataContext)
    {
        InitializeComponent();
        this.DataContext = DataContext;
    }
    public double? SizeOnDisk
    {
        get
        {
            return (double?)GetValue(SizeOnDiskProperty);
        }
        set
        {
            SetValue(SizeOnDiskProperty, value);
        }
    }
    private static void OnSizeOnDiskChanged(
        DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as AppDefaultOptionsView;
        // The value is formatted with one decimal in the current culture, so 12.345 shows as 12.3
        // GB, or as 12,3 under a German culture.
        if (e.NewValue is double sizeOnDisk)
        {
            control.SizeOnDiskTextBlock.Text =
                $"Größe auf dem Datenträger: {sizeOnDisk.ToString("0.0")} GB";
        }
    }

    
    public int? RevisionNumber
    {
        get
        {
            return (int?)GetValue(RevisionNumberProperty);
        }
        set
        {
            SetValue(RevisionNumberProperty, value);
        }
    }


    private static void OnRevisionNumberChanged(
        DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as AppDefaultOptionsView;
        if(e.NewValue is int revisionNumber)
        {
            // The text depends on AppState at the moment the revision changes. With state
            // Incomplete or null the button content is left untouched, and OnAppStateChanged fills
            // it in once a state arrives.
            switch (control.AppState)
            {
                case vLauncher.Models.AppState.Outdated:
                    control.RevisionNumberButton.Content = $"Update auf Revision: {revisionNumber}";
                    break;
                case vLauncher.Models.AppState.UptoDate:
                    control.RevisionNumberButton.Content = $"Aktuelle Revision: {revisionNumber}";
                    break;
            }
        }
    }


    public ICommand DeleteCommand
    {
        get
        {
            return (ICommand)GetValue(DeleteCommandProperty);
        }
        set
        {
            SetValue(DeleteCommandProperty, value);
        }
    }
    private static void OnDeleteCommandChanged(
        DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as AppDefaultOptionsView;

        var deleteCommand = e.NewValue as ICommand;
        // SetValue stores a local value, which replaces any binding on the button's Command; a
        // null command simply clears it.
        control.RemoveButton.SetValue(ButtonBase.CommandProperty, deleteCommand);
    }
    public ICommand LocalScreenshotCommand
    {
        get
        {
            return (ICommand)GetValue(LocalScreenshotCommandProperty);
        }
        set
        {
            SetValue(LocalScreenshotCommandProperty, value);
        }
    }
    private static void OnLocalScreenshotCommandChanged(
        DependencyObject d, DependencyPropertyChangedEventArgs e)

    {
        var control = d as AppDefaultOptionsView;

        var localScreenshotCommand = e.NewValue as ICommand;
        control.LocalScreenshotButton.SetValue(ButtonBase.CommandProperty, localScreenshotCommand);
        // The template is chosen once, from CanExecute(null) at the moment the command is
        // assigned; this callback does not follow later CanExecuteChanged notifications.
        // Application.Current.Resources is read directly, so a missing key yields null through the
        // as cast.
        if (localScreenshotCommand != null && localScreenshotCommand.CanExecute(null))
        {
            control.LocalScreenshotButton.Template = Application.Current.Resources["vSquareButtonActive"] as ControlTemplate;
        }
        else
        {
            control.LocalScreenshotButton.Template = Application.Current.Resources["vSquareButtonInactive"] as ControlTemplate;
        }
    }
    public ICommand CloudScreenshotCommand
    {
        get
        {
            return (ICommand)GetValue(CloudScreenshotCommandProperty);
        }
        set
        {
            SetValue(CloudScreenshotCommandProperty, value);
        }
    }
    private static void OnCloudScreenshotCommandChanged(
        DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as AppDefaultOptionsView;

        var cloudScreenshotCommand = e.NewValue as ICommand;
        control.CloudScreenshotButton.SetValue(ButtonBase.CommandProperty, cloudScreenshotCommand);
        // This makes the same choice as for the local screenshot button: the active template when
        // the new command exists and can run with a null parameter, and the inactive template
        // otherwise, including when the command is cleared.
        if (cloudScreenshotCommand != null && cloudScreenshotCommand.CanExecute(null))
        {
            control.CloudScreenshotButton.Template = Application.Current.Resources["vSquareButtonActive"] as ControlTemplate;
        }
        else
        {
            control.CloudScreenshotButton.Template = Application.Current.Resources["vSquareButtonInactive"] as ControlTemplate;
        }
    }

    public ICommand ShowPatchNotesCommand
    {
        get
        {
            return (ICommand)GetValue(ShowPatchNotesCommandProperty);
        }
        set
        {
            SetValue(ShowPatchNotesCommandProperty, value);
        }
    }


    private static void ShowPatchNotesCommandChanged(
     DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        
    }

    public AppState? AppState
    {
        get
        {
            return (AppState?)GetValue(AppStateProperty);
        }
        set
        {
            SetValue(AppStateProperty, value);
        }
    }
    private static void OnAppStateChanged(
        DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as AppDefaultOptionsView;
        // A null state matches no pattern, so the button keeps its previous look and command.
        if(e.NewValue is AppState appState)
        {
            switch (appState)
            {
                case vLauncher.Models.AppState.Outdated:
                    // FindResource searches this control's resources and then upward to the
                    // application, and throws if the key is absent. ClearValue on Cursor undoes
                    // the Arrow cursor set in the UptoDate case, so the cursor from the template
                    // applies again.
                    control.RevisionNumberButton.Template = control.FindResource("vSquareButton") as ControlTemplate;
                    control.RevisionNumberButton.ClearValue(CursorProperty);
                    control.RevisionNumberButton.Foreground = Brushes.White;
                    control.RevisionNumberButton.Content = $"Update auf Revision {control.RevisionNumber}";
                    // The binding path is resolved against the DataContext, so the view model
                    // behind this control must expose UpdateApplicationCommand; otherwise the
                    // binding fails silently and the button has no command.
                    control.RevisionNumberButton.SetBinding(Button.CommandProperty, "UpdateApplicationCommand");
                    break;
                case vLauncher.Models.AppState.UptoDate:
                    control.RevisionNumberButton.Template = control.FindResource("vSquareButtonInactive") as ControlTemplate;
                    // An up-to-date app gets an inactive-looking button with a plain arrow cursor
                    // and grey text.
                    control.RevisionNumberButton.Cursor = Cursors.Arrow;
                    control.RevisionNumberButton.Foreground = TelnoriaColors.vLightGrey;
                    control.RevisionNumberButton.Content = $"Aktuelle Revision: {control.RevisionNumber}";
                    // ClearBinding removes the command binding set by the Outdated or Incomplete
                    // case; without it the button would still run UpdateApplicationCommand.
                    BindingOperations.ClearBinding(control.RevisionNumberButton, Button.CommandProperty);
                    break;
                // Incomplete reuses the update command but ignores RevisionNumber, showing a
                // resume-download label instead.
                case vLauncher.Models.AppState.Incomplete:
                    control.RevisionNumberButton.Template = control.FindResource("vSquareButton") as ControlTemplate;
                    control.RevisionNumberButton.ClearValue(CursorProperty);
                    control.RevisionNumberButton.Foreground = Brushes.White;
                    control.RevisionNumberButton.Content = $"Download fortsetzen";
                    control.RevisionNumberButton.SetBinding(Button.CommandProperty, "UpdateApplicationCommand");
                    break;
            }
        }
    }
    public UIElement ContextButton
    {
        get
        {
            return (UIElement)GetValue(ContextButtonProperty);
        }
        set
        {
            SetValue(ContextButtonProperty, value);
        }
    }
    /// <summary>
    /// Null removes the current context element from the placeholder.
    /// </summary>
    private static void OnContextButtonChanged(
        DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as AppDefaultOptionsView).ContextButtonPlaceholder.Child = e.NewValue as UIElement;
    }


}
