/*
 * A user control that forwards its Command dependency property to an inner button through a change
 * callback, so binding the outer control drives that button; one constructor also sets the data
 * context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace vLauncher.Views;

/// <summary>
/// Interaction logic for CloseContextButton.xaml
/// </summary>
public partial class CloseContextButton : UserControl
{
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand),
        typeof(CloseContextButton), new PropertyMetadata(null, CommandChanged));

    public CloseContextButton()
    {
        InitializeComponent();
    }

    public CloseContextButton(object DataContext)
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
        var control = d as CloseContextButton;

        if (e.NewValue is ICommand)
        {
            // Only a non-null command is copied; setting Command to null leaves the inner button's
            // previous command in place.
            control.InternalButton.Command = e.NewValue as ICommand;
        }
    }
}
