using System.Windows;
using System.Windows.Controls;

namespace vLauncher.Views;

/// <summary>
/// Settings and sign-out for the signed-in user; the library shows it from the profile button.
/// </summary>
public partial class ProfilePanel : UserControl
{
    public ProfilePanel()
    {
        InitializeComponent();
    }

    // Hidden, not collapsed, matching how the library declares the panel.
    private void CloseButton_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Hidden;
}
