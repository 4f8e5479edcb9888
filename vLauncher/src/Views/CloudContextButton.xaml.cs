/*
 * Forwards a bindable Command to the inner button named in the markup: the property's change
 * callback copies each new command across, and the second constructor sets the data context the
 * markup binds against.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace vLauncher.Views;

/// <summary>
/// Interaction logic for CloudContextButton.xaml
/// </summary>
public partial class CloudContextButton : UserControl
{
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command",
        typeof(ICommand), typeof(CloudContextButton), new PropertyMetadata(null, CommandChanged));

    public CloudContextButton()
    {
        InitializeComponent();
    }

    public CloudContextButton(object DataContext)
    {
        InitializeComponent();
        this.DataContext = DataContext;
    }

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    private static void CommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as CloudContextButton;

        // A null new value fails this test, so clearing Command keeps the inner button's earlier
        // command.
        if (e.NewValue is ICommand)
        {
            control.InternalButton.Command = e.NewValue as ICommand;
        }
    }
}
