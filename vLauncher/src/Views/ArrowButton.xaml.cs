/*
 * A user control that runs a bindable command on mouse-down, checking that it can run first and
 * passing no parameter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace vLauncher.Views;

/// <summary>
/// Interaction logic for ArrowButton.xaml
/// </summary>
public partial class ArrowButton : UserControl
{
    public ArrowButton()
    {
        InitializeComponent();
    }

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register("Command", typeof(ICommand), typeof(ArrowButton), new UIPropertyMetadata(null));

    private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // Any mouse button triggers this; an unset command makes the test false, so nothing runs.
        if (Command?.CanExecute(null) ?? false)
            Command.Execute(null);
    }
}
