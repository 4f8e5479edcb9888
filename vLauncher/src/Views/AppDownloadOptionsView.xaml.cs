/*
 * Shows the panel for an app that is not installed yet, with a download button and a slot for a
 * context button supplied from outside. When DownloadCommand is set, it is copied onto the XAML's
 * DownloadButton. ContextButton is placed into the placeholder element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace vLauncher.Views;
/// <summary>
/// Interaktionslogik für AppDownloadOptionsView.xaml
/// </summary>
public partial class AppDownloadOptionsView : UserControl
{
    public static readonly DependencyProperty ContextButtonProperty =
        DependencyProperty.Register(
            "ContextButton",
            typeof(UIElement),
            typeof(AppDownloadOptionsView),
            new PropertyMetadata(
                null,
                OnContextButtonChanged
                )
        );
    /// <summary>
    /// This PropertyMetadata overload takes only the callback, so the default value is null.
    /// </summary>
    public static readonly DependencyProperty DownloadCommandProperty =
        DependencyProperty.Register(
            "DownloadCommand",
            typeof(ICommand),
            typeof(AppDownloadOptionsView),
            new PropertyMetadata(
                DownloadCommandChanged
             )
        );
    public AppDownloadOptionsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Sets DataContext after InitializeComponent; the parameter shadows the property, so this. is
    /// required.
    /// </summary>
    public AppDownloadOptionsView(object DataContext)
    {
        InitializeComponent();
        this.DataContext = DataContext;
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
    /// Null empties the placeholder.
    /// </summary>
    private static void OnContextButtonChanged(
        DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as AppDownloadOptionsView).ContextButtonPlaceholder.Child = e.NewValue as UIElement;
    }

    public ICommand DownloadCommand
    {
        get
        {
            return (ICommand)GetValue(DownloadCommandProperty);
        }
        set
        {
            SetValue(DownloadCommandProperty, value);
        }
    }


    private static void DownloadCommandChanged(
        DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as AppDownloadOptionsView;
        // A null value fails the pattern, so clearing DownloadCommand leaves the button with the
        // command it had before.
        if(e.NewValue is ICommand icommand)
        {
            control.DownloadButton.Command = icommand;
        }
    }


}
