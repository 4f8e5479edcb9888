/*
 * A user control that closes the whole application when pressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace vLauncher.Views;

/// <summary>
/// Interaction logic for ExitButton.xaml
/// </summary>
public partial class ExitButton : UserControl
{
    public ExitButton()
    {
        InitializeComponent();
    }

    private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // Other mouse buttons are ignored; Shutdown ends the whole application, not just this
        // window.
        if (e.ChangedButton == MouseButton.Left) Application.Current.Shutdown();
    }
}
